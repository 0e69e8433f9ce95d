/*
 * Shows, in a dialog, every .dll, .exe and .ocx file at the top level of the installation folder
 * held by the given InstalacaoInfo, one row per file with its name, file version and last write
 * time. The constructor fills the list once and nothing refreshes it afterwards. When the folder
 * is missing, has no components or cannot be read, a single text row replaces the file rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace ActualizadorGis
{
    /// <summary>
    /// Lista os componentes (dll, exe, ocx) da pasta de instalação do GIS com a versão e a data de
    /// cada ficheiro.
    /// </summary>
    public partial class FormVersaoComponentes : Form
    {
        /// <summary>
        /// Extensions are compared after lowercasing, so "Foo.DLL" and "foo.dll" both match.
        /// </summary>
        private static readonly string[] ExtensoesComponentes = new string[] { ".dll", ".exe", ".ocx" };

        public FormVersaoComponentes( InstalacaoInfo info )
        {
            this.InitializeComponent();

            this.lblPasta.Text = String.Format( "Pasta: {0}", info.CaminhoInstalGIS );
            this.preencheLista( info.CaminhoInstalGIS );
        }

        private void preencheLista( string pasta )
        {
            // BeginUpdate pauses redrawing while the rows are rebuilt; the finally block calls
            // EndUpdate on every path, including the early returns and the catch, so the list
            // never stays frozen.
            this.lvComponentes.BeginUpdate();
            this.lvComponentes.Items.Clear();
            try
            {
                if ( String.IsNullOrEmpty( pasta ) || !Directory.Exists( pasta ) )
                {
                    this.mostraMensagem( String.Format( "A pasta de instalação \"{0}\" não existe.", pasta ) );
                    return;
                }

                List<string> ficheiros = new List<string>();
                // Directory.GetFiles without a pattern lists only this folder, not its subfolders.
                foreach ( string ficheiro in Directory.GetFiles( pasta ) )
                {
                    if ( Array.IndexOf( ExtensoesComponentes, Path.GetExtension( ficheiro ).ToLowerInvariant() ) >= 0 )
                    {
                        ficheiros.Add( ficheiro );
                    }
                }
                // Sorted by file name alone, ordinal and case-insensitive, so the folder part of
                // the path has no effect on order.
                ficheiros.Sort( ( f1, f2 ) => StringComparer.OrdinalIgnoreCase.Compare( Path.GetFileName( f1 ), Path.GetFileName( f2 ) ) );

                if ( ficheiros.Count == 0 )
                {
                    this.mostraMensagem( String.Format( "Não foram encontrados componentes na pasta \"{0}\".", pasta ) );
                    return;
                }

                foreach ( string ficheiro in ficheiros )
                {
                    ListViewItem item = new ListViewItem( Path.GetFileName( ficheiro ) );
                    item.SubItems.Add( VersaoDoFicheiro( ficheiro ) );
                    item.SubItems.Add( File.GetLastWriteTime( ficheiro ).ToString( "dd-MM-yyyy HH:mm:ss" ) );
                    this.lvComponentes.Items.Add( item );
                }
            }
            catch ( Exception ex )
            {
                this.mostraMensagem( String.Format( "Não foi possível listar a pasta \"{0}\": {1}", pasta, ex.Message ) );
            }
            finally
            {
                this.lvComponentes.EndUpdate();
            }
        }

        /// <summary>
        /// Mostra uma mensagem na lista em vez dos componentes, com a primeira coluna à largura do texto.
        /// </summary>
        private void mostraMensagem( string mensagem )
        {
            this.lvComponentes.Items.Add( mensagem );
            this.lvComponentes.AutoResizeColumn( 0, ColumnHeaderAutoResizeStyle.ColumnContent );
        }

        /// <summary>
        /// A versão do ficheiro (FileVersion), ou vazio quando o ficheiro não a tem.
        /// </summary>
        private static string VersaoDoFicheiro( string ficheiro )
        {
            // A failure reading the version resource gives an empty cell instead of ending the
            // listing, the same as a missing FileVersion.
            try
            {
                return FileVersionInfo.GetVersionInfo( ficheiro ).FileVersion ?? "";
            }
            catch ( Exception )
            {
                return "";
            }
        }

        /// <summary>
        /// Enter and Esc also land here, because the designer makes this button both AcceptButton
        /// and CancelButton.
        /// </summary>
        private void btFechar_Click( object sender, EventArgs e )
        {
            this.Close();
        }
    }
}
