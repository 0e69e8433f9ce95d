/*
 * Holds a snapshot of this server's installation: every setting listed in definicoes, read once
 * from appSettings by its enum name, plus a table of carteiras built by querying the main database
 * and then each carteira's own database. Refresh builds that table, the lowest database version
 * across carteiras and the file version of one component in the install folder. The first
 * constructor runs Refresh immediately, while the copying constructor takes the given versions and
 * never queries SQL Server. Callers read values through Definicao or the typed properties, and
 * SaveToXML writes the snapshot without passwords.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using ActualizadorGisInterop;
using GWCommonNET;

namespace ActualizadorGis
{
    /// <summary>
    /// Os dados da instalação deste servidor: as definições do ficheiro de configuração (cada uma
    /// com o nome de um membro de ExecucaoInfoPropertyEnum) e o que se lê do SQL Server: as
    /// carteiras da base de dados principal, a versão de cada uma (SYS_CFG), o tamanho e o nível de
    /// compatibilidade.
    /// </summary>
    public class InstalacaoInfo
    {
        /// <summary>
        /// O componente cuja versão de ficheiro é a versão da aplicação instalada.
        /// </summary>
        public const string ComponenteVersaoAplicacao = "MIROVANConceito.DLL";

        /// <summary>
        /// Only these ids are loaded; Definicao returns null for any id outside this list, VersaoBD
        /// included.
        /// </summary>
        private static readonly ExecucaoInfoPropertyEnum[] definicoes = {
            ExecucaoInfoPropertyEnum.Servidor, ExecucaoInfoPropertyEnum.BDPrincipal, ExecucaoInfoPropertyEnum.UtilizadorBD, ExecucaoInfoPropertyEnum.PassUtilBD,
            ExecucaoInfoPropertyEnum.CaminhoGW, ExecucaoInfoPropertyEnum.CaminhoActualizadores, ExecucaoInfoPropertyEnum.CaminhoUpdateBIN, ExecucaoInfoPropertyEnum.CaminhoUpdateBinOLD,
            ExecucaoInfoPropertyEnum.CaminhoInstalGis, ExecucaoInfoPropertyEnum.CaminhoRPTs, ExecucaoInfoPropertyEnum.CaminhoRPTsOld, ExecucaoInfoPropertyEnum.CaminhoMSIs,
            ExecucaoInfoPropertyEnum.UtilizadorCOM, ExecucaoInfoPropertyEnum.PasswUtilizadCOM, ExecucaoInfoPropertyEnum.ModoFechoAnual,
            ExecucaoInfoPropertyEnum.FEPath, ExecucaoInfoPropertyEnum.FEBDServer, ExecucaoInfoPropertyEnum.FEBDName, ExecucaoInfoPropertyEnum.FEBDUser, ExecucaoInfoPropertyEnum.FEBDUserPW, ExecucaoInfoPropertyEnum.FEBDPodeCorrerTask,
            ExecucaoInfoPropertyEnum.IdCliente, ExecucaoInfoPropertyEnum.PastaImagensServidor, ExecucaoInfoPropertyEnum.PastaImagensPadraoRelativoComputadorLocal, ExecucaoInfoPropertyEnum.FazBackup,
            ExecucaoInfoPropertyEnum.ConnectionNSP, ExecucaoInfoPropertyEnum.Codigo, ExecucaoInfoPropertyEnum.Password,
            ExecucaoInfoPropertyEnum.ServidorCOMGISParam, ExecucaoInfoPropertyEnum.ServidorCOMRunOrders, ExecucaoInfoPropertyEnum.ServidorCOMI2SSRV };

        /// <summary>
        /// These ids are stored as bool rather than string, and the typed getters rely on that for
        /// their casts.
        /// </summary>
        private static readonly ExecucaoInfoPropertyEnum[] definicoesBooleanas = {
            ExecucaoInfoPropertyEnum.ModoFechoAnual, ExecucaoInfoPropertyEnum.FEBDPodeCorrerTask, ExecucaoInfoPropertyEnum.FazBackup };

        /// <summary>
        /// Ids whose values SaveToXML leaves out of the file; they remain in memory and are still
        /// returned by Definicao.
        /// </summary>
        private static readonly ExecucaoInfoPropertyEnum[] passwords = {
            ExecucaoInfoPropertyEnum.PassUtilBD, ExecucaoInfoPropertyEnum.PasswUtilizadCOM, ExecucaoInfoPropertyEnum.FEBDUserPW, ExecucaoInfoPropertyEnum.Password };

        private Dictionary<ExecucaoInfoPropertyEnum, object> _definicoes;
        private DataTable _carteiras;
        private VersaoGIS _versaoBD;
        private VersaoGIS _versaoGWApp;

        /// <summary>
        /// Lê as definições e carrega do SQL Server os dados das carteiras.
        /// </summary>
        public InstalacaoInfo()
        {
            _definicoes = new Dictionary<ExecucaoInfoPropertyEnum, object>();
            foreach (ExecucaoInfoPropertyEnum id in definicoes)
            {
                // A missing key becomes "", so the string getters never return null for a listed
                // id.
                string valor = ConfigurationManager.AppSettings[id.ToString()] ?? "";
                // A boolean setting is true only when its trimmed text is "true" in any letter
                // case: "True " gives true, while "1", "yes" or a missing key give false.
                _definicoes[id] = Array.IndexOf(definicoesBooleanas, id) >= 0 ? (object)(valor.Trim().ToLower() == "true") : valor;
            }
            this.Refresh();
        }

        /// <summary>
        /// Cópia de outra instalação com outras versões e outro modo de fecho anual.
        /// </summary>
        public InstalacaoInfo(InstalacaoInfo origem, VersaoGIS versaoBD, VersaoGIS versaoGWApp, bool modoFechoAnual)
        {
            // The dictionary is copied so that changing ModoFechoAnual here leaves the source
            // unchanged; the carteiras table is copied with its rows, and Refresh is not called.
            _definicoes = new Dictionary<ExecucaoInfoPropertyEnum, object>(origem._definicoes);
            _definicoes[ExecucaoInfoPropertyEnum.ModoFechoAnual] = modoFechoAnual;
            _carteiras = origem._carteiras.Copy();
            _versaoBD = versaoBD;
            _versaoGWApp = versaoGWApp;
        }

        /// <summary>
        /// O valor de uma definição, ou null se o id não for de uma definição.
        /// </summary>
        public object Definicao(ExecucaoInfoPropertyEnum id)
        {
            object valor;
            return _definicoes.TryGetValue(id, out valor) ? valor : null;
        }

        public string Servidor { get { return (string)this.Definicao(ExecucaoInfoPropertyEnum.Servidor); } }
        public string BDPrincipal { get { return (string)this.Definicao(ExecucaoInfoPropertyEnum.BDPrincipal); } }
        public string UtilizadorBD { get { return (string)this.Definicao(ExecucaoInfoPropertyEnum.UtilizadorBD); } }
        public string PassUtilBD { get { return (string)this.Definicao(ExecucaoInfoPropertyEnum.PassUtilBD); } }
        public string CaminhoGW { get { return (string)this.Definicao(ExecucaoInfoPropertyEnum.CaminhoGW); } }
        public string CaminhoActualizadores { get { return (string)this.Definicao(ExecucaoInfoPropertyEnum.CaminhoActualizadores); } }
        public string CaminhoUpdateBIN { get { return (string)this.Definicao(ExecucaoInfoPropertyEnum.CaminhoUpdateBIN); } }
        public string CaminhoInstalGIS { get { return (string)this.Definicao(ExecucaoInfoPropertyEnum.CaminhoInstalGis); } }
        public string CaminhoMSIs { get { return (string)this.Definicao(ExecucaoInfoPropertyEnum.CaminhoMSIs); } }
        public bool ModoFechoAnual { get { return (bool)this.Definicao(ExecucaoInfoPropertyEnum.ModoFechoAnual); } }

        /// <summary>
        /// A versão mais baixa das bases de dados das carteiras.
        /// </summary>
        public VersaoGIS VersaoBD
        {
            get { return _versaoBD; }
        }

        /// <summary>
        /// A versão de ficheiro do componente principal na pasta de instalação.
        /// </summary>
        public VersaoGIS VersaoGWApp
        {
            get { return _versaoGWApp; }
        }

        /// <summary>
        /// Uma linha por carteira, com carteira_pode (marcada para actualizar), nome, versao_bd,
        /// bd_pc, BD_SIZE (GB), servidor, bd, servidor_doc, bd_doc, SQL_VERSION_MAJOR,
        /// SQL_CURDB_COMPAT, SQL_MIN_COMPAT, provider e connExtraParams.
        /// </summary>
        public DataTable Carteiras
        {
            get { return _carteiras; }
        }

        public bool IsAnyCarteiraPC
        {
            // DataTable.Select filters on the bd_pc column; an empty table gives false.
            get { return _carteiras.Select("bd_pc = true").Length > 0; }
        }

        /// <summary>
        /// Volta a ler do SQL Server as carteiras e os seus dados, e a versão da aplicação.
        /// </summary>
        public void Refresh()
        {
            // The new table is assigned to _carteiras only after every carteira has been read, so
            // an exception from any query leaves the previous table and versions in place.
            DataTable carteiras = new DataTable("Carteiras");
            carteiras.Columns.Add("carteira_pode", typeof(bool));
            carteiras.Columns.Add("nome", typeof(string));
            carteiras.Columns.Add("versao_bd", typeof(string));
            carteiras.Columns.Add("bd_pc", typeof(bool));
            carteiras.Columns.Add("BD_SIZE", typeof(decimal));
            carteiras.Columns.Add("servidor", typeof(string));
            carteiras.Columns.Add("bd", typeof(string));
            carteiras.Columns.Add("servidor_doc", typeof(string));
            carteiras.Columns.Add("bd_doc", typeof(string));
            carteiras.Columns.Add("SQL_VERSION_MAJOR", typeof(int));
            carteiras.Columns.Add("SQL_CURDB_COMPAT", typeof(int));
            carteiras.Columns.Add("SQL_MIN_COMPAT", typeof(int));
            carteiras.Columns.Add("provider", typeof(string));
            carteiras.Columns.Add("connExtraParams", typeof(string));

            DataTable lista;
            using (SqlDA dal = new SqlDA(new SqlConnInfo(this.Servidor, this.BDPrincipal, this.UtilizadorBD, this.PassUtilBD), "InstalacaoInfo"))
            {
                // The main database supplies only names and connection data; versions, sizes and
                // compatibility levels are read from each carteira's own database below.
                lista = dal.ExecuteDataTable(new SqlQueryInfo("SELECT nome, servidor, bd, servidor_doc, bd_doc, provider, connExtraParams FROM CARTEIRAS ORDER BY nome", "InstalacaoInfo.Carteiras"));
            }

            VersaoGIS versaoBD = null;
            foreach (DataRow r in lista.Rows)
            {
                string servidor = Convert.ToString(r["servidor"]);
                string bd = Convert.ToString(r["bd"]);
                DataRow carteira = carteiras.NewRow();
                // One connection per carteira, to that carteira's server and database but with the
                // same login as the main database.
                using (SqlDA dal = new SqlDA(new SqlConnInfo(servidor, bd, this.UtilizadorBD, this.PassUtilBD), "InstalacaoInfo.Carteira"))
                {
                    carteira["versao_bd"] = Convert.ToString(dal.ExecuteScalar(new SqlQueryInfo("SELECT versao FROM SYS_CFG", "InstalacaoInfo.Versao"), "0.0.0.0"));
                    // sys.database_files reports size in 8 KB pages, so multiplying by 8 * 1024
                    // gives bytes; the CAST to BIGINT keeps the sum in 64 bits.
                    long tamanho = Convert.ToInt64(dal.ExecuteScalar(new SqlQueryInfo("SELECT SUM(CAST(size AS BIGINT)) * 8 * 1024 FROM sys.database_files", "InstalacaoInfo.Tamanho"), 0L));
                    // Bytes to gigabytes with three decimals: 131072 pages give 1073741824 bytes,
                    // which becomes 1.000.
                    carteira["BD_SIZE"] = Math.Round((decimal)tamanho / 1024 / 1024 / 1024, 3);
                    // @@MICROSOFTVERSION holds the major version in its top byte, so dividing by
                    // 0x01000000 leaves just that number.
                    int versaoSQL = Convert.ToInt32(dal.ExecuteScalar(new SqlQueryInfo("SELECT @@MICROSOFTVERSION / 0x01000000", "InstalacaoInfo.VersaoSQL"), 0));
                    carteira["SQL_VERSION_MAJOR"] = versaoSQL;
                    // sys.databases lists every database on the server, so the @nome parameter
                    // picks out this carteira's row.
                    carteira["SQL_CURDB_COMPAT"] = Convert.ToInt32(dal.ExecuteScalar(new SqlQueryInfo("SELECT compatibility_level FROM sys.databases WHERE name = @nome", "InstalacaoInfo.Compatibilidade").AddParametro("@nome", bd), 0));
                    // O nível de compatibilidade próprio da versão do servidor, ex.: 150 no SQL Server 2019.
                    carteira["SQL_MIN_COMPAT"] = versaoSQL * 10;
                }
                // Every carteira starts marked to be updated.
                carteira["carteira_pode"] = true;
                carteira["nome"] = r["nome"];
                // The bd_pc flag comes from GISPCHelper, given the main connection string and this
                // carteira's server and database.
                carteira["bd_pc"] = GISPCHelper.CheckIfIsPC(HardCodedInfo.CS, servidor, bd, this.UtilizadorBD, this.PassUtilBD);
                carteira["servidor"] = servidor;
                carteira["bd"] = bd;
                carteira["servidor_doc"] = Convert.ToString(r["servidor_doc"]);
                carteira["bd_doc"] = Convert.ToString(r["bd_doc"]);
                carteira["provider"] = Convert.ToString(r["provider"]);
                carteira["connExtraParams"] = Convert.ToString(r["connExtraParams"]);
                carteiras.Rows.Add(carteira);

                VersaoGIS versao = new VersaoGIS((string)carteira["versao_bd"]);
                if (versaoBD == null || versao.CompareTo(versaoBD) < 0)
                {
                    versaoBD = versao;
                }
            }
            _carteiras = carteiras;
            _versaoBD = versaoBD ?? new VersaoGIS("0.0.0.0");

            // If CaminhoInstalGis is empty, Path.Combine returns just the file name, which is then
            // looked up relative to the current directory.
            string componente = Path.Combine(this.CaminhoInstalGIS, ComponenteVersaoAplicacao);
            string versaoFicheiro = File.Exists(componente) ? FileVersionInfo.GetVersionInfo(componente).FileVersion : null;
            // A missing file and a file with no FileVersion both give 0.0.0.0.
            _versaoGWApp = new VersaoGIS(string.IsNullOrEmpty(versaoFicheiro) ? "0.0.0.0" : versaoFicheiro);
        }

        /// <summary>
        /// Grava as definições (sem as passwords), as versões e as carteiras num ficheiro XML.
        /// Devolve "" se correu bem, senão a mensagem do erro.
        /// </summary>
        public string SaveToXML(string ficheiro)
        {
            try
            {
                DataSet ds = new DataSet("InstalacaoInfo");
                DataTable dados = ds.Tables.Add("Definicoes");
                dados.Columns.Add("nome", typeof(string));
                dados.Columns.Add("valor", typeof(string));
                foreach (KeyValuePair<ExecucaoInfoPropertyEnum, object> definicao in _definicoes)
                {
                    // Password ids are skipped, so the file holds every other setting as text,
                    // with booleans written as "True" or "False".
                    if (Array.IndexOf(passwords, definicao.Key) < 0)
                    {
                        dados.Rows.Add(definicao.Key.ToString(), Convert.ToString(definicao.Value));
                    }
                }
                // The two versions go in as extra rows: VersaoBD under its enum name and the
                // application version under the literal name VersaoGWApp.
                dados.Rows.Add(ExecucaoInfoPropertyEnum.VersaoBD.ToString(), _versaoBD.ToString());
                dados.Rows.Add("VersaoGWApp", _versaoGWApp.ToString());
                // A copy is added because a DataTable can belong to only one DataSet; adding
                // _carteiras itself would tie the live table to this one.
                ds.Tables.Add(_carteiras.Copy());
                // IgnoreSchema writes the rows without an XSD, so column types are not stored in
                // the file.
                ds.WriteXml(ficheiro, XmlWriteMode.IgnoreSchema);
                return "";
            }
            catch (Exception ex)
            {
                // Any failure, such as a path that cannot be written, comes back as the returned
                // message instead of being thrown.
                return ex.Message;
            }
        }
    }
}
