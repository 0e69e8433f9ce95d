/*
 * Builds and runs the upgrade steps for the GIS databases and front-end: copying front-end
 * binaries, checking SQL Express database sizes, taking backups, setting compatibility levels,
 * switching PC mode and running version scripts. Each list class clears itself in
 * DefinirParametrosAntesDeExecutar and fills itself with child tasks. It builds them from the
 * shared execution-info property bag, mostly one task per row of the Carteiras table, and the base
 * list then runs them. Per-row tasks keep their DataRow and only build their SQL text and
 * connection when their own DefinirParametrosAntesDeExecutar runs. Behaviour splits on
 * TasqueExecutionModeEnum: Testar validates without reading script files or scanning zips, while
 * Executar does the real work.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using ActualizadorGisInterop;
using System.IO;
using ActualizadorGis;
using System.Windows.Forms;
using GWCommonNET;
using System.Data.SqlClient;
using System.ServiceProcess;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace ActualizadorGis
{
    #region CopiarFEDllsGISTasqueList
    /// <summary>
    /// Copies the front-end binaries named in _copyFiles from the update BIN folder into the
    /// front-end install folder, one CopyFileTasque per file found.
    /// </summary>
    public class CopiarFEDllsGISTasqueList : TasqueListGenerica
    {
        private string _FEInstallPath = null;
        /// <summary>
        /// Used only as a set of file names: the values are all null and only the keys are read. It
        /// is static, so it is filled once per process and shared by every instance.
        /// </summary>
        private static readonly Dictionary<string, object> _copyFiles;

        static CopiarFEDllsGISTasqueList()
        {
            _copyFiles = new Dictionary<string, object>();
            _copyFiles.Add("GISFERes.dll", null);
            _copyFiles.Add("GISFEResImg.dll", null);
            _copyFiles.Add("GISFE.exe", null);
        }

        public CopiarFEDllsGISTasqueList()
            : base("Copiar os novos DLLs do FE.")
        { }

        private static Dictionary<string, object> CopyFiles
        {
            get { return _copyFiles; }
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            // Clearing first keeps a second preparation pass from queuing the same copies twice.
            this.Clear();
            this._FEInstallPath = (string)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.FEPath);
            string pasta = (string)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.CaminhoUpdateBIN);
            string fromPath;
            string toPath;
            foreach (KeyValuePair<string, object> pair in CopyFiles)
            {
                fromPath = Path.Combine(pasta, pair.Key);
                toPath = Path.Combine(this._FEInstallPath, pair.Key);
                // A file missing from the update folder is skipped without a message. If none are
                // found the list stays empty, and ExecutarTasque then reports success.
                if (File.Exists(fromPath))
                {
                    this.AddTasque(new CopyFileTasque(fromPath, toPath, true));
                }
            }
        }

        /// <summary>
        /// The checks run in a fixed order: an empty list succeeds first, then a missing install
        /// path and then a running front-end both stop with ConcluiuComErros. Only after all three
        /// does the base run the copy tasks. Because the empty-list check comes first, a missing
        /// install path is only reported when there is something to copy.
        /// </summary>
        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            if (this.Count == 0)
            {
                // componente may be null, in which case the message has no version text, for
                // example "Não precisa de ser executado nesta versão." instead of one ending in "
                // 12.1.0000.0000.".
                ComponentesZip componente = (ComponentesZip)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.VersaoAInstalar);
                log = string.Format("Não precisa de ser executado nesta versão{0}.", componente == null ? "" : string.Format(" {0}", componente.Versao.ToString()));
                return TasqueResultEnum.Sucesso;
            }

            if (string.IsNullOrEmpty(this._FEInstallPath))
            {
                log = "Não foi possivel encontrar a localização de instalação do Front-End.";
                return TasqueResultEnum.ConcluiuComErros;
            }

            try
            {
                // GetProcessesByName matches process names without the extension, so the extension
                // of FE_PROCESS is stripped before the lookup.
                Process[] processos = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(HardCodedInfo.FE_PROCESS));
                if (processos != null && processos.Length > 0)
                {
                    log = "Front-End foi encontrado em execução, não é possível copiar os novos DLLs.";
                    return TasqueResultEnum.ConcluiuComErros;
                }
            }
            catch (Exception)
            { }

            // Reached also when the process lookup threw, because the empty catch above lets the
            // copy go ahead rather than stop the step.
            return base.ExecutarTasque(executionInfo, executionMode, out log);
        }
    }
    #endregion

    #region ValidarDBSizesSQLExpressList
    /// <summary>
    /// Queues one size check per row of the Carteiras table, with no filter on carteira_pode or
    /// version. Every listed database is checked.
    /// </summary>
    public class ValidarDBSizesSQLExpressList : TasqueListGenerica
    {
        public ValidarDBSizesSQLExpressList()
            : base("Validar tamanhos da(s) base(s) de dados (SQL Express).")
        { }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();

            //Versões das bd(s)
            VersaoGIS versao = executionInfo.GetPropertyValue<VersaoGIS>((int)ExecucaoInfoPropertyEnum.VersaoAInstalarEmVersaoGIS);
            //Condição de selecção da bd
            List<ScriptBD> listaScripts = executionInfo.GetPropertyValue<List<ScriptBD>>((int)ExecucaoInfoPropertyEnum.ListaScriptsBD);

            DataTable table = (DataTable)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.Carteiras);
            foreach (DataRow r in table.Rows)
            {
                this.AddTasque(new ValidarDBSizeSQLExpressTask(r));
            }
        }
    }
    #endregion

    #region ValidarDBSizeSQLExpressTask
    /// <summary>
    /// Reports SQL Express databases whose data files come near the Express size limit. It returns
    /// ConcluiuComErros at two warning levels and Sucesso otherwise.
    /// </summary>
    public class ValidarDBSizeSQLExpressTask : ExecuteSQLQueryTasque
    {
        /// <summary>
        /// The code's own division by 1024^3 turns these into 8 GB (first warning), 9 GB (second
        /// warning) and 10 GB (the limit shown in messages). The limit itself is never compared
        /// against, only printed.
        /// </summary>
        protected static ulong SQLExpressMaxDBSizeWarning = 8589934592;
        protected static ulong SQLExpressMaxDBSizeWarning2 = 9663676416;
        protected static ulong SQLExpressMaxDBSize = 10737418240;

        private DataRow _carteira;

        public ValidarDBSizeSQLExpressTask(DataRow carteira)
        {
            this._carteira = carteira;

            // TimeSpan.FromMinutes(5).TotalSeconds is 300, so both queries may run for up to 300
            // seconds.
            this.SQLCommandTimeout = Convert.ToInt32(TimeSpan.FromMinutes(5).TotalSeconds);
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            // The server and database come from the row, while the user and password are the
            // shared database credentials from the execution info.
            this.ConnInfo = new SqlConnInfo(this._carteira["servidor"].ToString(),
                                            this._carteira["bd"].ToString(),
                                            executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(),
                                            executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PassUtilBD).ToString());
            this.ConnInfo.Pooling = false;
        }

        /// <summary>
        /// Runs two scalar queries on one connection, the edition check and the data-file size. It
        /// then picks a warning level only when the server is Express, and returns the collected
        /// messages as the log.
        /// </summary>
        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            TasqueResultEnum result = TasqueResultEnum.Sucesso;
            StringBuilder sqlMessages = new StringBuilder();
            using (SqlDA lDAL = new SqlDA(this.ConnInfo, "ValidarDBSizeSQLExpressTask-Executar"))
            {
                // Server info messages raised on this connection are appended to the same builder
                // as the warnings, so they end up in the returned log too.
                lDAL.Connection.InfoMessage += (object s, System.Data.SqlClient.SqlInfoMessageEventArgs e) => sqlMessages.AppendLine(e.Message);
                lDAL.CommandTimeout = this.SQLCommandTimeout;
                // Compares the edition accent- and case-insensitively under Latin1_General_CI_AI,
                // so any edition name containing "express" in any case yields 1.
                bool isSqlExpress = Convert.ToBoolean(lDAL.ExecuteScalar(new SqlQueryInfo("SELECT CAST(CASE WHEN CAST(SERVERPROPERTY('Edition') AS VARCHAR(MAX)) COLLATE Latin1_General_CI_AI LIKE '%EXPRESS%' COLLATE Latin1_General_CI_AI THEN 1 ELSE 0 END AS BIT)", "ValidarDBSizeSQLExpressTask.1"), true));
                // Sums page counts of the data files (type 0) in sys.database_files, which the
                // Express limit counts; log files are left out. A page is 8 KB, so 1,000 pages
                // give 1,000 * 8 * 1024 = 8,192,000 bytes. The cast to BIGINT before multiplying keeps large page counts
                // from overflowing INT.
                ulong currentDBSize = Convert.ToUInt64(lDAL.ExecuteScalar(new SqlQueryInfo("SELECT SUM(CAST(m.size AS BIGINT) * 8 * 1024) [size] FROM sys.database_files m WHERE m.type = 0", "ValidarDBSizeSQLExpressTask.1"), 0UL));

                // A non-Express server, or an Express database under 8 GB, leaves result at
                // Sucesso, and the log holds only the server messages.
                if (isSqlExpress)
                {
                    // Example: 9,000,000,000 bytes is at least 8,589,934,592 and below
                    // 9,663,676,416, so this branch fires and prints 9000000000 / 1073741824
                    // rounded to 3 places, "8.382 GB de 10 GB".
                    if (currentDBSize >= SQLExpressMaxDBSizeWarning && currentDBSize < SQLExpressMaxDBSizeWarning2)
                    {
                        result = TasqueResultEnum.ConcluiuComErros;
                        sqlMessages.AppendFormat("BD \"{0}\" com {1} GB de {2} GB maximo para um SQL Express!", this._carteira["bd"].ToString(), Math.Round((decimal)currentDBSize / 1024 / 1024 / 1024, 3), Math.Round((decimal)SQLExpressMaxDBSize / 1024 / 1024 / 1024, 3));
                    }
                    else if (currentDBSize >= SQLExpressMaxDBSizeWarning2)
                    {
                        // Any size from 9,663,676,416 bytes upward lands here, including sizes
                        // above the 10 GB limit.
                        result = TasqueResultEnum.ConcluiuComErros;
                        // The [ACTGISAVISO_INI]/[ACTGISAVISO_FIM] markers wrap the message so it
                        // can be told apart from the lower warning level. Both levels return
                        // ConcluiuComErros, so the markers are the only difference.
                        sqlMessages.AppendFormat("[ACTGISAVISO_INI]BD \"{0}\" com {1} GB de {2} GB maximo para um SQL Express![ACTGISAVISO_FIM]", this._carteira["bd"].ToString(), Math.Round((decimal)currentDBSize / 1024 / 1024 / 1024, 3), Math.Round((decimal)SQLExpressMaxDBSize / 1024 / 1024 / 1024, 3));
                    }
                }

                // log is set inside the using block so it holds everything the handler appended
                // before the connection is disposed.
                log = sqlMessages.ToString();
            }

            return result;
        }

        /// <summary>
        /// Uses the database name from the row, so the label is available before
        /// DefinirParametrosAntesDeExecutar has run.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Validar tamanho da base de dados (SQL Express): {0}.", this._carteira["bd"].ToString());
        }
    }
    #endregion

    #region BackupBasesDadosTasqueList
    /// <summary>
    /// Queues the backups that must precede the upgrade: at most one front-end database backup,
    /// then for each upgradable row a main backup and, when backups are requested, a GDOC backup.
    /// </summary>
    public class BackupBasesDadosTasqueList : TasqueListGenerica
    {
        public BackupBasesDadosTasqueList()
            : base("Backup da(s) base(s) de dados.")
        { }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();
            //Versões das bd(s)
            VersaoGIS versao = (VersaoGIS)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.VersaoAInstalarEmVersaoGIS);
            //Condição de selecção da bd
            List<ScriptBD> listaScripts = executionInfo.GetPropertyValue<List<ScriptBD>>((int)ExecucaoInfoPropertyEnum.ListaScriptsBD);

            bool fazBackupBD_GDOC = false;
            // In Testar mode the zip files are not scanned, so fazBackupBD_GDOC stays false
            // there.
            if (executionMode != TasqueExecutionModeEnum.Testar)//Em teste os zips ainda não foram descarregados!
            {
                // Stops at the first script whose zip holds a matching file, so one match is
                // enough to force the front-end backup.
                foreach (ScriptBD script in listaScripts)
                {
                    // Online scripts were downloaded into PastaDownload, while offline ones are
                    // read from the folder of their UrlFicheiro.
                    string pasta = script.OnLine ? HardCodedInfo.PastaDownload : Path.GetDirectoryName(script.UrlFicheiro);
                    string caminhoScript = Path.Combine(pasta, script.NomeDoFicheiro);
                    // The pattern needs at least one character before "_FE.sql", so an entry named
                    // exactly "_FE.sql" does not match.
                    if (Zip.ContainsFilename(caminhoScript, @".+_FE\.sql"))
                    {
                        fazBackupBD_GDOC = true;
                        break;
                    }
                }
            }

            bool fazBackupBD = (bool)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.FazBackup);
            // The front-end backup is added when backups are requested and the front-end database
            // may run tasks, or when any script zip contains a front-end SQL file. The second case
            // ignores the FazBackup flag.
            if ((fazBackupBD && (bool)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.FEBDPodeCorrerTask)) || fazBackupBD_GDOC)
            {
                this.AddTasque(new BackupBDFETasque());
            }

            DataTable table = (DataTable)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.Carteiras);
            foreach (DataRow r in table.Rows)
            {
                // Only rows allowed to upgrade and whose database version is below the target are
                // backed up. Example: with a target of 12.1, a row at 12.0 compares greater than 0
                // and is backed up, while a row already at 12.1 compares 0 and is skipped.
                if (Convert.ToBoolean(r["carteira_pode"]) && versao.CompareTo(new VersaoGIS(Convert.ToString(r["versao_bd"]))) > 0)
                {
                    // The main database backup does not depend on FazBackup, so an upgradable row
                    // is always backed up.
                    this.AddTasque(new BackupBDTasque(r));
                    // The GDOC backup follows its main backup immediately, so for each row the two
                    // run back to back.
                    if (fazBackupBD)
                    {
                        this.AddTasque(new BackupBDGDOCTasque(r));
                    }
                }
            }
        }
    }
    #endregion

    #region BackupBDTasque
    /// <summary>
    /// Backs up one row's main database to a timestamped .BAK file with a BACKUP DATABASE statement
    /// run through the base SQL task.
    /// </summary>
    public class BackupBDTasque : ExecuteSQLQueryTasque
    {
        private DataRow _carteira;
        private string ficheiro;

        public BackupBDTasque(DataRow carteira)
        {
            this.ficheiro = "";
            this._carteira = carteira;

            // TimeSpan.FromMinutes(30).TotalSeconds is 1800 seconds per backup statement.
            this.SQLCommandTimeout = Convert.ToInt32(TimeSpan.FromMinutes(30).TotalSeconds);
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            // The name is built at preparation time, for example
            // "UPG_<bd>_<yyyyMMdd><HHmmss>.BAK". It has no folder, so SQL Server writes it to its
            // default backup directory on the database server.
            this.ficheiro = string.Format("UPG_{0}_{1}{2}.BAK", this._carteira["bd"], DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HHmmss"));
            // Doubling "]" keeps the database name inside the bracketed identifier, and doubling
            // "'" keeps the file name inside the string literal. For example, a name a]b becomes
            // [a]]b].
            this.Texto = string.Format("BACKUP DATABASE [{0}] TO DISK = '{1}'", this._carteira["bd"].ToString().Replace("]", "]]"), this.ficheiro.Replace("'", "''"));
            this.ConnInfo = new SqlConnInfo(this._carteira["servidor"].ToString(),
                                            this._carteira["bd"].ToString(),
                                            executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(),
                                            executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PassUtilBD).ToString());
            this.ConnInfo.Pooling = false;
        }

        /// <summary>
        /// ficheiro is empty until DefinirParametrosAntesDeExecutar has run, so before preparation
        /// this label ends in an empty name.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Backup da base de dados: {0}.", this.ficheiro);
        }
    }
    #endregion

    #region BackupBDFETasque
    /// <summary>
    /// Backs up the front-end database, whose server, name and credentials come from the FE*
    /// execution-info properties rather than from a Carteiras row.
    /// </summary>
    public class BackupBDFETasque : ExecuteSQLQueryTasque
    {
        private string ficheiro;

        public BackupBDFETasque()
        {
            this.ficheiro = "";

            this.SQLCommandTimeout = Convert.ToInt32(TimeSpan.FromMinutes(30).TotalSeconds);
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            string databasename = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.FEBDName).ToString();
            // The file name is "UPG_<name>_<yyyyMMddHHmmss>.BAK", taken from a single DateTime.Now
            // call.
            this.ficheiro = string.Format("UPG_{0}_{1}.BAK", databasename, DateTime.Now.ToString("yyyyMMddHHmmss"));
            this.Texto = string.Format("BACKUP DATABASE [{0}] TO DISK = '{1}'", databasename.Replace("]", "]]"), this.ficheiro.Replace("'", "''"));

            string username = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.FEBDUser).ToString();
            string password = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.FEBDUserPW).ToString();

            // If either front-end credential is empty, both are replaced by the general database
            // user and password. A user is never paired with the other source's password.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                username = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorBD).ToString();
                password = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PassUtilBD).ToString();
            }
            this.ConnInfo = new SqlConnInfo(executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.FEBDServer).ToString(),
                                            databasename,
                                            username,
                                            password);
            this.ConnInfo.Pooling = false;
        }

        public override string ToString()
        {
            return string.Format("Backup da base de dados FE: {0}.", this.ficheiro);
        }
    }
    #endregion

    #region BackupBDGDOCTasque
    /// <summary>
    /// Backs up a row's GDOC database, using the servidor_doc and bd_doc columns instead of
    /// servidor and bd.
    /// </summary>
    public class BackupBDGDOCTasque : ExecuteSQLQueryTasque
    {
        private DataRow _carteira;
        private string ficheiro;

        public BackupBDGDOCTasque(DataRow carteira)
        {
            this.ficheiro = "";
            this._carteira = carteira;

            this.SQLCommandTimeout = Convert.ToInt32(TimeSpan.FromMinutes(30).TotalSeconds);
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            // With an empty bd_doc the name becomes "UPG__<timestamp>.BAK". ExecutarTasque then
            // skips that row before the statement is run.
            this.ficheiro = string.Format("UPG_{0}_{1}.BAK", this._carteira["bd_doc"], DateTime.Now.ToString("yyyyMMddHHmmss"));
            this.Texto = string.Format("BACKUP DATABASE [{0}] TO DISK = '{1}'", this._carteira["bd_doc"].ToString().Replace("]", "]]"), this.ficheiro.Replace("'", "''"));
            this.ConnInfo = new SqlConnInfo(this._carteira["servidor_doc"].ToString(),
                                            this._carteira["bd_doc"].ToString(),
                                            executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(),
                                            executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PassUtilBD).ToString());
            this.ConnInfo.Pooling = false;
        }

        /// <summary>
        /// Checks the row rather than the prepared text, so a missing GDOC database yields
        /// NaoExecutado whatever was built in preparation.
        /// </summary>
        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            // A row with no GDOC server or database is skipped with NaoExecutado rather than an error,
            // before any connection is tried.
            if (string.IsNullOrEmpty(Convert.ToString(this._carteira["servidor_doc"])) ||
                string.IsNullOrEmpty(Convert.ToString(this._carteira["bd_doc"])))
            {
                log = "Nada a executar GDOC não encontrada/descontinuada.";
                return TasqueResultEnum.NaoExecutado;
            }
            return base.ExecutarTasque(executionInfo, executionMode, out log);
        }

        public override string ToString()
        {
            return string.Format("Backup da base de dados GDOC: {0}.", this.ficheiro);
        }
    }
    #endregion

    #region ExecutaScriptsCarteiraPCSwitcherTasque
    /// <summary>
    /// Switches one row's database out of PC mode (turnOff true, labelled "DPC") or back into it
    /// (labelled "PC") through GISPCHelper.
    /// </summary>
    public class ExecutaScriptsCarteiraPCSwitcherTasque : TasqueBase
    {
        private readonly DataRow _carteira;
        private readonly bool _turnOff;

        public ExecutaScriptsCarteiraPCSwitcherTasque(DataRow carteira, bool turnOff)
            : base(string.Format("A {0} base de dados {1}.", turnOff ? "DPC" : "PC", carteira["bd"]))
        {
            this._carteira = carteira;
            this._turnOff = turnOff;
        }
        
        /// <summary>
        /// Left empty because ExecutarTasque reads every value it needs from the row and the
        /// execution info at run time.
        /// </summary>
        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {

        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            TasqueResultEnum result = TasqueResultEnum.Sucesso;
            // Only Executar calls the helper. Every other mode returns Sucesso with an empty log
            // and touches nothing.
            if (executionMode == TasqueExecutionModeEnum.Executar)
            {
                try
                {
                    string connNSP = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.ConnectionNSP).ToString();
                    string provider = this._carteira["provider"].ToString();
                    string servidor = this._carteira["servidor"].ToString();
                    string bd = this._carteira["bd"].ToString();
                    string username = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorBD).ToString();
                    string password = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PassUtilBD).ToString();
                    // The row's extra connection parameters are passed to the helper along with
                    // the server, database and shared credentials.
                    string connExtraParams= this._carteira["connExtraParams"].ToString();

                    if (this._turnOff)
                    {
                        GISPCHelper.DPC(HardCodedInfo.CS, connNSP, provider, servidor, bd, username, password, connExtraParams);
                    }
                    else
                    {
                        GISPCHelper.PC(HardCodedInfo.CS, connNSP, provider, servidor, bd, username, password, connExtraParams);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from reading properties or from the helper becomes Falhou,
                    // with the exception message as the log.
                    log = ex.Message;
                    result = TasqueResultEnum.Falhou;
                }
            }

            return result;
        }
    }
    #endregion

    #region SendBackupCarteiraEntradaPC
    /// <summary>
    /// Sends the local DAT file of the main database to the MIROVAN web service, using the
    /// execution's code and password.
    /// </summary>
    public class SendBackupCarteiraEntradaPC : TasqueBase
    {
        public SendBackupCarteiraEntradaPC()
            : base("PC - Enviar DAT da BD principal.")
        { }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            TasqueResultEnum result = TasqueResultEnum.Falhou;
            // Testar mode returns NaoExecutado without sending. The result starts as Falhou, so every
            // other path must set it explicitly.
            if (executionMode == TasqueExecutionModeEnum.Testar)
            {
                result = TasqueResultEnum.NaoExecutado;
            }
            else
            {
                try
                {
                    string connNSP = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.ConnectionNSP).ToString();
                    string carteiraCode = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.Codigo).ToString();
                    string carteiraPass = executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.Password).ToString();

                    // The DAT path is resolved from the CS constant and the NSP connection string,
                    // and it must exist on disk before the upload is tried.
                    string filepath = GISPCHelper.GetDBLitePath(HardCodedInfo.CS, connNSP);
                    if (!File.Exists(filepath))
                    {
                        // A missing file is a hard failure. A refused upload below is only
                        // ConcluiuComErros.
                        result = TasqueResultEnum.Falhou;
                        log = "Ficheiro DAT em falta!!";
                    }
                    else
                    {
                        // SavePCFile returning false means the service did not take the file. An
                        // exception thrown by it is caught below and turned into Falhou.
                        if (!MIROVANWebService.SavePCFile(filepath, carteiraCode, carteiraPass))
                        {
                            result = TasqueResultEnum.ConcluiuComErros;
                            log = "Não foi possivel enviar o ficheiro DAT";
                        }
                        else
                        {
                            result = TasqueResultEnum.Sucesso;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log = ex.Message;
                    result = TasqueResultEnum.Falhou;
                }
            }

            return result;
        }
    }
    #endregion

    #region ChangeDBCompatibilityLevelTasqueList
    /// <summary>
    /// Queues, for each Carteiras row, a SQL task that either sets the database compatibility level
    /// or only runs a read-only SELECT. The SELECT carries a message, so every row shows up in the
    /// list.
    /// </summary>
    public class ChangeDBCompatibilityLevelTasqueList : TasqueListGenerica
    {
        public ChangeDBCompatibilityLevelTasqueList()
            : base("Actualizar o modo de compatibilidade da(s) base(s) de dados.")
        { }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();

            //Versões das bd(s)
            VersaoGIS versao = (VersaoGIS)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.VersaoAInstalarEmVersaoGIS);

            //WARNING: Deprecated Feature: sp_dbcmptlevel for the compatibility level of SQL Server 2012 (11.x) -> ALTER DATABASE [database_name] SET COMPATIBILITY_LEVEL= 110
            string querySpDbCmptLevel = "EXEC dbo.sp_dbcmptlevel @dbname=N'{0}', @new_cmptlevel={1} ";
            // Identifiers in ALTER DATABASE are bracketed, so only "]" needs doubling here. The
            // sp_dbcmptlevel form instead takes the name as a Unicode string literal.
            string queryAlterDatabase = "ALTER DATABASE [{0}] SET COMPATIBILITY_LEVEL = {1}";

            // Each row is expected to carry SQL_VERSION_MAJOR, SQL_CURDB_COMPAT and
            // SQL_MIN_COMPAT, and Convert.ToInt32 throws if any of them is not numeric.
            DataTable table = (DataTable)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.Carteiras);
            foreach (DataRow r in table.Rows)
            {
                string servidor = r["servidor"].ToString();
                string bd = r["bd"].ToString();
                int sqlVersionMajor = Convert.ToInt32(r["SQL_VERSION_MAJOR"]);
                int currentCompatLevel = Convert.ToInt32(r["SQL_CURDB_COMPAT"]);
                int minCompatLevel = Convert.ToInt32(r["SQL_MIN_COMPAT"]);

                //Se for 2005, 2008 ou 2008R2 apenas pode ser 90 (SQL Server 2005) ou seja sqlVersionMajor = 9        
                if ((versao.CompareTo(new VersaoGIS("12.0.0000.0000")) < 0) &&
                    minCompatLevel == 90 &&
                    ((sqlVersionMajor - 2) * 10) < 90)
                {
                    //Aplicar o abaixamento da compatibilidade!
                    minCompatLevel -= 10;
                    // The lowering only happens below target 12.0.0000.0000, with a minimum of 90
                    // and a major version under 11. Example: major 10 gives (10 - 2) * 10 = 80 <
                    // 90, so 90 becomes 80, and Math.Max keeps it at 80. Major 11 gives 90, which
                    // is not below 90, so 90 stays.
                    minCompatLevel = Math.Max(minCompatLevel, 80);
                }

                // Rows not allowed to upgrade still get a task that only prints "ignorada". No
                // change is made to them.
                if (Convert.ToBoolean(r["carteira_pode"]))
                {
                    if (currentCompatLevel != minCompatLevel)
                    {
                        string query = "";
                        // Major version 10 and above use ALTER DATABASE, while 9 and below use
                        // sp_dbcmptlevel. Example: major 9 with a target level of 90 builds "EXEC
                        // dbo.sp_dbcmptlevel @dbname=N'<bd>', @new_cmptlevel=90".
                        if (sqlVersionMajor >= 10)
                        {
                            //WARNING: Deprecated Feature: sp_dbcmptlevel for the compatibility level of SQL Server 2012 (11.x) -> use ALTER DATABASE
                            query = string.Format(queryAlterDatabase, Convert.ToString(r["bd"]).Replace("]", "]]"), minCompatLevel);
                        }
                        else
                        {
                            query = string.Format(querySpDbCmptLevel, Convert.ToString(r["bd"]).Replace("'", "''"), minCompatLevel);
                        }

                        // Both branches above always produce a non-empty query, so this test does
                        // not skip any row.
                        if (!string.IsNullOrEmpty(query))
                        {
                            SqlConnInfo connInfo = new SqlConnInfo(servidor, bd, executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(), executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PassUtilBD).ToString());
                            connInfo.Pooling = false;
                            this.AddTasque(new ExecuteSQLQueryTasque(query, connInfo, string.Format("A alterar o modo de compatibilidade da bd {0} para {1}", bd, minCompatLevel)));
                        }
                    }
                    else
                    {
                        SqlConnInfo connInfo = new SqlConnInfo(servidor, bd, executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(), executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PassUtilBD).ToString());
                        connInfo.Pooling = false;
                        // When the level already matches, a read-only SELECT runs instead, so the
                        // list still shows a line stating the current level.
                        this.AddTasque(new ExecuteSQLQueryTasque("SELECT (@@MICROSOFTVERSION / 0x01000000)", connInfo, string.Format("Não é preciso alterar o modo de compatibilidade da bd {0}, já se encontra com o nível {1}", bd, currentCompatLevel)));
                    }
                }
                else
                {
                    SqlConnInfo connInfo = new SqlConnInfo(servidor, bd, executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(), executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PassUtilBD).ToString());
                    connInfo.Pooling = false;
                    this.AddTasque(new ExecuteSQLQueryTasque("SELECT (@@MICROSOFTVERSION / 0x01000000)", connInfo, string.Format("Bd {0} ignorada.", bd)));
                }
            }
        }
    }
    #endregion

    #region ActualizaBasesDadosTasqueList
    /// <summary>
    /// Upgrades each row that may upgrade and whose database version is below the target. A row
    /// with BD_PC set is wrapped between a switch out of PC mode (DPC) and a switch back into it
    /// (PC) around its scripts.
    /// </summary>
    public class ActualizaBasesDadosTasqueList : TasqueListGenerica
    {
        public ActualizaBasesDadosTasqueList()
            : base("Actualizar a(s) base(s) de dados.")
        { }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();
            // Called on the class itself before any RunScriptBDZipTasqueLista for this run is
            // created, so state kept by that class from an earlier build does not carry over.
            RunScriptBDZipTasqueLista.ResetBDFETratada();

            //Versões das bd(s)
            VersaoGIS versao = (VersaoGIS)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.VersaoAInstalarEmVersaoGIS);
            
            DataTable table = (DataTable)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.Carteiras);
            foreach (DataRow r in table.Rows)
            {
                if (Convert.ToBoolean(r["carteira_pode"]) && versao.CompareTo(new VersaoGIS(Convert.ToString(r["versao_bd"]))) > 0)
                {
                    // For a PC database the DPC step is queued first, then the scripts, then PC
                    // again. This order makes the scripts run while the database is out of PC
                    // mode.
                    if (Convert.ToBoolean(r["BD_PC"]))
                    {
                        this.AddTasque(new ExecutaScriptsCarteiraPCSwitcherTasque(r, true));
                    }

                    this.AddTasque(new ExecutaScriptsCarteiraTasque(r));

                    if (Convert.ToBoolean(r["BD_PC"]))
                    {
                        this.AddTasque(new ExecutaScriptsCarteiraPCSwitcherTasque(r, false));
                    }
                }
            }
        }
    }
    #endregion

    #region ExecutaScriptsCarteiraTasque
    /// <summary>
    /// Queues, for one row, the script zips whose destination version is above that row's current
    /// versao_bd, ordered from the lowest destination version up.
    /// </summary>
    public class ExecutaScriptsCarteiraTasque : TasqueListGenerica
    {
        private DataRow _carteira;

        public ExecutaScriptsCarteiraTasque(DataRow carteira)
            : base(string.Format("Actualizar a base de dados {0}.", carteira["bd"]))
        {
            this._carteira = carteira;
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();

            //Info da ligação
            SqlConnInfo connInfo = new SqlConnInfo(this._carteira["servidor"].ToString(),
                                                   this._carteira["bd"].ToString(),
                                                   executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(),
                                                   executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PassUtilBD).ToString());
            connInfo.Pooling = false;
            //Versões das bd(s)
            VersaoGIS versao = new VersaoGIS(Convert.ToString(this._carteira["versao_bd"]));
            //Condição de selecção da bd
            List<ScriptBD> listaScripts = executionInfo.GetPropertyValue<List<ScriptBD>>((int)ExecucaoInfoPropertyEnum.ListaScriptsBD);

            // SortedList orders the scripts by VersaoDestino. Add throws ArgumentException on a
            // duplicate key, so two scripts with the same destination version stop the list from
            // being built.
            SortedList<VersaoGIS, ScriptBD> listaOrdenadaScripts = new SortedList<VersaoGIS, ScriptBD>();
            foreach (ScriptBD script in listaScripts)
            {
                listaOrdenadaScripts.Add(script.VersaoDestino, script);
            }
            foreach (ScriptBD script in listaOrdenadaScripts.Values)
            {
                // Example: with the database at 11.0 and scripts targeting 10.9, 11.2 and 11.1,
                // only 11.1 and then 11.2 are queued, in that order. 10.9 is not greater than 11.0
                // and is left out.
                if (script.VersaoDestino.CompareTo(versao) > 0)
                {
                    //Corre scripts ordenados por versão e ficheiro.
                    this.AddTasque(new RunScriptBDZipTasqueLista(script, this._carteira));
                }
            }
        }
    }
    #endregion

    #region RunScriptBDTasque
    /// <summary>
    /// Runs one SQL script file against a database. With _testaVersaoFim set it also checks the
    /// SYS_CFG version: in Testar that the script fits the current version, and in Executar that
    /// the script moved the database to its destination version.
    /// </summary>
    public class RunScriptBDTasque : ExecuteSQLQueryTasque
    {
        private ScriptBD _script;
        private bool _testaVersaoFim;

        /// <summary>
        /// Chains to the three-argument constructor with version checking on, which already sets
        /// the same 3600-second timeout.
        /// </summary>
        public RunScriptBDTasque(ScriptBD script, SqlConnInfo connInfo)
            : this(script, connInfo, true)
        {
            this.SQLCommandTimeout = Convert.ToInt32(TimeSpan.FromMinutes(60).TotalSeconds);
        }

        public RunScriptBDTasque(ScriptBD script, SqlConnInfo connInfo, bool testaVersaoFim)
            : base("", connInfo, script.NomeDoFicheiro)
        {
            // TimeSpan.FromMinutes(60).TotalSeconds is 3600 seconds for a single script.
            this.SQLCommandTimeout = Convert.ToInt32(TimeSpan.FromMinutes(60).TotalSeconds);

            this._script = script;
            this._testaVersaoFim = testaVersaoFim;
        }

        /// <summary>
        /// The script file is only read in Executar. In other modes Texto keeps the empty string
        /// given to the base constructor.
        /// </summary>
        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            if (executionMode == TasqueExecutionModeEnum.Executar)
            {
                string caminhoScript;

                if (this._script.OnLine)
                {
                    caminhoScript = Path.Combine(HardCodedInfo.PastaDownload, this._script.NomeDoFicheiro);
                }
                else
                {
                    caminhoScript = this._script.UrlFicheiro;
                }

                // Encoding.Default is the system's ANSI code page in .NET Framework, so the file
                // is read with that code page rather than as UTF-8.
                this.Texto = File.ReadAllText(caminhoScript, Encoding.Default);
            }
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";

            // A Falhou from the base run stops here. Any other base result continues to the
            // version check, and its log is kept and extended.
            if (executionMode == TasqueExecutionModeEnum.Testar)
            {
                //Testar se script válido para esta execução!
                if (base.ExecutarTasque(executionInfo, executionMode, out log) == TasqueResultEnum.Falhou)
                {
                    return TasqueResultEnum.Falhou;
                }

                if (this._testaVersaoFim)
                {
                    using (SqlDA dal = new SqlDA(this.ConnInfo, "RunScriptBDTasque-Preparar"))
                    {
                        // If the SYS_CFG query returns nothing, the value "1" is passed along as
                        // the fallback, and the version comparison below works on it.
                        string lVersaoAtual = (string)dal.ExecuteScalar(new SqlQueryInfo("SELECT versao FROM SYS_CFG", "RunScriptBDTasque.P"), "1");
                        // Testar rejects the script when its origin version is lower than the
                        // database's current version.
                        if (this._script.VersaoOrigem.CompareTo(lVersaoAtual) < 0)
                        {
                            log += "Script inválido para esta BD.";
                            return TasqueResultEnum.Falhou;
                        }
                    }
                }
            }
            else
            {
                if (base.ExecutarTasque(executionInfo, executionMode, out log) == TasqueResultEnum.Falhou)
                {
                    return TasqueResultEnum.Falhou;
                }

                if (this._testaVersaoFim)
                {
                    using (SqlDA dal = new SqlDA(this.ConnInfo, "RunScriptBDTasque-Executar"))
                    {
                        string lVersaoAtualBD = (string)dal.ExecuteScalar(new SqlQueryInfo("SELECT versao FROM SYS_CFG", "RunScriptBDTasque.2"), "1");
                        // Example: a script with destination 12.1 passes only if SYS_CFG.versao
                        // reads exactly 12.1 afterwards. The script itself must therefore update
                        // SYS_CFG, or the run is reported as failed even when every statement
                        // succeeded.
                        if (this._script.VersaoDestino.CompareTo(lVersaoAtualBD) != 0)
                        {
                            log += "O script não foi executado com sucesso.";
                            return TasqueResultEnum.Falhou;
                        }
                    }
                }
            }

            // Reached when the base run did not fail and any version check passed. A base result
            // of ConcluiuComErros is also turned into Sucesso here.
            return TasqueResultEnum.Sucesso;
        }
    }
    #endregion
}
