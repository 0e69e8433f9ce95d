/*
 * Runs an update from a window: the grid shows the steps of gestor.ListaTarefas, and Testar or
 * Actualizar call executa. executa disables the controls and runs GestorTarefas.ExecutarUpgrade
 * with a progress window, then shows the outcome, writes an HTML report, refreshes the grid and
 * updates the warnings. The emExecucao flag blocks user closing during a run. The actualizou flag
 * records whether a real run (not a test) has happened and decides whether warnings are shown.
 * Selecting a row or a warning fills the log box, and static helpers map each TasqueResultEnum
 * value to text and colours.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;

namespace ActualizadorGis
{
    /// <summary>
    /// Janela de actualização: mostra a lista de tarefas preparada pelo gestor, deixa testar (ensaio)
    /// e executar a actualização, e mostra o resultado de cada tarefa, o da execução, os avisos e o
    /// relatório da última execução.
    /// </summary>
    public partial class FormActualiza : Form
    {
        private readonly GestorTarefas gestor;
        /// <summary>
        /// True only while executa runs; FormActualiza_FormClosing reads it.
        /// </summary>
        private bool emExecucao = false;
        /// <summary>
        /// Becomes true after the first Executar run and stays true; a Testar run never sets it.
        /// </summary>
        private bool actualizou = false;
        /// <summary>
        /// Path of the last report written; while null, btRelatorio stays disabled and its click
        /// does nothing.
        /// </summary>
        private string ficheiroRelatorio = null;

        public FormActualiza( GestorTarefas gestor )
        {
            this.InitializeComponent();

            this.gestor = gestor;

            // The text is empty when no version is chosen, and the title then stays unchanged.
            string versao = this.textoVersaoAInstalar();
            if ( versao.Length > 0 )
            {
                this.Text = String.Format( "{0} - versão {1}", this.Text, versao );
            }

            // The columns are declared in the designer, bound by name to the browsable properties
            // of ITasque that TasqueListGenerica exposes through ITypedList.
            this.dgvTarefas.AutoGenerateColumns = false;
            this.dgvTarefas.DataSource = this.gestor.ListaTarefas;

            this.lblResultado.Text = "Escolha \"Testar\" para verificar a actualização sem alterar nada, ou \"Actualizar\" para a executar.";
            // actualizou is still false here, so this call only empties the list and hides the
            // warnings panel.
            this.mostraAvisos();
        }

        private void btTestar_Click( object sender, EventArgs e )
        {
            this.executa( TasqueExecutionModeEnum.Testar );
        }

        private void btActualizar_Click( object sender, EventArgs e )
        {
            string versao = this.textoVersaoAInstalar();
            string pergunta = versao.Length > 0
                ? String.Format( "Pretende actualizar o GIS para a versão {0}?", versao )
                : "Pretende executar a actualização do GIS?";

            // Button2 makes No the default, so pressing Enter does not start a real update.
            if ( MessageBox.Show( this, pergunta, Properties.Resources.TituloAplicacao,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 ) != DialogResult.Yes )
            {
                return;
            }
            this.executa( TasqueExecutionModeEnum.Executar );
        }

        private void btRelatorio_Click( object sender, EventArgs e )
        {
            if ( this.ficheiroRelatorio == null )
            {
                return;
            }
            try
            {
                // If starting the process fails, the message box below shows the path and the
                // error, and the window stays usable.
                Process.Start( "explorer.exe", this.ficheiroRelatorio );
            }
            catch ( Exception ex )
            {
                MessageBox.Show( this, String.Format( "Não foi possível abrir o relatório {0}{1}{2}", this.ficheiroRelatorio, Environment.NewLine, ex.Message ),
                        Properties.Resources.TituloAplicacao, MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        private void btFechar_Click( object sender, EventArgs e )
        {
            this.Close();
        }

        private void FormActualiza_FormClosing( object sender, FormClosingEventArgs e )
        {
            // Application.DoEvents in the progress window keeps this window responsive during a
            // run; it must not close while the run still uses it.
            if ( this.emExecucao && e.CloseReason == CloseReason.UserClosing )
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Corre a lista de tarefas no modo dado, com a janela de progresso aberta, e mostra o
        /// resultado. Uma excepção é mostrada e a janela continua utilizável.
        /// </summary>
        private void executa( TasqueExecutionModeEnum modo )
        {
            // The flag and the disabled controls are set before the run, so no second run can
            // start and the grid cannot be edited while the progress window lets events through.
            this.emExecucao = true;
            this.mudaEstadoControlos( false );
            try
            {
                TasqueExecutionResultInfo resultado;
                // The progress window is disposed as soon as ExecutarUpgrade returns or throws,
                // before the result is shown.
                using ( MostraProgressoForm mpf = new MostraProgressoForm( this ) )
                {
                    mpf.AppendMensagem( modo == TasqueExecutionModeEnum.Testar ? "A testar a actualização..." : "A executar a actualização..." );
                    resultado = this.gestor.ExecutarUpgrade( modo, mpf );
                }
                // |= keeps actualizou true once set, so a later test run does not clear it.
                this.actualizou |= modo == TasqueExecutionModeEnum.Executar;
                this.mostraResultado( modo, resultado );
                // Runs only after ExecutarUpgrade returned; when it throws, no report is written
                // and ficheiroRelatorio keeps the previous path.
                this.escreveRelatorio( modo );
            }
            catch ( Exception ex )
            {
                // An exception is shown three ways: in red in the result label, as its tooltip,
                // and in a message box.
                this.lblResultado.ForeColor = Color.Firebrick;
                this.lblResultado.Text = String.Format( "{0} interrompido: {1}", this.textoModo( modo ), ex.Message );
                this.toolTip.SetToolTip( this.lblResultado, ex.Message );
                MessageBox.Show( this, ex.Message, Properties.Resources.TituloAplicacao, MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
            finally
            {
                // Runs whether the run returned or threw, so the grid shows each step as the run
                // left it and the controls come back.
                this.emExecucao = false;
                this.refrescaTarefas();
                this.mostraAvisos();
                // Called last, after escreveRelatorio may have set ficheiroRelatorio, so the
                // report button turns on when a report exists.
                this.mudaEstadoControlos( true );
            }
        }

        private void mudaEstadoControlos( bool estado )
        {
            this.dgvTarefas.Enabled = estado;
            this.btTestar.Enabled = estado;
            this.btActualizar.Enabled = estado;
            this.btFechar.Enabled = estado;
            // The report button needs both an enabled window and a written report.
            this.btRelatorio.Enabled = estado && this.ficheiroRelatorio != null;
        }

        private void mostraResultado( TasqueExecutionModeEnum modo, TasqueExecutionResultInfo resultado )
        {
            // Example: an Actualizar run that succeeded in 12.5 s with an empty log shows
            // "Actualização: Sucesso [12.50 s]", with the decimal separator following the current
            // culture. A non-empty log is added on the following lines and also becomes the
            // label's tooltip.
            string log = resultado.Log.Trim();
            this.lblResultado.ForeColor = CorTextoResultado( resultado.Result );
            this.lblResultado.Text = String.Format( "{0}: {1} [{2:n} s]{3}", this.textoModo( modo ), TextoResultado( resultado.Result ),
                                                    resultado.Tempo.TotalSeconds, log.Length > 0 ? Environment.NewLine + log : "" );
            this.toolTip.SetToolTip( this.lblResultado, log );
        }

        /// <summary>
        /// Escreve o relatório da execução em CaminhoActualizadores (ao lado do log da execução) e
        /// liga o botão que o abre.
        /// </summary>
        private void escreveRelatorio( TasqueExecutionModeEnum modo )
        {
            string pasta = this.gestor.InstInfo.CaminhoActualizadores;
            // The name carries the local time to the second, e.g. a report written at 14:05:09
            // ends in 140509.html.
            string ficheiro = Path.Combine( pasta, String.Format( "Relatorio_{0:yyyyMMddHHmmss}.html", DateTime.Now ) );
            try
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory( pasta );
                string titulo = String.Format( "{0} - {1}", this.Text, this.textoModo( modo ) );
                // HResultado reflects the state of the whole step list after the run; the title
                // reuses the window title, which may include the version.
                File.WriteAllText( ficheiro, this.gestor.ListaTarefas.HResultado().ToHtmlDocument( titulo ), Encoding.UTF8 );
                // Set only after the write succeeded, so a failed write leaves the button pointing
                // at the previous report, if any.
                this.ficheiroRelatorio = ficheiro;
            }
            catch ( Exception ex )
            {
                // A write failure is only a warning; the run's result stays in the label.
                MessageBox.Show( this, String.Format( "Não foi possível escrever o relatório {0}{1}{2}", ficheiro, Environment.NewLine, ex.Message ),
                        Properties.Resources.TituloAplicacao, MessageBoxButtons.OK, MessageBoxIcon.Warning );
            }
        }

        /// <summary>
        /// TasqueListGenerica does not raise ListChanged, so the grid is told to read the steps
        /// again after a run.
        /// </summary>
        private void refrescaTarefas()
        {
            // With no list bound there is nothing to refresh, but the grid is still repainted.
            if ( this.gestor.ListaTarefas != null )
            {
                ( (CurrencyManager)this.dgvTarefas.BindingContext[this.gestor.ListaTarefas] ).Refresh();
            }
            this.dgvTarefas.Invalidate();
            // The selected step's log has changed with the run, so the log box is rebuilt.
            this.mostraLogTarefaSeleccionada();
        }

        /// <summary>
        /// Os avisos são os da última actualização a sério feita nesta janela; os de uma janela
        /// anterior não se mostram.
        /// </summary>
        private void mostraAvisos()
        {
            // The panel appears only after a real run in this window and only when the manager has
            // warnings; otherwise the loop goes over an empty list and the view is just cleared.
            bool mostra = this.actualizou && this.gestor.TemAvisos;
            this.lvAvisos.BeginUpdate();
            this.lvAvisos.Items.Clear();
            foreach ( GestorTarefas.AvisoTask aviso in mostra ? this.gestor.Avisos : new System.Collections.Generic.List<GestorTarefas.AvisoTask>() )
            {
                // The » separators become spaces, then the path's lines are trimmed and joined
                // with " > ". Example: "Scripts\n»Script 1" gives "Scripts > Script 1".
                ListViewItem item = new ListViewItem( UmaLinha( aviso.TaskPath.Replace( "»", " " ), " > " ) );
                item.SubItems.Add( UmaLinha( aviso.Aviso, " " ) );
                // The full warning, line breaks included, stays in the tooltip; the Tag lets
                // lvAvisos_SelectedIndexChanged show it in the log box.
                item.ToolTipText = aviso.Aviso.Trim();
                item.Tag = aviso;
                this.lvAvisos.Items.Add( item );
            }
            this.lvAvisos.EndUpdate();
            // The panel is hidden whenever there is nothing to show.
            this.gbAvisos.Visible = mostra;
        }

        private void mostraLogTarefaSeleccionada()
        {
            // CurrentRow is null when the grid has no rows, and the log box is then cleared.
            ITasque tasque = this.dgvTarefas.CurrentRow != null ? this.dgvTarefas.CurrentRow.DataBoundItem as ITasque : null;
            StringBuilder sb = new StringBuilder();
            if ( tasque != null )
            {
                this.juntaLog( sb, tasque, "" );
            }
            this.txtLog.Text = ComQuebrasDeLinha( sb.ToString() );
        }

        /// <summary>
        /// O log da tarefa e, numa lista, a descrição, o resultado e o log de cada tarefa dela,
        /// indentados.
        /// </summary>
        private void juntaLog( StringBuilder sb, ITasque tasque, string margem )
        {
            // Recurses through nested step lists; each level's margin is four spaces longer than
            // its parent's.
            string log = tasque.ExecutionResultInfo.Log.Trim();
            if ( log.Length > 0 )
            {
                // Replacing each \n with \n plus the margin indents every line of a multi-line
                // log, not just the first.
                sb.AppendLine( margem + log.Replace( "\n", "\n" + margem ) );
            }
            TasqueListGenerica lista = tasque as TasqueListGenerica;
            if ( lista != null )
            {
                foreach ( ITasque filha in lista )
                {
                    sb.AppendLine( string.Format( "{0}{1} [{2}]", margem, filha.Descricao, TextoResultado( filha.ExecutionResultInfo.Result ) ) );
                    // Example: a step's child lines start at four spaces and that child's own
                    // children at eight.
                    this.juntaLog( sb, filha, margem + "    " );
                }
            }
        }

        private void dgvTarefas_SelectionChanged( object sender, EventArgs e )
        {
            this.mostraLogTarefaSeleccionada();
        }

        private void dgvTarefas_CurrentCellDirtyStateChanged( object sender, EventArgs e )
        {
            // A check box edit is committed at once, so the step is switched on or off before
            // the next run even if the cell keeps the focus.
            if ( this.dgvTarefas.IsCurrentCellDirty && this.dgvTarefas.CurrentCell is DataGridViewCheckBoxCell )
            {
                // Committing the edit writes the new check state to the bound step's
                // ExecutarTarefa property.
                this.dgvTarefas.CommitEdit( DataGridViewDataErrorContexts.Commit );
            }
        }

        private void dgvTarefas_CellFormatting( object sender, DataGridViewCellFormattingEventArgs e )
        {
            // Skips header cells, whose RowIndex is -1, and any index beyond the rows.
            if ( e.RowIndex < 0 || e.RowIndex >= this.dgvTarefas.Rows.Count )
            {
                return;
            }
            ITasque tasque = this.dgvTarefas.Rows[e.RowIndex].DataBoundItem as ITasque;
            if ( tasque == null )
            {
                return;
            }

            TasqueExecutionResultInfo info = tasque.ExecutionResultInfo;
            // Each cell of the row passes through here, so the whole row takes the result colour.
            e.CellStyle.BackColor = CorLinhaResultado( info.Result );
            if ( e.ColumnIndex == this.colResultado.Index )
            {
                // Steps not run show only the text; the others add the time, e.g. "Falhou [3.20
                // s]".
                e.Value = info.Result == TasqueResultEnum.NaoExecutado
                    ? TextoResultado( info.Result )
                    : String.Format( "{0} [{1:n} s]", TextoResultado( info.Result ), info.Tempo.TotalSeconds );
                // Tells the grid the value is final, so it does not format the bound
                // ExecutionResultInfo object itself.
                e.FormattingApplied = true;
            }
        }

        private void lvAvisos_SelectedIndexChanged( object sender, EventArgs e )
        {
            // SelectedIndexChanged also fires when the selection is cleared, and then no item is
            // left to read.
            if ( this.lvAvisos.SelectedItems.Count == 0 )
            {
                return;
            }
            GestorTarefas.AvisoTask aviso = (GestorTarefas.AvisoTask)this.lvAvisos.SelectedItems[0].Tag;
            this.txtLog.Text = ComQuebrasDeLinha( aviso.TaskPath.Trim() + Environment.NewLine + Environment.NewLine + aviso.Aviso.Trim() );
        }

        private string textoModo( TasqueExecutionModeEnum modo )
        {
            return modo == TasqueExecutionModeEnum.Testar ? "Teste da actualização" : "Actualização";
        }

        private string textoVersaoAInstalar()
        {
            // Each link in the chain can be null before a version is chosen; callers test the
            // empty result with Length.
            if ( this.gestor.ExecInfo == null || this.gestor.ExecInfo.VersaoAInstalar == null || this.gestor.ExecInfo.VersaoAInstalar.Versao == null )
            {
                return "";
            }
            return this.gestor.ExecInfo.VersaoAInstalar.Versao.ToString();
        }

        private static string TextoResultado( TasqueResultEnum resultado )
        {
            switch ( resultado )
            {
                case TasqueResultEnum.Sucesso:
                    return "Sucesso";
                case TasqueResultEnum.ConcluiuComErros:
                    return "Concluiu com erros";
                case TasqueResultEnum.Falhou:
                    return "Falhou";
                // NaoExecutado and any other value read as not run.
                default:
                    return "Não executado";
            }
        }

        private static Color CorLinhaResultado( TasqueResultEnum resultado )
        {
            switch ( resultado )
            {
                case TasqueResultEnum.Sucesso:
                    // Light row colours keep the text readable; the label uses the darker shades
                    // from CorTextoResultado.
                    return Color.FromArgb( 220, 245, 220 );
                case TasqueResultEnum.ConcluiuComErros:
                    return Color.FromArgb( 255, 240, 190 );
                case TasqueResultEnum.Falhou:
                    return Color.FromArgb( 255, 210, 210 );
                default:
                    return SystemColors.Window;
            }
        }

        private static Color CorTextoResultado( TasqueResultEnum resultado )
        {
            switch ( resultado )
            {
                case TasqueResultEnum.Sucesso:
                    return Color.DarkGreen;
                case TasqueResultEnum.ConcluiuComErros:
                    return Color.DarkOrange;
                case TasqueResultEnum.Falhou:
                    return Color.Firebrick;
                default:
                    return SystemColors.ControlText;
            }
        }

        /// <summary>
        /// Logs may end lines with \n alone; the text box wants the platform's line break.
        /// </summary>
        private static string ComQuebrasDeLinha( string texto )
        {
            // \r\n is first reduced to \n so it is not doubled: "a\r\nb" becomes "a\nb", then "a",
            // NewLine, "b".
            return ( texto ?? "" ).Replace( "\r\n", "\n" ).Replace( "\n", Environment.NewLine );
        }

        /// <summary>
        /// Junta as linhas não vazias de um texto numa só, com o separador dado.
        /// </summary>
        private static string UmaLinha( string texto, string separador )
        {
            // RemoveEmptyEntries drops the empty piece between \r and \n, and the trim check drops
            // lines of spaces only. Example: " A \r\n\r\n B " with " > " gives "A > B".
            string[] linhas = ( texto ?? "" ).Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
            StringBuilder sb = new StringBuilder();
            foreach ( string linha in linhas )
            {
                string l = linha.Trim();
                if ( l.Length == 0 )
                {
                    continue;
                }
                if ( sb.Length > 0 )
                {
                    sb.Append( separador );
                }
                sb.Append( l );
            }
            return sb.ToString();
        }
    }
}
