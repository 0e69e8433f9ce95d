using System;
using System.Drawing;
using System.Windows.Forms;

namespace ActualizadorGis
{
    /// <summary>
    /// Pequena janela, pertencente a outra, que mostra as mensagens que lhe são acrescentadas
    /// enquanto um trabalho demorado corre na thread da interface. Mostra-se logo na construção e
    /// fecha-se com Dispose (using).
    /// </summary>
    public partial class MostraProgressoForm : Form
    {
        public MostraProgressoForm( Form owner )
            : this( Properties.Resources.TituloAplicacao, owner )
        {
        }

        public MostraProgressoForm( string titulo, Form owner )
        {
            this.InitializeComponent();

            this.Text = titulo;
            // Show(owner) does not honour CenterParent for a modeless window, so the position is
            // worked out here from the owner's bounds.
            if ( owner != null )
            {
                this.StartPosition = FormStartPosition.Manual;
                this.Location = new Point( owner.Left + ( owner.Width - this.Width ) / 2,
                                           owner.Top + ( owner.Height - this.Height ) / 2 );
            }
            else
            {
                this.StartPosition = FormStartPosition.CenterScreen;
            }

            this.Show( owner );
            this.Refresh();
        }

        /// <summary>
        /// Acrescenta uma linha às mensagens, mostra o fim do texto e deixa a interface
        /// redesenhar-se, para que a mensagem se veja enquanto o trabalho continua.
        /// </summary>
        public void AppendMensagem( string mensagem )
        {
            // The Logger may still write after the window was disposed by its using block.
            if ( this.IsDisposed )
            {
                return;
            }

            if ( this.txtMensagens.TextLength > 0 )
            {
                this.txtMensagens.AppendText( Environment.NewLine );
            }
            this.txtMensagens.AppendText( mensagem ?? "" );
            this.txtMensagens.SelectionStart = this.txtMensagens.TextLength;
            this.txtMensagens.ScrollToCaret();

            this.Refresh();
            Application.DoEvents();
        }
    }
}
