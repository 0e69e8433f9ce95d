/*
 * Builds an offline copy of the updater's downloads for a chosen pair of versions. The constructor
 * loads the online version list once and binds separate copies of it to the origin and destination
 * combo boxes. When the user closes with OK, FormGerarOffline_FormClosing checks the target folder
 * and empties it. It then runs a GestorTarefas download task list for the chosen versions into
 * HardCodedInfo.PastaDownload and moves every downloaded file into the target folder. Any refusal
 * or failure sets e.Cancel, so the dialog stays open with its choices intact.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GWCommonNET;
using System.IO;

namespace ActualizadorGis
{
    public partial class FormGerarOffline : Form
    {
        /// <summary>
        /// Installation data passed in by the caller, kept so the closing handler can derive a new
        /// InstalacaoInfo for the chosen origin version.
        /// </summary>
        InstalacaoInfo _instInfo;

        public FormGerarOffline(InstalacaoInfo instInfo)
        {
            InitializeComponent();
            
            _instInfo = instInfo;
            InstalacaoInfo instInfoTmp = new InstalacaoInfo(instInfo, new VersaoGIS("0.0.0.0"), new VersaoGIS("0.0.0.0"), true);
            GestorTarefas gt = new GestorTarefas(instInfoTmp);
            
            gt.CarregaVersoesEScriptsDisponiveisOnline();
            // Two separate lists are used because binding both combo boxes to the same list object
            // would make them share one binding position, so picking in one would change the
            // other.
            List<ComponentesZip> listaOri = new List<ComponentesZip>(gt.ListaVersoesOnline);
            List<ComponentesZip> listaDest = new List<ComponentesZip>(gt.ListaVersoesOnline);
            
            //Comboios
            int ori = -1;

            // Walks backward from the last entry and stops at the first one whose version equals
            // the installed VersaoGWApp, leaving ori at that index.
            for (int i = listaOri.Count - 1; i > 0 && ori == -1; i--)
            { 
                if(listaOri[i].Versao.CompareTo(instInfo.VersaoGWApp) == 0)
                {
                    ori = i; 
                }
            }

            // If the installed version is not in the online list, the first entry is preselected;
            // an empty list leaves nothing selected.
            if (ori == -1 && listaOri.Count > 0)
            {
                ori = 0;
            }

            cbVersionOri.DataSource = listaOri;
            cbVersionOri.SelectedIndex = ori ;


            cbVersionDest.DataSource = listaDest;
            // Preselects the last entry of the online list. With an empty list this index is -1,
            // which leaves nothing selected.
            cbVersionDest.SelectedIndex = cbVersionDest.Items.Count - 1;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // The browser opens at the typed folder only when that path exists; otherwise
            // SelectedPath is left as it was.
            if (!String.IsNullOrEmpty(txtFolderDest.Text) && Directory.Exists(txtFolderDest.Text))
            {
                this.fbdBrowse.SelectedPath = txtFolderDest.Text;
            }

            if (this.fbdBrowse.ShowDialog(this) == DialogResult.OK)
            {
                txtFolderDest.Text = fbdBrowse.SelectedPath;
            }
        }

        private void FormGerarOffline_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user-driven closes are checked; closes for other reasons, such as a Windows
            // shutdown or Application.Exit, pass straight through.
            if (e.CloseReason == CloseReason.None || e.CloseReason == CloseReason.UserClosing)
            {
                // DialogResult is OK only when btOK closed the form; Cancel and the title-bar
                // close skip all of the work below.
                if (DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    if (String.IsNullOrEmpty(txtFolderDest.Text) || (!String.IsNullOrEmpty(txtFolderDest.Text) && !Directory.Exists(txtFolderDest.Text)))
                    {
                        MessageBox.Show(this, "Deve ser indicada a pasta destino!", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Cancelling the close keeps the dialog open so the user can correct the
                        // folder.
                        e.Cancel = true;
                    }
                    else
                    {
                        try
                        {
                            if (MessageBox.Show(this, String.Format("O conteúdo da pasta \"{0}\" será apagado.{1}{1}{1}Tem a certeza que pretende continuar?", txtFolderDest.Text, Environment.NewLine), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                            {
                                e.Cancel = true;
                                return;
                            }
                            
                            //Apagar tudo da pasta target
                            foreach (string fichApagar in Directory.GetFiles(txtFolderDest.Text, "*", SearchOption.AllDirectories))
                            { //Os ficheiros que não saiam no ok que depois são excluidos (ex: ficheiros inno)
                                File.Delete(fichApagar);
                            }

                            // The files were already removed recursively, so only the top-level
                            // folders remain, and they are deleted together with their now-empty
                            // subtrees.
                            foreach (string pastaApagar in Directory.GetDirectories(txtFolderDest.Text, "*", SearchOption.TopDirectoryOnly))
                            { //As pastas que não saiam no ok que depois são excluidas (ex: ficheiros inno)
                                Directory.Delete(pastaApagar, true);
                            }

                            // The origin version chosen by the user is passed as both versions of
                            // the task context.
                            VersaoGIS versaoGIS = ((ComponentesZip)cbVersionOri.SelectedItem).Versao;
                            InstalacaoInfo instInfoTmp = new InstalacaoInfo(_instInfo, versaoGIS, versaoGIS, true); //Estes parâmetros servem apenas para não se ter erro de objectos null

                            GestorTarefas gt = new GestorTarefas(instInfoTmp);

                            //Fazer as mesmas tasques da actualização puxando versões exactas (e não last version)
                            gt.CarregaVersoesEScriptsDisponiveisOnline();

                            ComponentesZip componenteDest = (ComponentesZip)(cbVersionDest.SelectedItem);
                            // Runs after CarregaVersoesEScriptsDisponiveisOnline on the same
                            // GestorTarefas and targets the exact destination entry picked in the
                            // combo box.
                            gt.PreparaExecutionInfoOnLine(componenteDest);

                            // Whatever tasks were queued before this point are discarded, so only
                            // the download tasks added below run.
                            gt.ListaTarefas.Clear();
                            gt.ListaTarefas.AddTasque(new DownloadFicheirosTasqueList(), true, true); //Descarrega a GISWin e outros ficheiros definididos na listagem da página da PL
                            gt.ListaTarefas.AddTasque(new DownloadZipsManuaisTasque(), true, true);
                            gt.ListaTarefas.AddTasque(new DownloadCheckGISTasque(), true, true);
							gt.ListaTarefas.AddTasque(new DownloadScriptsExtraTasqueList(), true, true); //Vai buscar os scripts extra, presentes na página da PL

                            // The runtime file name depends on the destination version. It is
                            // downloaded from the resources URL into the download folder under
                            // that same name.
                            string nomeCRRuntime = HardCodedInfo.NomeCRRuntime(componenteDest.Versao);
                            gt.ListaTarefas.AddTasque(new DownloadFileTasque(HardCodedInfo.UrlRecursos(nomeCRRuntime), Path.Combine(HardCodedInfo.PastaDownload, nomeCRRuntime)), true, true);
               
                            //Apagar tudo da pasta download (1º parte)
                            foreach (string fichApagar in Directory.GetFiles(HardCodedInfo.PastaDownload, "*", SearchOption.AllDirectories))
                            {
                                // The download folder is emptied before the run so that only files
                                // fetched by this run are moved afterwards. A file that cannot be
                                // deleted is skipped silently.
                                try
                                {
                                    File.Delete(fichApagar);
                                }
                                catch (Exception)
                                {
                                }
                            }

                            TasqueExecutionResultInfo res;
                            // The progress form is disposed as soon as ExecutarUpgrade returns,
                            // before the result is inspected.
                            using (MostraProgressoForm mostraProgressoForm = new MostraProgressoForm(Text, this))
                            {
                                mostraProgressoForm.Size = new System.Drawing.Size(500, 300);
                                res = gt.ExecutarUpgrade(TasqueExecutionModeEnum.Executar, mostraProgressoForm);
                            }

                            // On failure the task log is shown and the dialog stays open; files
                            // already deleted from the target folder are not restored.
                            if (res.Result != TasqueResultEnum.Sucesso)
                            {
                                MessageBox.Show(this, res.Log, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                e.Cancel = true;
                                
                                return;
                            }
                            
                            //Apaga o que está dentro da pasta download + ficheiros prontos a serem instalados e recolocá-los no local certo
                            foreach (string fichOk in Directory.GetFiles(HardCodedInfo.PastaDownload, "*", SearchOption.AllDirectories))
                            { 
                                // Gives the file's subfolder relative to the download folder. For
                                // example, <PastaDownload>\sub\a.dll gives "sub" and is moved to
                                // <target>\sub\a.dll, while a file at the root gives "" and lands
                                // directly in the target.
                                string caminhoPasta = Path.GetDirectoryName(fichOk).Replace(HardCodedInfo.PastaDownload, "").Trim(new char[] {'\\', '/' });
                                string fichDest = Path.Combine(txtFolderDest.Text, Path.Combine(caminhoPasta, Path.GetFileName(fichOk)));
                                string folderDest = Path.GetDirectoryName(fichDest);

                                // File.Move throws if the destination already exists, so any
                                // existing file there is deleted first.
                                if (File.Exists(fichDest))
                                {
                                    File.Delete(fichDest);
                                }

                                if (!Directory.Exists(folderDest))
                                    Directory.CreateDirectory(folderDest);

                                File.Move(fichOk, fichDest);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception, including one from the deletions above, is shown and
                            // keeps the dialog open.
                            MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            e.Cancel = true;
                        }
                    }
                }
            }
        }
    }
}
