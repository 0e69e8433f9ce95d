/*
 * Tests that drive GestorTarefas over the sample installation. They check what it prepares from an
 * online version (looked up by file name) and from an offline folder. They run the upgrade in test
 * mode and for real, run one script list that fails, and click a column header in the main form.
 * Each test that changes databases creates its own through Amostra with fresh names, and
 * ComCarteirasNovas puts those in place of the sample's carteiras. The real run copies the
 * installation folder first and moves the copy back in a finally block. The test-mode run compares
 * the backup and download folders before and after.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ActualizadorGis.Tests
{
    /// <summary>
    /// A actualização da instalação de exemplo: o que o GestorTarefas prepara, o ensaio e a
    /// actualização a sério. As corridas a sério usam carteiras novas (as da amostra ficam como
    /// estão) e repõem a pasta de instalação no fim.
    /// </summary>
    public class ActualizacaoTests
    {
        /// <summary>
        /// Turns each item into its string form so the lists can be compared with arrays of file
        /// names, such as "RPT_12.0.0.1.ZIP".
        /// </summary>
        private static string[] Nomes<T>(IEnumerable<T> lista)
        {
            return lista.Select(x => x.ToString()).ToArray();
        }

        /// <summary>
        /// Gives the type names of the direct children only; tasks nested inside a child list are
        /// not included (Folhas flattens the whole tree).
        /// </summary>
        private static string[] Tipos(TasqueListGenerica lista)
        {
            return lista.Cast<ITasque>().Select(t => t.GetType().Name).ToArray();
        }

        /// <summary>
        /// A instalação de exemplo com as carteiras trocadas por bases de dados novas; a última fica
        /// desmarcada se pedido.
        /// </summary>
        private static InstalacaoInfo ComCarteirasNovas(bool ultimaDesmarcada, params string[] bds)
        {
            InstalacaoInfo amostra = new InstalacaoInfo();
            InstalacaoInfo info = new InstalacaoInfo(amostra, amostra.VersaoBD, amostra.VersaoGWApp, false);
            // The first sample row serves as a template, so each new row keeps every column value
            // except the ones overwritten below.
            object[] modelo = info.Carteiras.Rows[0].ItemArray;
            // Drops the sample's rows, so only the given databases remain as carteiras.
            info.Carteiras.Rows.Clear();
            foreach (string bd in bds)
            {
                DataRow r = info.Carteiras.Rows.Add(modelo);
                // The same name goes into both nome and bd; bd_pc is read from the database
                // itself, so the flag matches whether it has the PC views.
                r["nome"] = bd;
                r["bd"] = bd;
                r["bd_doc"] = "";
                r["bd_pc"] = GISPCHelperCheck(bd);
            }
            // Only the last row's carteira_pode is set; the other rows keep the template's value.
            // Callers pass at least one name, because the index used is bds.Length - 1.
            info.Carteiras.Rows[bds.Length - 1]["carteira_pode"] = !ultimaDesmarcada;
            return info;
        }

        private static bool GISPCHelperCheck(string bd)
        {
            // Uses the same sa/sa login as Amostra.Ligacao.
            return ActualizadorGisInterop.GISPCHelper.CheckIfIsPC(HardCodedInfo.CS, Amostra.Servidor, bd, "sa", "sa");
        }

        private static ComponentesZip Versao(GestorTarefas gestor, string nome)
        {
            // Reloads the online list on every call. First throws if no entry has exactly that
            // file name.
            gestor.CarregaVersoesEScriptsDisponiveisOnline();
            return gestor.ListaVersoesOnline.First(v => v.NomeDoFicheiro == nome);
        }

        private static IEnumerable<ITasque> Folhas(ITasque tasque)
        {
            TasqueListGenerica lista = tasque as TasqueListGenerica;
            // Walks the tree depth first: a TasqueListGenerica is replaced by the leaves of its
            // children in order, and any other task yields itself.
            return lista == null ? new[] { tasque } : lista.Cast<ITasque>().SelectMany(Folhas);
        }

        private static string VersaoFicheiro(string caminho)
        {
            // Reads the file's version resource, which shows whether the upgrade copied the new
            // component.
            return FileVersionInfo.GetVersionInfo(caminho).FileVersion;
        }

        [Fact]
        public void PreparaOnlineEOfflineComOQueAVersaoPrecisa()
        {
            GestorTarefas online = new GestorTarefas(new InstalacaoInfo());
            online.PreparaExecutionInfoOnLine(Versao(online, "BIN_12.0.0.1.ZIP"));
            Assert.Equal(new[] { "SCRIPT_12.0.0.0__12.0.0.1.ZIP" }, Nomes(online.ExecInfo.ListaScriptsBD));
            Assert.Equal(new[] { "RPT_12.0.0.1.ZIP" }, Nomes(online.ExecInfo.ListaZipsRpts));
            Assert.Empty(online.ExecInfo.ListaZipsPermissoes);
            Assert.Equal(new[] { "MANUAIS_12.0.0.1.ZIP" }, Nomes(online.ExecInfo.ListaZipsManuais));
            string[] tipos = Tipos(online.ListaTarefas);
            Assert.Contains("DownloadFicheirosTasqueList", tipos);
            Assert.Contains("ActualizaBasesDadosTasqueList", tipos);
            Assert.DoesNotContain("AtualizarPermissoesUtilPerfGISTaskList", tipos);

            GestorTarefas offline = new GestorTarefas(new InstalacaoInfo());
            offline.PreparaExecutionInfoOffLine(Path.Combine(Amostra.Pasta, "pasta-12.0.0.2"));
            Assert.False(offline.ExecInfo.VersaoAInstalar.OnLine);
            Assert.Equal("12.0.0.2", offline.ExecInfo.VersaoAInstalar.Versao.ToString());
            Assert.Equal(new[] { "SCRIPT_12.0.0.0__12.0.0.1.ZIP", "SCRIPT_12.0.0.1__12.0.0.2.ZIP" }, Nomes(offline.ExecInfo.ListaScriptsBD));
            Assert.Equal(new[] { "RPT_12.0.0.1.ZIP", "RPT_12.0.0.2.ZIP" }, Nomes(offline.ExecInfo.ListaZipsRpts));
            Assert.Equal(new[] { "PERMISSOES_12.0.0.2.ZIP" }, Nomes(offline.ExecInfo.ListaZipsPermissoes));
            Assert.Equal(new[] { "MANUAIS_12.0.0.1.ZIP", "MANUAIS_12.0.0.2.ZIP" }, Nomes(offline.ExecInfo.ListaZipsManuais));
            tipos = Tipos(offline.ListaTarefas);
            Assert.DoesNotContain("DownloadFicheirosTasqueList", tipos);
            Assert.Contains("AtualizarPermissoesUtilPerfGISTaskList", tipos);
        }

        [Fact]
        public void OEnsaioNaoMudaNada()
        {
            string instalacao = Path.Combine(Amostra.Pasta, "instalacao", "GIS");
            // Both snapshots are taken before the run, so the equality checks afterwards show that
            // no file was added or removed.
            string[] backups = Directory.GetFiles(Path.Combine(Amostra.Pasta, "sql", "Backup"));
            string[] downloads = Directory.GetFiles(HardCodedInfo.PastaDownload, "*", SearchOption.AllDirectories);
            GestorTarefas gestor = new GestorTarefas(new InstalacaoInfo());
            gestor.PreparaExecutionInfoOnLine(Versao(gestor, "BIN_12.0.0.2.ZIP"));

            TasqueExecutionResultInfo resultado = gestor.ExecutarUpgrade(TasqueExecutionModeEnum.Testar, null);

            Assert.Equal(TasqueResultEnum.Sucesso, resultado.Result);
            Assert.Equal("12.0.0.0", Amostra.Escalar("GIS_NORTE", "SELECT versao FROM SYS_CFG"));
            Assert.Equal(backups, Directory.GetFiles(Path.Combine(Amostra.Pasta, "sql", "Backup")));
            Assert.Equal("12.0.0.0", VersaoFicheiro(Path.Combine(instalacao, "MIROVANConceito.DLL")));
            Assert.Equal(downloads, Directory.GetFiles(HardCodedInfo.PastaDownload, "*", SearchOption.AllDirectories));
            // In test mode the first task stays enabled; the real run below expects the opposite.
            Assert.True(gestor.ListaTarefas.Cast<ITasque>().First().ExecutarTarefa);
            Assert.Empty(gestor.Avisos);
        }

        [Fact]
        public void AActualizacaoLevaAsCarteirasMarcadasEOsComponentesAVersao()
        {
            string marcada = Amostra.NovaCarteira("12.0.0.0", true), desmarcada = Amostra.NovaCarteira("12.0.0.0", false);
            string instalacao = Path.Combine(Amostra.Pasta, "instalacao", "GIS");
            string copia = instalacao + ".antes";
            // The copy is what the finally block restores, even when an assertion fails partway
            // through.
            new CopyFolderTasque(instalacao, copia).Executar(null, TasqueExecutionModeEnum.Executar);
            try
            {
                // true unticks the last name, so only marcada is selected.
                GestorTarefas gestor = new GestorTarefas(ComCarteirasNovas(true, marcada, desmarcada));
                gestor.PreparaExecutionInfoOnLine(Versao(gestor, "BIN_12.0.0.2.ZIP"));

                TasqueExecutionResultInfo resultado = gestor.ExecutarUpgrade(TasqueExecutionModeEnum.Executar, null);

                // Lists every failed leaf with its description and log, and uses that list as the
                // message when the overall result is not success.
                string falhas = string.Join(Environment.NewLine, Folhas(gestor.ListaTarefas).Where(t => t.ExecutionResultInfo.Result == TasqueResultEnum.Falhou).Select(t => t.Descricao + ": " + t.ExecutionResultInfo.Log));
                Assert.True(resultado.Result == TasqueResultEnum.Sucesso, falhas);
                Assert.Equal("12.0.0.2", Amostra.Escalar(marcada, "SELECT versao FROM SYS_CFG"));
                Assert.Equal("12.0.0.0", Amostra.Escalar(desmarcada, "SELECT versao FROM SYS_CFG"));
                // The marked database must still be in PC mode after the upgrade.
                Assert.True(ActualizadorGisInterop.GISPCHelper.CheckIfIsPC(HardCodedInfo.CS, Amostra.Servidor, marcada, "sa", "sa"));
                // Exactly one backup matching UPG_<name>_*.BAK must exist for the marked database,
                // and none for the unmarked one.
                Assert.Single(Directory.GetFiles(Path.Combine(Amostra.Pasta, "sql", "Backup"), "UPG_" + marcada + "_*.BAK"));
                Assert.Empty(Directory.GetFiles(Path.Combine(Amostra.Pasta, "sql", "Backup"), "UPG_" + desmarcada + "_*.BAK"));
                Assert.Equal("12.0.0.2", VersaoFicheiro(Path.Combine(instalacao, "MIROVANConceito.DLL")));
                Assert.True(File.Exists(Path.Combine(Amostra.Pasta, "instalacao", "Imagens", "MANUAIS", "ManualGIS.txt")));
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(Amostra.Pasta, "instalacao", "GW", "Actualizadores"), "*.LOG"));
                // Na actualização a sério, o que correu bem fica desligado para uma nova execução.
                Assert.False(gestor.ListaTarefas.Cast<ITasque>().First().ExecutarTarefa);
                GestorTarefas.AvisoTask aviso = gestor.Avisos.Single();
                Assert.Equal("Reindexar a carteira depois de actualizar para 12.0.0.2", aviso.Aviso);
                Assert.Contains("SCRIPT_12.0.0.1__12.0.0.2.ZIP", aviso.TaskPath);
            }
            finally
            {
                Directory.Delete(instalacao, true);
                Directory.Move(copia, instalacao);
            }
        }

        [Fact]
        public void OCabecalhoDasCarteirasDesmarcaTodasDepoisDeRefrescar()
        {
            using (FormPrincipal form = new FormPrincipal(new InstalacaoInfo()))
            {
                // The form is shown and pending events are processed so its controls exist before
                // the refresh click.
                form.Show();
                Application.DoEvents();
                ((Button)form.Controls.Find("btRefrescar", true).Single()).PerformClick();
                // Find searches nested controls; Single throws unless exactly one control has that
                // name.
                DataGridView grelha = (DataGridView)form.Controls.Find("dgridviewCarteiras", true).Single();
                grelha.Refresh();

                // Um clique na caixa do cabeçalho: o Mono só levanta o ColumnHeaderMouseClick da grelha.
                int coluna = grelha.Columns["carteira_pode"].Index;
                // Row index -1 marks the header; x = 10 and y = half the header height put the
                // click inside the header cell of carteira_pode.
                typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grelha,
                    new object[] { new DataGridViewCellMouseEventArgs(coluna, -1, 10, grelha.ColumnHeadersHeight / 2, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)) });

                // Expects exactly two rows, with both boxes unticked.
                Assert.Equal(new object[] { false, false }, grelha.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[coluna].Value).ToArray());
            }
        }

        [Fact]
        public void UmScriptQueFalhaParaAsBasesDeDadosComAMensagem()
        {
            // A tabela que o primeiro script cria já existe.
            string bd = Amostra.NovaCarteira("12.0.0.0", false);
            // The table is created directly so that the first script's CREATE TABLE hits an
            // existing object.
            using (GWCommonNET.SqlDA dal = new GWCommonNET.SqlDA(Amostra.Ligacao(bd), "teste"))
            {
                dal.ExecuteNonQuery(new GWCommonNET.SqlQueryInfo("CREATE TABLE NOTAS_CARTEIRA (id INT)", "teste"));
            }
            // false leaves the single database ticked.
            GestorTarefas gestor = new GestorTarefas(ComCarteirasNovas(false, bd));
            gestor.PreparaExecutionInfoOnLine(Versao(gestor, "BIN_12.0.0.2.ZIP"));
            // Download and decompression run first so the script files are in place; then only the
            // database list runs, and its result can be checked on its own.
            new DownloadFicheirosTasqueList().Executar(gestor.ExecInfo, TasqueExecutionModeEnum.Executar);
            new DescomprimirFicheirosTasqueList().Executar(gestor.ExecInfo, TasqueExecutionModeEnum.Executar);

            ActualizaBasesDadosTasqueList scripts = new ActualizaBasesDadosTasqueList();
            Assert.Equal(TasqueResultEnum.Falhou, scripts.Executar(gestor.ExecInfo, TasqueExecutionModeEnum.Executar));

            // Exactly one leaf must have failed, and its log carries the server's message.
            ITasque falhou = Folhas(scripts).Single(t => t.ExecutionResultInfo.Result == TasqueResultEnum.Falhou);
            Assert.Contains("There is already an object named 'NOTAS_CARTEIRA'", falhou.ExecutionResultInfo.Log);
            // The version row is unchanged because the failing script ran before any version
            // update.
            Assert.Equal("12.0.0.0", Amostra.Escalar(bd, "SELECT versao FROM SYS_CFG"));
        }
    }
}
