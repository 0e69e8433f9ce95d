/*
 * Main window of the updater: it shows the installation data held by a GestorTarefas and lets the
 * user start an update, either from a version listed online or from a local folder. The
 * constructor builds the GestorTarefas from the given InstalacaoInfo. When the form is shown, the
 * online version list is loaded first, and then every control is filled from
 * gestorTarefas.InstInfo. Both update paths follow the same order: check that at least one
 * carteira row is ticked, have the manager prepare its execution info, then call actualizar, which
 * opens FormActualiza without blocking. While FormActualiza is open, the update group and the
 * refresh button are disabled. Closing it re-enables them and runs RefrescaDadosForm, which
 * reloads everything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using GWCommonNET;

namespace ActualizadorGis
{
    public partial class FormPrincipal : Form
    {
        /// <summary>
        /// Holds the info passed to the constructor; only the offline-generation button reads it,
        /// while every other handler goes through gestorTarefas.InstInfo.
        /// </summary>
        readonly InstalacaoInfo _instInfo;
        /// <summary>
        /// Created once in the constructor and never replaced; it holds the online version list and
        /// the execution info that actualizar's FormActualiza consumes.
        /// </summary>
        private GestorTarefas gestorTarefas = null;

        public FormPrincipal( InstalacaoInfo info )
        {
            this.InitializeComponent();
            // The splitter cannot shrink the top half below 246 pixels or the bottom half below
            // 270, so neither group box gets clipped.
            this.splitContainer1.Panel1MinSize = 246;
            this.splitContainer1.Panel2MinSize = 270;

            _instInfo = info;
            gestorTarefas = new GestorTarefas( info );

            this.Text += System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Both update buttons start disabled; they are enabled later only by a list selection, a
        /// non-empty folder text, a folder picked in the browser, or MudaEstadoBotoes(true). The
        /// manual button is disabled when Program.Cliente is true.
        /// </summary>
        private void FormPrincipal_Load(object sender, EventArgs e)
        {
            btActualiza.Enabled = false;
            btActualizaDaPasta.Enabled = false;
            buttonManual.Enabled = !Program.Cliente;
        }

        /// <summary>
        /// Runs once the window is visible, so the progress form can appear over it while the
        /// online list loads; that form is disposed before the controls are filled, and the list
        /// must be loaded first because filling binds ListaVersoesOnline.
        /// </summary>
        private void FormPrincipal_Shown( object sender, EventArgs e )
        {
            using ( MostraProgressoForm form = new MostraProgressoForm( this ) )
            {
                form.AppendMensagem( "A estabelecer ligação ao servidor da MIROVAN para obter versões disponíveis." );
                this.actualizaListaVersoesOnLine();
            }

            this.preencheControlosComObjecto();
        }

        /// <summary>
        /// Only a WebException is caught here and reported in a message box; any other exception
        /// reaches the caller, which is caught in RefrescaDadosForm but not in FormPrincipal_Shown.
        /// </summary>
        private void actualizaListaVersoesOnLine()
        {
            try
            {
                this.gestorTarefas.CarregaVersoesEScriptsDisponiveisOnline();
            }
            catch ( System.Net.WebException ex )
            {
                MessageBox.Show( String.Format( "A ligação ao servidor da MIROVAN retornou o seguinte mensagem: {0}",
                                                     ex.Message ), Properties.Resources.TituloAplicacao,
                                 MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        /// Copies the installation fields into the labels, then binds the Carteiras table to the
        /// grid and configures each column by name; every name used must exist in that table,
        /// because the column indexer gives null for an unknown name and the next property access
        /// throws.
        /// </summary>
        private void preencheControlosComObjecto()
        {
            lblServidorSQL.Text = this.gestorTarefas.InstInfo.Servidor;
            lblUtilBD.Text = this.gestorTarefas.InstInfo.UtilizadorBD;
            lblCaminhoGW.Text = this.gestorTarefas.InstInfo.CaminhoGW;
            lblCaminhoActualizadores.Text = this.gestorTarefas.InstInfo.CaminhoActualizadores;
            lblCaminhoUpdateBIN.Text = this.gestorTarefas.InstInfo.CaminhoUpdateBIN;
            lblCaminhoInstalGIS.Text = this.gestorTarefas.InstInfo.CaminhoInstalGIS;
            lblCaminhoExportMSIs.Text = this.gestorTarefas.InstInfo.CaminhoMSIs;
            lblVersaoBD.Text = this.gestorTarefas.InstInfo.VersaoBD.ToString();
            lblVersaoGWAPP.Text = this.gestorTarefas.InstInfo.VersaoGWApp.ToString();

            dgridviewCarteiras.DataSource = this.gestorTarefas.InstInfo.Carteiras;

            // The header cell is replaced before HeaderText, the tooltip and the other settings
            // below are assigned, so those settings land on the new check-box header cell.
            dgridviewCarteiras.Columns["carteira_pode"].HeaderCell = new DatagridViewCheckBoxHeaderCell();
            ( (DatagridViewCheckBoxHeaderCell)dgridviewCarteiras.Columns["carteira_pode"].HeaderCell ).MixedGoesToUnchecked = true;

            dgridviewCarteiras.Columns["carteira_pode"].HeaderText = "  ";
            dgridviewCarteiras.Columns["carteira_pode"].HeaderCell.ToolTipText = string.Format( "Atualizar (BD){0}{0}Clique na check-box para marcar/desmarcar em lote.", Environment.NewLine );
            dgridviewCarteiras.Columns["carteira_pode"].MinimumWidth = 20;
            dgridviewCarteiras.Columns["carteira_pode"].AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            // This is the grid's only editable column; it is shown first and frozen together with
            // "nome", so the tick box and the carteira name stay in view when the other columns
            // scroll sideways.
            dgridviewCarteiras.Columns["carteira_pode"].DisplayIndex = 0;
            dgridviewCarteiras.Columns["carteira_pode"].Frozen = true;
            dgridviewCarteiras.Columns["carteira_pode"].ReadOnly = false;
            dgridviewCarteiras.Columns["carteira_pode"].CellTemplate.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgridviewCarteiras.Columns["carteira_pode"].Visible = true;
            dgridviewCarteiras.Columns["carteira_pode"].Width = 20;

            dgridviewCarteiras.Columns["nome"].HeaderText = "Carteira";
            dgridviewCarteiras.Columns["nome"].DisplayIndex = 1;
            dgridviewCarteiras.Columns["nome"].ReadOnly = true;
            dgridviewCarteiras.Columns["nome"].Frozen = true;
            dgridviewCarteiras.Columns["nome"].MinimumWidth = 100;

            dgridviewCarteiras.Columns["versao_bd"].HeaderText = "Ver.Atual";
            dgridviewCarteiras.Columns["versao_bd"].ReadOnly = true;
            dgridviewCarteiras.Columns["versao_bd"].MinimumWidth = 30;
            dgridviewCarteiras.Columns["versao_bd"].DisplayIndex = 2;

            dgridviewCarteiras.Columns["bd_pc"].HeaderText = "PC";
            dgridviewCarteiras.Columns["bd_pc"].ReadOnly = true;
            dgridviewCarteiras.Columns["bd_pc"].MinimumWidth = 30;
            dgridviewCarteiras.Columns["bd_pc"].DisplayIndex = 3;
            // The PC column is shown only when IsAnyCarteiraPC is true.
            dgridviewCarteiras.Columns["bd_pc"].Visible = this.gestorTarefas.InstInfo.IsAnyCarteiraPC;

            dgridviewCarteiras.Columns["BD_SIZE"].HeaderText = "Tam. (GB)";
            dgridviewCarteiras.Columns["BD_SIZE"].ReadOnly = true;
            dgridviewCarteiras.Columns["BD_SIZE"].MinimumWidth = 70;
            dgridviewCarteiras.Columns["BD_SIZE"].DisplayIndex = 4;

            // Hidden columns still get display indices (5, 7 and 9 to 13), so the visible order
            // stays: tick, Carteira, Ver.Atual, PC, Tam. (GB), BD, BD GDOC.
            dgridviewCarteiras.Columns["servidor"].Visible = false;
            dgridviewCarteiras.Columns["servidor"].ReadOnly = true;
            dgridviewCarteiras.Columns["servidor"].MinimumWidth = 30;
            dgridviewCarteiras.Columns["servidor"].DisplayIndex = 5;

            dgridviewCarteiras.Columns["bd"].HeaderText = "BD";
            dgridviewCarteiras.Columns["bd"].ReadOnly = true;
            dgridviewCarteiras.Columns["bd"].DisplayIndex = 6;
            dgridviewCarteiras.Columns["bd"].MinimumWidth = 30;

            dgridviewCarteiras.Columns["servidor_doc"].Visible = false;
            dgridviewCarteiras.Columns["servidor_doc"].ReadOnly = true;
            dgridviewCarteiras.Columns["servidor_doc"].DisplayIndex = 7;
            dgridviewCarteiras.Columns["servidor_doc"].MinimumWidth = 30;

            dgridviewCarteiras.Columns["bd_doc"].HeaderText = "BD GDOC";
            dgridviewCarteiras.Columns["bd_doc"].ReadOnly = true;
            dgridviewCarteiras.Columns["bd_doc"].DisplayIndex = 8;
            dgridviewCarteiras.Columns["bd_doc"].MinimumWidth = 30;

            dgridviewCarteiras.Columns["SQL_VERSION_MAJOR"].Visible = false;
            dgridviewCarteiras.Columns["SQL_VERSION_MAJOR"].ReadOnly = true;
            dgridviewCarteiras.Columns["SQL_VERSION_MAJOR"].DisplayIndex = 9;
            dgridviewCarteiras.Columns["SQL_VERSION_MAJOR"].MinimumWidth = 30;

            dgridviewCarteiras.Columns["SQL_CURDB_COMPAT"].Visible = false;
            dgridviewCarteiras.Columns["SQL_CURDB_COMPAT"].ReadOnly = true;
            dgridviewCarteiras.Columns["SQL_CURDB_COMPAT"].DisplayIndex = 10;
            dgridviewCarteiras.Columns["SQL_CURDB_COMPAT"].MinimumWidth = 30;

            dgridviewCarteiras.Columns["SQL_MIN_COMPAT"].Visible = false;
            dgridviewCarteiras.Columns["SQL_MIN_COMPAT"].ReadOnly = true;
            dgridviewCarteiras.Columns["SQL_MIN_COMPAT"].DisplayIndex = 11;
            dgridviewCarteiras.Columns["SQL_MIN_COMPAT"].MinimumWidth = 30;

            dgridviewCarteiras.Columns["provider"].Visible = false;
            dgridviewCarteiras.Columns["provider"].ReadOnly = true;
            dgridviewCarteiras.Columns["provider"].DisplayIndex = 12;
            dgridviewCarteiras.Columns["provider"].MinimumWidth = 30;

            dgridviewCarteiras.Columns["connExtraParams"].Visible = false;
            dgridviewCarteiras.Columns["connExtraParams"].ReadOnly = true;
            dgridviewCarteiras.Columns["connExtraParams"].DisplayIndex = 13;
            dgridviewCarteiras.Columns["connExtraParams"].MinimumWidth = 30;

            // Column sizing runs only after every width, minimum width and visibility setting
            // above is in place; the grid's SizeChanged handler repeats it.
            DataGridViewHelpers.AutoResizeAllColumns( dgridviewCarteiras );

            // Binding the list can select its first item automatically; setting SelectedItem to
            // null clears that selection, so SelectedIndexChanged leaves btActualiza disabled
            // until the user picks a version.
            listBoxVersoesOnLine.DataSource = this.gestorTarefas.ListaVersoesOnline;
            listBoxVersoesOnLine.SelectedItem = null;
        }

        private void buttonManual_Click( object sender, EventArgs e )
        {
            try
            {
                // explorer.exe opens the manual with its program, as the other buttons open folders.
                var processStartInfo =
                    new ProcessStartInfo( "explorer.exe", "\"" + Program.HelpPath + "\"" );
                processStartInfo.CreateNoWindow = false;
                processStartInfo.UseShellExecute = true;

                Process.Start( processStartInfo );
            }
            catch ( Exception ex )
            {
                ExceptionHandler.Mostrar( ex );
            }
        }

        /// <summary>
        /// The URL is AppAssistenciaPath followed directly by the query string built from the
        /// installation info, with one of two role labels chosen by Program.Cliente. The URL is
        /// built outside the try, so a failure while building it is not passed to ExceptionHandler.
        /// </summary>
        private void buttonAssistencia_Click( object sender, EventArgs e )
        {
            string urlAssistencia = String.Format( "{0}{1}",
                Program.AppAssistenciaPath,
                QueryString.Build( Program.Cliente ? "CLIENTE" : "MIROVAN", this.gestorTarefas.InstInfo ) );

            try
            {
                var processStartInfo =
                    new ProcessStartInfo( "explorer.exe", urlAssistencia );
                processStartInfo.CreateNoWindow = false;
                processStartInfo.UseShellExecute = true;

                Process.Start( processStartInfo );
            }
            catch ( Exception ex )
            {
                ExceptionHandler.Mostrar( ex );
            }
        }

        /// <summary>
        /// Opens the Windows Component Services console and reports an error only if it exits
        /// within the wait below with a non-zero code.
        /// </summary>
        private void btComponentServices_Click(object sender, EventArgs e)
        {
            Process proc = Process.Start( "DCOMCNFG.EXE" );
            // Waits at most one second for DCOMCNFG to exit; its exit code is checked only if it
            // has exited by then.
            if ( proc.WaitForExit( 1000 ) && proc.ExitCode != 0 )
            {
                MessageBox.Show( "Não foi possível abrir o Component Services", Properties.Resources.TituloAplicacao,
                        MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        /// Shown modally and disposed when closed; it receives the manager's InstInfo, not
        /// _instInfo.
        /// </summary>
        private void btVersaoCompInstal_Click( object sender, EventArgs e )
        {
            using ( FormVersaoComponentes form = new FormVersaoComponentes( this.gestorTarefas.InstInfo ) )
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the updaters folder, the same path shown in lblCaminhoActualizadores.
        /// </summary>
        private void btLogs_Click( object sender, EventArgs e )
        {
            Process.Start( "explorer.exe", this.gestorTarefas.InstInfo.CaminhoActualizadores );
        }

        /// <summary>
        /// Both folder buttons open fixed paths from HardCodedInfo rather than paths from the
        /// installation info.
        /// </summary>
        private void buttonPastaDownload_Click( object sender, EventArgs e )
        {
            Process.Start( "explorer.exe", HardCodedInfo.PastaDownload );
        }

        private void buttonPastaTemp_Click( object sender, EventArgs e )
        {
            Process.Start( "explorer.exe", HardCodedInfo.PastaTemp );
        }

        /// <summary>
        /// SaveToXML returns an error text, and an empty string means success. The default name has
        /// no extension; the dialog adds ".xml" from the filter, so the file becomes
        /// "GISInstalacaoInfo.xml".
        /// </summary>
        private void btGuardarCampos_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "XML files (*.xml)|*.xml";
            dlg.FileName = "GISInstalacaoInfo";
            if ( dlg.ShowDialog() == DialogResult.OK )
            {
                string mensagemErro = this.gestorTarefas.InstInfo.SaveToXML( dlg.FileName );
                if ( mensagemErro.Length > 0 )
                {
                    MessageBox.Show( String.Format( "Não foi possível criar o ficheiro {0}{1}{2}", dlg.FileName, Environment.NewLine, mensagemErro ), Properties.Resources.TituloAplicacao,
                        MessageBoxButtons.OK, MessageBoxIcon.Error );
                }
            }
        }

        /// <summary>
        /// Each path label opens its own current text in Explorer, so clicks always use whatever
        /// preencheControlosComObjecto last wrote there.
        /// </summary>
        private void lblCaminhoGW_Click(object sender, EventArgs e)
        {
            Process.Start( "explorer.exe", lblCaminhoGW.Text );
        }

        private void lblCaminhoActualizadores_Click(object sender, EventArgs e)
        {
            Process.Start( "explorer.exe", lblCaminhoActualizadores.Text );
        }

        private void lblCaminhoUpdateBIN_Click(object sender, EventArgs e)
        {
            Process.Start( "explorer.exe", lblCaminhoUpdateBIN.Text );
        }

        private void lblCaminhoInstalGIS_Click(object sender, EventArgs e)
        {
            Process.Start( "explorer.exe", lblCaminhoInstalGIS.Text );
        }

        private void lblCaminhoExportMSIs_Click(object sender, EventArgs e)
        {
            Process.Start( "explorer.exe", lblCaminhoExportMSIs.Text );
        }

        private void btRefrescar_Click( object sender, EventArgs e )
        {
            this.RefrescaDadosForm();
        }

        /// <summary>
        /// Unbinds the version list, then, behind a progress form, refreshes InstInfo, reloads the
        /// online list, refills every control and re-enables the buttons. An exception from any of
        /// these steps skips the ones after it.
        /// </summary>
        private void RefrescaDadosForm()
        {
            listBoxVersoesOnLine.DataSource = null;
            // A new binding context drops the old list position, which Mono would otherwise apply
            // to the refilled list even when it is now shorter.
            listBoxVersoesOnLine.BindingContext = new BindingContext();

            using ( MostraProgressoForm progressForm = new MostraProgressoForm( this ) )
            {
                try
                {
                    progressForm.AppendMensagem( "A refrescar dados da instalação" );
                    this.gestorTarefas.InstInfo.Refresh();
                    this.actualizaListaVersoesOnLine();
                    this.preencheControlosComObjecto();
                    this.MudaEstadoBotoes( true );
                    groupBoxActualizacao.Enabled = true;
                }
                catch ( Exception ex )
                {
                    MessageBox.Show( ex.Message, Properties.Resources.TituloAplicacao,
                            MessageBoxButtons.OK, MessageBoxIcon.Error );
                    // After a failed refresh, every update action stays disabled until a later
                    // refresh succeeds, which enables the update group again.
                    this.MudaEstadoBotoes( false );
                    groupBoxActualizacao.Enabled = false;
                }
            }
        }

        /// <summary>
        /// With true, the two update buttons still follow their own conditions, while the other
        /// controls follow the flag directly; with false, all six are disabled. Example: true, no
        /// version selected and txtPasta "C:\x" gives btActualiza disabled and btActualizaDaPasta
        /// enabled.
        /// </summary>
        private void MudaEstadoBotoes( bool estado )
        {
            this.btActualiza.Enabled = estado ? ( this.listBoxVersoesOnLine.SelectedItem != null ) : false;
            this.btActualizaDaPasta.Enabled = estado ? ( this.txtPasta.Text.Length > 0 ) : false;
            this.pictureBoxEscolhePasta.Enabled = estado;
            this.btVersaoCompInstal.Enabled = estado;
            this.btComponentServices.Enabled = estado;
            this.btLogs.Enabled = estado;
        }

        /// <summary>
        /// Refuses to start unless at least one row has carteira_pode true; the loop stops at the
        /// first ticked row.
        /// </summary>
        private void btActualiza_Click( object sender, EventArgs e )
        {
            bool algumaCarteiraParaAtualizar = false;
            foreach ( DataRow carteira in this.gestorTarefas.InstInfo.Carteiras.Rows )
            {
                if ( Convert.ToBoolean( carteira["carteira_pode"] ) == true )
                {
                    algumaCarteiraParaAtualizar = true;
                    break;
                }
            }

            if ( !algumaCarteiraParaAtualizar )
            {
                MessageBox.Show( this, "Pelo menos uma das carteiras deverá estar marcada para atualizar!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return;
            }

            // The cast relies on the button being enabled only while a version is selected.
            // Execution info must be prepared before actualizar, because FormActualiza works from
            // this same gestorTarefas.
            gestorTarefas.PreparaExecutionInfoOnLine( ( ComponentesZip )this.listBoxVersoesOnLine.SelectedItem );
            this.actualizar();
        }

        private void listBoxVersoesOnLine_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.btActualiza.Enabled = ( this.listBoxVersoesOnLine.SelectedItem != null );
        }

        /// <summary>
        /// Applies the same ticked-carteira check as the online path, then validates the folder
        /// behind a progress form, in three steps: the folder exists, it holds a ZIP with a valid
        /// name, and that version may be installed.
        /// </summary>
        private void btActualizaDaPasta_Click(object sender, EventArgs e)
        {
            bool algumaCarteiraParaAtualizar = false;
            foreach ( DataRow carteira in this.gestorTarefas.InstInfo.Carteiras.Rows )
            {
                if ( Convert.ToBoolean( carteira["carteira_pode"] ) == true )
                {
                    algumaCarteiraParaAtualizar = true;
                    break;
                }
            }

            if ( !algumaCarteiraParaAtualizar )
            {
                MessageBox.Show( this, "Pelo menos uma das carteiras deverá estar marcada para atualizar!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return;
            }

            using ( MostraProgressoForm form = new MostraProgressoForm( this ) )
            {
                form.AppendMensagem( "A verificar pasta..." );
                if ( !Directory.Exists( this.txtPasta.Text ) )
                {
                    MessageBox.Show( "A pasta não existe.", Properties.Resources.TituloAplicacao,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning );
                    // Returning inside the using still disposes the progress form, so no progress
                    // window is left open after a warning.
                    return;
                }

                ComponentesZip versaoEncontradaNaPasta = gestorTarefas.ObterVersaoNaPasta( this.txtPasta.Text );

                if ( versaoEncontradaNaPasta == null )
                {
                    MessageBox.Show( "Não existe nenhum ficheiro ZIP com nome válido na pasta.", Properties.Resources.TituloAplicacao,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning );
                    return;
                }
                if ( !gestorTarefas.VersaoPodeSerInstalada( versaoEncontradaNaPasta.Versao ) )
                {
                    // The message names the version ComponentesZip found in the folder, formatted
                    // through its ToString.
                    MessageBox.Show( String.Format( "A versão mais recente existente na pasta escolhida ({0}) não pode ser instalada.", versaoEncontradaNaPasta ), Properties.Resources.TituloAplicacao,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning );
                    return;
                }
                // Offline execution info is prepared from the folder path itself, not from the
                // ComponentesZip found above.
                gestorTarefas.PreparaExecutionInfoOffLine( this.txtPasta.Text );
            }

            // Runs after the using block, so the progress form is closed before FormActualiza
            // opens.
            actualizar();
        }

        private void pictureBoxEscolhePasta_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

            folderBrowserDialog.ShowNewFolderButton = false;
            folderBrowserDialog.Description = "Escolha a pasta que contém os ficheiros para fazer a actualização";
            folderBrowserDialog.RootFolder = Environment.SpecialFolder.Desktop;

            // The browser opens on the current text only when that folder exists; otherwise it
            // starts at the Desktop root.
            if ( Directory.Exists( this.txtPasta.Text ) )
                folderBrowserDialog.SelectedPath = this.txtPasta.Text;

            if ( folderBrowserDialog.ShowDialog() == DialogResult.OK )
            {
                // Assigning the text also raises txtPasta_TextChanged, which already enables the
                // button for a non-empty path.
                this.txtPasta.Text = folderBrowserDialog.SelectedPath;
                this.btActualizaDaPasta.Enabled = true;
            }
        }

        /// <summary>
        /// Keeps the folder update button enabled exactly while the text is non-empty; it does not
        /// check that the folder exists, which the click handler does.
        /// </summary>
        private void txtPasta_TextChanged(object sender, EventArgs e)
        {
            if ( this.txtPasta.Text.Length == 0 )
            {
                this.btActualizaDaPasta.Enabled = false;
                return;
            }
            this.btActualizaDaPasta.Enabled = true;
        }

        /// <summary>
        /// Opens FormActualiza without blocking and locks the update group and the refresh button
        /// until it closes. Its height is 80% of the screen height, rounded down; for example 1080
        /// gives 864.
        /// </summary>
        private void actualizar()
        {
            FormActualiza form = new FormActualiza( this.gestorTarefas );
            form.FormClosed += new FormClosedEventHandler(formActualiza_FormClosed);

            form.Height = ( int )Math.Floor( (decimal)Screen.FromControl( this ).Bounds.Height * 0.8m );

            if ( this.WindowState == FormWindowState.Maximized )
            {
                form.StartPosition = FormStartPosition.CenterParent;
            }
            else
            {
                form.StartPosition = FormStartPosition.Manual;
                // The window is placed so it overlaps the last 100 pixels of this window's right
                // edge, centred vertically on the screen; for example, screen height 1080 and form
                // height 864 give Y = (1080 - 864) / 2 = 108.
                form.Location = new Point( this.Location.X + ( this.Width - 100 ), ( Screen.FromControl( this ).Bounds.Height - form.Height ) / 2 );
            }
            form.Show( this );

            this.groupBoxActualizacao.Enabled = false;
            this.btRefrescar.Enabled = false;
        }

        /// <summary>
        /// Controls are re-enabled first; the refresh that follows disables the update group again
        /// if it fails.
        /// </summary>
        private void formActualiza_FormClosed( object sender, FormClosedEventArgs e )
        {
            this.groupBoxActualizacao.Enabled = true;
            this.btRefrescar.Enabled = true;

            this.RefrescaDadosForm();
        }

        /// <summary>
        /// Generates offline material in a modal dialog built from the constructor's info object.
        /// </summary>
        private void btnGerarOffiline_Click( object sender, EventArgs e )
        {
            using ( FormGerarOffline form = new FormGerarOffline( this._instInfo ) )
            {
                form.ShowDialog( this );
            }
        }

        /// <summary>
        /// Reapplies the column sizing whenever the anchored grid is resized along with the window.
        /// </summary>
        private void dgridviewCarteiras_SizeChanged( object sender, EventArgs e )
        {
            DataGridViewHelpers.AutoResizeAllColumns( dgridviewCarteiras );
        }
    }
}
