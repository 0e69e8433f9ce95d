/*
 * Central place for the property ids, file names, working folders and update-server addresses used
 * by the tasks. Settings come from appSettings through Definicao, each with a default, so a
 * missing key never yields null. The folder properties create their directory whenever they are
 * read, and every update address is built on UrlServidorActualizacoes, which always ends in a
 * slash. The two Descasca methods pull version numbers out of downloaded file names with one
 * shared regular expression.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;

namespace ActualizadorGis
{
    /// <summary>
    /// Nomes, pastas de trabalho, endereços do servidor de actualizações e ids das propriedades da
    /// execução (ordinais de ExecucaoInfoPropertyEnum) usados pelas tasques.
    /// </summary>
    public static class HardCodedInfo
    {
        #region Ids de propriedades
        /// <summary>
        /// PastaDebug, PastaInstalacao and PASTA_GWPARAM are three names for the same id, the
        /// CaminhoInstalGis ordinal, so a lookup through any of them reads the same property.
        /// </summary>
        public const int PastaDebug = (int)ExecucaoInfoPropertyEnum.CaminhoInstalGis;
        public const int PastaInstalacao = (int)ExecucaoInfoPropertyEnum.CaminhoInstalGis;
        public const int PASTA_GWPARAM = (int)ExecucaoInfoPropertyEnum.CaminhoInstalGis;
        public const int PastaActualizar = (int)ExecucaoInfoPropertyEnum.CaminhoUpdateBIN;
        public const int COM_GISPARAM = (int)ExecucaoInfoPropertyEnum.ServidorCOMGISParam;
        public const int COM_RUNORDERS = (int)ExecucaoInfoPropertyEnum.ServidorCOMRunOrders;
        public const int COM_I2SSRV = (int)ExecucaoInfoPropertyEnum.ServidorCOMI2SSRV;
        /// <summary>
        /// Maps to the same id as the Servidor setting.
        /// </summary>
        public const int DB_SERVIDOR_COMPLETO = (int)ExecucaoInfoPropertyEnum.Servidor;
        public const int DB_PASSWORD = (int)ExecucaoInfoPropertyEnum.PassUtilBD;
        #endregion

        #region Nomes
        public const string SetupGWServer = "SetupGWServer.exe";
        public const string FE_PROCESS = "GISFE.exe";
        public const string ASTERISCOS = "********";
        public const string GWSERVER_UNINSTALL_CHAR = "/u";
        public const string SILENT_CHAR = "/s";
        public const string NomePastaScriptsExtra = "ScriptsExtra";
        #endregion

        /// <summary>
        /// Valor de uma definição de appSettings do ficheiro de configuração do programa.
        /// </summary>
        public static string Definicao(string chave, string valorPorOmissao)
        {
            // The default is used only when the key is absent; a key present with an empty value
            // returns "".
            string valor = ConfigurationManager.AppSettings[chave];
            return valor ?? valorPorOmissao;
        }

        #region Pastas de trabalho (criadas quando pedidas)
        private static string Pasta(string caminho)
        {
            // Directory.CreateDirectory also creates any missing parent folders, so nested paths
            // such as Download\ScriptsExtra work on a clean machine.
            if (!Directory.Exists(caminho))
            {
                Directory.CreateDirectory(caminho);
            }
            return caminho;
        }

        public static string PastaTrabalho
        {
            // Each read looks up the setting again and checks the disk; with no PastaTrabalho key
            // the folder is ActualizadorGis under the user's temp path.
            get { return Pasta(Definicao("PastaTrabalho", Path.Combine(Path.GetTempPath(), "ActualizadorGis"))); }
        }

        public static string PastaDownload
        {
            get { return Pasta(Path.Combine(PastaTrabalho, "Download")); }
        }

        public static string PastaTemp
        {
            get { return Pasta(Path.Combine(PastaTrabalho, "Temp")); }
        }

        public static string PastaTempGISPermissoes
        {
            get { return Pasta(Path.Combine(PastaTrabalho, "TempPermissoes")); }
        }

        public static string PastaDownloadScriptsExtra
        {
            // Reading this also creates PastaTrabalho and Download, since it is built from
            // PastaDownload.
            get { return Pasta(Path.Combine(PastaDownload, NomePastaScriptsExtra)); }
        }

        public static string PastaTempScriptsExtra
        {
            get { return Pasta(Path.Combine(PastaTrabalho, "TempScriptsExtra")); }
        }
        #endregion

        /// <summary>
        /// Connection string completa da base de dados principal.
        /// </summary>
        public static string CS
        {
            get
            {
                // Reads the same appSettings keys that InstalacaoInfo reads by enum name, but
                // falls back to "(local)", "GIS" and empty credentials, where InstalacaoInfo would
                // get empty strings.
                return new GWCommonNET.SqlConnInfo(Definicao("Servidor", "(local)"), Definicao("BDPrincipal", "GIS"),
                    Definicao("UtilizadorBD", ""), Definicao("PassUtilBD", "")).ConnectionString;
            }
        }

        #region Servidor de actualizações
        /// <summary>
        /// Endereço base do servidor de actualizações, terminado em "/".
        /// </summary>
        public static string UrlServidorActualizacoes
        {
            get
            {
                string url = Definicao("UrlServidorActualizacoes", "https://updates.example/GISWINDOWS/UPDATES/");
                // The trailing slash lets the members below append names directly: a setting
                // "base" becomes "base/", and UrlScript("X.ZIP", true) then gives
                // "base/scripts_anuais/X.ZIP".
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        public static string UrlListaDeVersoes { get { return UrlServidorActualizacoes + "versoes.txt"; } }
        public static string UrlListaDeRpts { get { return UrlServidorActualizacoes + "rpts.txt"; } }
        public static string UrlListaDeScripts { get { return UrlServidorActualizacoes + "scripts.txt"; } }
        public static string UrlListaDeScriptsAnuais { get { return UrlServidorActualizacoes + "scripts_anuais.txt"; } }
        public static string UrlListaDeActPermissoes { get { return UrlServidorActualizacoes + "permissoes.txt"; } }
        public static string UrlListaDeManuais { get { return UrlServidorActualizacoes + "manuais.txt"; } }
        public static string UrlListaDeScriptsExtra { get { return UrlServidorActualizacoes + "scriptsextra.txt"; } }
        public static string UrlCheckGIS { get { return UrlServidorActualizacoes + "CheckGIS.SQL"; } }

        public static string UrlComponentes(string nomeFicheiro)
        {
            return UrlServidorActualizacoes + "componentes/" + nomeFicheiro;
        }

        public static string UrlScript(string nomeScript, bool anual)
        {
            return UrlServidorActualizacoes + (anual ? "scripts_anuais/" : "scripts/") + nomeScript;
        }

        public static string UrlScriptsExtra(string nomeFicheiro)
        {
            return UrlServidorActualizacoes + "scriptsextra/" + nomeFicheiro;
        }

        /// <summary>
        /// O instalador do Crystal Reports runtime: 12.4 para versões abaixo de 15.0, senão 12.7.
        /// </summary>
        public static string NomeCRRuntime(VersaoGIS versao)
        {
            // Any version comparing below 15.0.0000.0000, such as 14.9.x, takes the first file
            // name; 15.0.0000.0000 itself and anything above take the second.
            return versao.CompareTo(new VersaoGIS("15.0.0000.0000")) < 0 ? "CRRuntime_12_4_mlb.msi" : "CRRuntime_12_7_mlb.msi";
        }

        public static string UrlRecursos(string nomeFicheiro)
        {
            return UrlServidorActualizacoes + "RECURSOS/" + nomeFicheiro;
        }
        #endregion

        #region Versões nos nomes dos ficheiros
        /// <summary>
        /// Digits followed by at least one dot-and-digits group; a lone number without a dot never
        /// matches, and only the first match in a name is used.
        /// </summary>
        private static readonly Regex rxVersao = new Regex(@"\d+(?:\.\d+)+");

        /// <summary>
        /// A versão no nome de um zip, por exemplo "BIN_12.0.0.1.ZIP" dá "12.0.0.1". Lança
        /// FormatException se o nome não tiver versão.
        /// </summary>
        public static string DescascaVersaoFicheiro(string nomeFicheiro)
        {
            Match m = rxVersao.Match(nomeFicheiro);
            if (!m.Success)
            {
                throw new FormatException(string.Format("O nome {0} não tem versão.", nomeFicheiro));
            }
            return m.Value;
        }

        /// <summary>
        /// A versão de origem (antes de "__") ou de destino (depois) no nome de um script, por
        /// exemplo "SCRIPT_12.0.0.0__12.0.0.1.ZIP".
        /// </summary>
        public static string DescascaVersaoScript(string nomeScript, bool origem)
        {
            int i = nomeScript.IndexOf("__", StringComparison.Ordinal);
            if (i < 0)
            {
                throw new FormatException(string.Format("O nome {0} não tem versão de origem e de destino.", nomeScript));
            }
            return DescascaVersaoFicheiro(origem ? nomeScript.Substring(0, i) : nomeScript.Substring(i + 2));
        }
        #endregion
    }
}
