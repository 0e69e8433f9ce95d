using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace ActualizadorGis.Tests
{
    /// <summary>
    /// Os dados da instalação de exemplo (SQL Server e pastas) e as versões que o servidor de
    /// actualizações oferece a esta instalação.
    /// </summary>
    public class InstalacaoTests
    {
        /// <summary>
        /// Turns any list into its ToString values, so that catalogue entries compare as plain file
        /// names.
        /// </summary>
        private static string[] Nomes<T>(System.Collections.Generic.IEnumerable<T> lista)
        {
            return lista.Select(x => x.ToString()).ToArray();
        }

        [Fact]
        public void InstalacaoInfoLeAsCarteirasEAsVersoesDoServidor()
        {
            InstalacaoInfo info = new InstalacaoInfo();

            Assert.Equal("12.0.0.0", info.VersaoBD.ToString());
            Assert.Equal("12.0.0.0", info.VersaoGWApp.ToString());
            Assert.True(info.IsAnyCarteiraPC);
            DataRow norte = info.Carteiras.Rows[0], sul = info.Carteiras.Rows[1];
            // Reading the columns by name into one array lets a single assertion cover the whole
            // first row. Numeric cells must hold boxed ints, because object equality fails
            // between, for example, a boxed long 15 and a boxed int 15.
            Assert.Equal(new object[] { true, "Carteira Norte", "12.0.0.0", false, "GIS_NORTE", "GDOC_NORTE", 15, 150, 150 },
                new[] { "carteira_pode", "nome", "versao_bd", "bd_pc", "bd", "bd_doc", "SQL_VERSION_MAJOR", "SQL_CURDB_COMPAT", "SQL_MIN_COMPAT" }.Select(c => norte[c]).ToArray());
            // For this row bd_doc must be an empty string and not DBNull.
            Assert.Equal(new object[] { "Carteira Sul", true, "GIS_SUL", "" }, new[] { "nome", "bd_pc", "bd", "bd_doc" }.Select(c => sul[c]).ToArray());
        }

        [Fact]
        public void VersoesOnlineEmModoNormalSoDaMesmaLinha()
        {
            GestorTarefas gestor = new GestorTarefas(new InstalacaoInfo());
            gestor.CarregaVersoesEScriptsDisponiveisOnline();

            Assert.Equal(new[] { "BIN_12.0.0.0.ZIP", "BIN_12.0.0.1.ZIP", "BIN_12.0.0.2.ZIP" }, Nomes(gestor.ListaVersoesOnline));
            Assert.Equal(new[] { "SCRIPT_12.0.0.0__12.0.0.1.ZIP", "SCRIPT_12.0.0.1__12.0.0.2.ZIP" }, Nomes(gestor.ListaScriptsOnLine));
            Assert.Equal(new[] { "RPT_12.0.0.1.ZIP", "RPT_12.0.0.2.ZIP" }, Nomes(gestor.ListaRptsOnline));
            Assert.Equal(new[] { "PERMISSOES_12.0.0.2.ZIP" }, Nomes(gestor.ListaActPermissoesOnLine));
            Assert.Equal(new[] { "MANUAIS_12.0.0.1.ZIP", "MANUAIS_12.0.0.2.ZIP" }, Nomes(gestor.ListaActManuaisOnLine));
        }

        [Fact]
        public void VersoesOnlineEmModoDeFechoAnualPassamALinha()
        {
            InstalacaoInfo anual = new InstalacaoInfo(new InstalacaoInfo(), new VersaoGIS("12.0.0.0"), new VersaoGIS("12.0.0.0"), true);
            GestorTarefas gestor = new GestorTarefas(anual);
            gestor.CarregaVersoesEScriptsDisponiveisOnline();

            // BIN_13.0.0.0.ZIP is listed only in this mode.
            Assert.Equal(new[] { "BIN_12.0.0.0.ZIP", "BIN_12.0.0.1.ZIP", "BIN_12.0.0.2.ZIP", "BIN_13.0.0.0.ZIP" }, Nomes(gestor.ListaVersoesOnline));
            // Os normais só até à origem do anual; o da linha 13.0 fica de fora.
            Assert.Equal(new[] { "SCRIPT_12.0.0.0__12.0.0.1.ZIP", "SCRIPT_12.0.0.1__12.0.0.2.ZIP", "ANUAL_12.0.0.2__13.0.0.0.ZIP" }, Nomes(gestor.ListaScriptsOnLine));
            Assert.True(gestor.VersaoPodeSerInstalada(new VersaoGIS("13.0.0.0")));
        }

        [Fact]
        public void VersaoNaPastaEQuandoPodeSerInstalada()
        {
            GestorTarefas gestor = new GestorTarefas(new InstalacaoInfo());
            Assert.Equal("BIN_12.0.0.2.ZIP", gestor.ObterVersaoNaPasta(Path.Combine(Amostra.Pasta, "pasta-12.0.0.2")).ToString());
            using (PastaTemporaria pasta = new PastaTemporaria())
            {
                pasta.Ficheiro("BIN_SEM_VERSAO.ZIP", "");
                // A BIN whose name carries no version gives null rather than an entry.
                Assert.Null(gestor.ObterVersaoNaPasta(pasta.Caminho));
                pasta.Ficheiro("BIN_13.0.0.0.ZIP", "");
                pasta.Ficheiro("BIN_12.0.0.9.ZIP", "");
                Assert.Equal("13.0.0.0", gestor.ObterVersaoNaPasta(pasta.Caminho).Versao.ToString());
            }
            // A version written with leading zeros, 12.0.0000.0002, is still accepted as
            // installable.
            Assert.True(gestor.VersaoPodeSerInstalada(new VersaoGIS("12.0.0000.0002")));
            // In normal mode both a jump to 13.0 and a version below the current one are refused.
            Assert.False(gestor.VersaoPodeSerInstalada(new VersaoGIS("13.0.0.0")));
            Assert.False(gestor.VersaoPodeSerInstalada(new VersaoGIS("11.9.0.9")));
        }

        [Fact]
        public void SaveToXMLGravaAsCarteirasSemPasswords()
        {
            InstalacaoInfo info = new InstalacaoInfo();
            using (PastaTemporaria pasta = new PastaTemporaria())
            {
                string ficheiro = Path.Combine(pasta.Caminho, "GISInstalacaoInfo.xml");
                // An empty string means success; a folder that does not exist gives a non-empty
                // message instead of an exception.
                Assert.Equal("", info.SaveToXML(ficheiro));

                DataSet lido = new DataSet();
                lido.ReadXml(ficheiro);
                Assert.Equal(new[] { "GIS_NORTE", "GIS_SUL" }, lido.Tables["Carteiras"].Rows.Cast<DataRow>().Select(r => (string)r["bd"]).ToArray());
                string[] nomes = lido.Tables["Definicoes"].Rows.Cast<DataRow>().Select(r => (string)r["nome"]).ToArray();
                Assert.Contains("CaminhoInstalGis", nomes);
                // Definicoes keeps settings such as the install path but not the database password
                // entry.
                Assert.DoesNotContain("PassUtilBD", nomes);

                Assert.NotEqual("", info.SaveToXML(Path.Combine(pasta.Caminho, "nao", "existe.xml")));
            }
        }
    }
}
