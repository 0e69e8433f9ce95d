using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ActualizadorGis.Tests
{
    /// <summary>
    /// O pacote offline: as tasques que o FormGerarOffline junta, corridas como ele as corre,
    /// deixam na pasta de downloads o que "A partir de uma pasta" precisa para a versão de destino.
    /// </summary>
    public class GerarOfflineTests
    {
        [Fact]
        public void OPacoteTemTudoDaOrigemAoDestino()
        {
            InstalacaoInfo instalacao = new InstalacaoInfo();
            VersaoGIS origem = new VersaoGIS("12.0.0.1");
            GestorTarefas gt = new GestorTarefas(new InstalacaoInfo(instalacao, origem, origem, true));
            gt.CarregaVersoesEScriptsDisponiveisOnline();
            // Single throws if the catalogue lists BIN_12.0.0.2.ZIP zero times or several times,
            // so a changed sample server fails here rather than in the asserts below.
            ComponentesZip destino = gt.ListaVersoesOnline.Single(v => v.NomeDoFicheiro == "BIN_12.0.0.2.ZIP");
            gt.PreparaExecutionInfoOnLine(destino);
            // Clearing leaves only the downloads added below in the list, whatever it held before.
            gt.ListaTarefas.Clear();
            gt.ListaTarefas.AddTasque(new DownloadFicheirosTasqueList(), true, true);
            gt.ListaTarefas.AddTasque(new DownloadZipsManuaisTasque(), true, true);
            gt.ListaTarefas.AddTasque(new DownloadCheckGISTasque(), true, true);
            gt.ListaTarefas.AddTasque(new DownloadScriptsExtraTasqueList(), true, true);
            // The runtime name is chosen from the destination version and is used both in the
            // resources URL and as the saved file name; the listing below expects
            // CRRuntime_12_4_mlb.msi.
            string crRuntime = HardCodedInfo.NomeCRRuntime(destino.Versao);
            gt.ListaTarefas.AddTasque(new DownloadFileTasque(HardCodedInfo.UrlRecursos(crRuntime), Path.Combine(HardCodedInfo.PastaDownload, crRuntime)), true, true);

            Assert.Equal(TasqueResultEnum.Sucesso, gt.ExecutarUpgrade(TasqueExecutionModeEnum.Executar, null).Result);

            string pasta = HardCodedInfo.PastaDownload;
            // Paths are made relative by cutting the folder prefix plus one separator. They are
            // sorted ordinally so the expected order is fixed: BIN_ comes before CRRuntime because
            // B < C, and CRRuntime comes before CheckGIS because 'R' (82) < 'h' (104).
            string[] ficheiros = Directory.GetFiles(pasta, "*", SearchOption.AllDirectories).Select(f => f.Substring(pasta.Length + 1)).OrderBy(f => f, System.StringComparer.Ordinal).ToArray();
            Assert.Equal(new[] { "BIN_12.0.0.2.ZIP", "CRRuntime_12_4_mlb.msi", "CheckGIS.SQL", "MANUAIS_12.0.0.1.ZIP", "MANUAIS_12.0.0.2.ZIP", "PERMISSOES_12.0.0.2.ZIP", "RPT_12.0.0.1.ZIP", "RPT_12.0.0.2.ZIP",
                "SCRIPT_12.0.0.1__12.0.0.2.ZIP", Path.Combine("ScriptsExtra", "ScriptsExtra_Manutencao.zip") }, ficheiros);
            // A fresh manager over the base installation must pick the destination BIN from this
            // folder, which is what the "A partir de uma pasta" path reads.
            Assert.Equal("BIN_12.0.0.2.ZIP", new GestorTarefas(instalacao).ObterVersaoNaPasta(pasta).NomeDoFicheiro);
        }

        [Fact]
        public void SemVersoesOnlineAJanelaAbreSemEscolha()
        {
            string versoes = Path.Combine(Amostra.Pasta, "servidor-actualizacoes", "versoes.txt");
            string lista = File.ReadAllText(versoes);
            // An empty versions file leaves the online catalogue empty, which is the case where
            // the origin combo must have no selection.
            File.WriteAllText(versoes, "");
            try
            {
                using (FormGerarOffline form = new FormGerarOffline(new InstalacaoInfo()))
                {
                    ComboBox origem = (ComboBox)form.Controls.Find("cbVersionOri", true).Single();
                    Assert.Null(origem.SelectedItem);
                }
            }
            finally
            {
                // The file is restored in finally because the sample server file is shared by the
                // other tests.
                File.WriteAllText(versoes, lista);
            }
        }
    }
}
