/*
 * Builds and runs installer steps as tasks: extra SQL scripts for each database portfolio, Windows
 * service and setup runs, DLL and assembly registration, and COM+ application changes. The
 * extra-script flow nests task lists: downloading the list of script files unless the install is
 * offline, unzipping the archives into a temp folder, then one child list per enabled portfolio
 * that runs every .sql file found there. Each task resolves its paths and arguments from the
 * shared execution info in DefinirParametrosAntesDeExecutar before ExecutarTasque runs. Most tasks
 * change the system only in Executar mode; in Testar mode they check or report instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Management;
using Microsoft.Win32;
using System.Data;
using System.Data.OleDb;
using System.Text;
using GWCommonNET;
using COMAdmin;
using ICSharpCode.SharpZipLib.Zip;
using System.ServiceProcess;


namespace ActualizadorGis
{
    /// <summary>
    /// Parent list for the extra-script flow; its children run in the order they are added, so
    /// download comes before unzip and unzip comes before any portfolio tries to read .sql files.
    /// </summary>
    public class ScriptsExtraBasesDadosTasqueList : TasqueListGenerica
    {
        public ScriptsExtraBasesDadosTasqueList()
            :base("Scripts Extra a executar na(s) base(s) de dados.")
        {
        }
        /// <summary>
        /// Rebuilds the child list from the current execution info each time it is called; Clear
        /// runs first so that calling it again does not leave duplicate children.
        /// </summary>
        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
            Clear();

            bool installOffline = executionInfo.GetPropertyValue<ExecucaoInfoPropertyEnum, bool>(ExecucaoInfoPropertyEnum.InstalacaoOffline);
            if (!installOffline)
            {
                AddTasque(new DownloadScriptsExtraTasqueList());
            }
            AddTasque(new UnzipScriptsExtraTasqueList());

            // The Carteiras property is cast straight to DataTable, so any other type there throws
            // before any portfolio task is added.
            DataTable carteiras = (DataTable)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.Carteiras);

            // Only rows with carteira_pode true get a script task; a DBNull in that column makes
            // Convert.ToBoolean throw rather than skip the row.
            foreach (DataRow carteira in carteiras.Rows)
            {
                if (Convert.ToBoolean(carteira["carteira_pode"]))
                {
                    AddTasque(new ScriptsExtraBDTasque(carteira));
                }
            }
        }
        /// <summary>
        /// Runs the children through the base list first, then cleans the working folders in
        /// Executar mode only, and returns the children's result unchanged.
        /// </summary>
        protected override ActualizadorGis.TasqueResultEnum ExecutarTasque(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode, out string log)
        {
            TasqueResultEnum retVal = base.ExecutarTasque(executionInfo, executionMode, out log);

            if (executionMode == TasqueExecutionModeEnum.Executar)
            {
                // Cleanup errors are swallowed so that a locked or missing folder cannot turn a
                // successful script run into a failure; any leftovers stay on disk.
                try
                {
                    bool installOffline = executionInfo.GetPropertyValue<ExecucaoInfoPropertyEnum, bool>(ExecucaoInfoPropertyEnum.InstalacaoOffline);
                    // In offline mode the scripts came from the offline base path, not the
                    // download folder, so only the temp unzip folder is emptied.
                    if (!installOffline)
                        ClearFolder(HardCodedInfo.PastaDownloadScriptsExtra, "*");
                    ClearFolder(HardCodedInfo.PastaTempScriptsExtra, "*");
                }
                catch (Exception)
                { }
            }

            return retVal;
        }

        /// <summary>
        /// Deletes every file matching pattern in the whole tree, then each top-level subfolder
        /// matching pattern, recursively. With "*" this empties folderPath but keeps folderPath
        /// itself. A missing folder makes Directory.GetFiles throw.
        /// </summary>
        internal static void ClearFolder(string folderPath, string pattern)
        {
            foreach (string file in Directory.GetFiles(folderPath, pattern, SearchOption.AllDirectories))
            {
                File.Delete(file);
            }
            foreach (string dir in Directory.GetDirectories(folderPath, pattern, SearchOption.TopDirectoryOnly))
            {
                Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>
    /// Fetches a remote list of script file names and adds one download task for each name that
    /// resolves inside the download folder.
    /// </summary>
    public class DownloadScriptsExtraTasqueList : TasqueListGenerica
    {
        public DownloadScriptsExtraTasqueList()
            :base("Descarregar scripts extra.")
        {
        }
        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
            Clear();

            // The old contents of the download folder are cleared only in Executar mode; in Testar
            // mode the folder is left untouched, but the remote list is still fetched below to
            // build the child tasks.
            if (executionMode == TasqueExecutionModeEnum.Executar)
            {
                foreach (string file in Directory.GetFiles(HardCodedInfo.PastaDownloadScriptsExtra, "*.*", SearchOption.AllDirectories))
                {
                    File.Delete(file);
                }
                foreach (string dir in Directory.GetDirectories(HardCodedInfo.PastaDownloadScriptsExtra, "*", SearchOption.TopDirectoryOnly))
                {
                    Directory.Delete(dir, true);
                }
            }

            // The downloaded text is split on both CR and LN, so each line of the list is treated
            // as one relative file name.
            string[] scriptsExtra = WebHelper.DownloadDataAsStringArray(HardCodedInfo.UrlListaDeScriptsExtra
                , new string[] { "\r", "\n" });
            string localFilePath;
            foreach (string scriptExtra in scriptsExtra)
            {
                // Path.Combine returns scriptExtra unchanged when it is rooted, so an absolute
                // name ends up outside the folder and is dropped by the check below.
                localFilePath = Path.Combine(HardCodedInfo.PastaDownloadScriptsExtra, scriptExtra);
                // Names that resolve outside the download folder are skipped without logging. For
                // example, with folder C:\Dl, "a\b.zip" becomes C:\Dl\a\b.zip and is kept, while
                // "..\x.zip" becomes C:\x.zip and is skipped.
                if (!CaminhoDentroDaPasta(HardCodedInfo.PastaDownloadScriptsExtra, localFilePath))
                {
                    continue;
                }
                AddTasque(new DownloadFileTasque(HardCodedInfo.UrlScriptsExtra(scriptExtra), localFilePath));
            }
        }

        /// <summary>
        /// Normalizes both paths with GetFullPath and checks, ignoring case, whether caminho starts
        /// with pasta plus exactly one trailing separator. The appended separator stops a sibling
        /// such as C:\DlOther\f from matching C:\Dl. An empty or null pasta falls back to the
        /// current directory.
        /// </summary>
        private static bool CaminhoDentroDaPasta(string pasta, string caminho)
        {
            string pastaCompleta = Path.GetFullPath(string.IsNullOrEmpty(pasta) ? "." : pasta)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string caminhoCompleto = Path.GetFullPath(caminho);
            return caminhoCompleto.StartsWith(pastaCompleta, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Unzips every .zip found directly in the scripts source folder into the shared temp folder
    /// that the per-portfolio tasks read from.
    /// </summary>
    public class UnzipScriptsExtraTasqueList : TasqueListGenerica
    {
        public UnzipScriptsExtraTasqueList()
            :base("Descomprimir ficheiros com scripts extra.")
        {
        }
        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
            Clear();

            bool installOffline = executionInfo.GetPropertyValue<ExecucaoInfoPropertyEnum, bool>(ExecucaoInfoPropertyEnum.InstalacaoOffline);
            string offlineBasePath = executionInfo.GetPropertyValue<ExecucaoInfoPropertyEnum, string>(ExecucaoInfoPropertyEnum.InstalacaoOfflineBasePath);

            // When the install is offline, the archives are read from the scripts subfolder of the
            // offline base path; otherwise they are read from the download folder filled by the
            // previous list.
            string localScriptsExtraFolder = installOffline ? Path.Combine(offlineBasePath, HardCodedInfo.NomePastaScriptsExtra) : HardCodedInfo.PastaDownloadScriptsExtra;

            // The folder is listed when this list is set up, so only archives already present at
            // that moment get an unzip task; subfolders are not searched.
            foreach (string zipScriptsExtra in Directory.GetFiles(localScriptsExtraFolder, "*.zip", SearchOption.TopDirectoryOnly))
            {
                AddTasque(new UnzipFileSemPrepararTasque(zipScriptsExtra, HardCodedInfo.PastaTempScriptsExtra));
            }
        }
    }

    /// <summary>
    /// Groups one script task per .sql file for a single portfolio row; the row is shared by
    /// reference with every child task.
    /// </summary>
    public class ScriptsExtraBDTasque : TasqueListGenerica
    {
        private readonly DataRow _carteira;
        /// <summary>
        /// The label shows the bd value in brackets and adds the PC marker only when bd is present
        /// and BD_PC is true. For example, bd "X1" with BD_PC true gives "Executar scripts extra na
        /// carteira (X1) »»[PC]««.". When bd is DBNull, BD_PC is never read because of the
        /// short-circuit.
        /// </summary>
        public ScriptsExtraBDTasque(DataRow carteira)
            :base(string.Format("Executar scripts extra na carteira ({0}){1}."
                , Convert.IsDBNull(carteira["bd"]) ? string.Empty : Convert.ToString(carteira["bd"])
                , Convert.IsDBNull(carteira["bd"]) || !Convert.ToBoolean(carteira["BD_PC"])
                    ? String.Empty 
                    : " »»[PC]««" ))
        {
            _carteira = carteira;
        }
        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
            Clear();

            // Reads the temp folder when this list is set up, so it sees the .sql files unzipped
            // by then; only top-level files are used, and their order is the order returned by
            // Directory.GetFiles.
            string[] ficheiros = Directory.GetFiles(HardCodedInfo.PastaTempScriptsExtra, "*.sql", SearchOption.TopDirectoryOnly);
            foreach (string ficheiro in ficheiros)
            {
                AddTasque(new ScriptExtraBDTasque(_carteira, ficheiro));
            }
        }
    }
    /// <summary>
    /// Runs one extra SQL script against one portfolio database through the base SQL task, using
    /// the shared database user and password.
    /// </summary>
    public class ScriptExtraBDTasque : ExecuteSQLQueryTasque
    {
        private readonly DataRow _carteira;
        private readonly string _scriptPath;
        public ScriptExtraBDTasque(DataRow carteira, string scriptPath)
        {
            _carteira = carteira;
            _scriptPath = scriptPath;
            //nota: é para ignorar o parametro da interface grafica.
            SQLCommandTimeout = Convert.ToInt32(TimeSpan.FromMinutes(60).TotalSeconds);
        }
        /// <summary>
        /// The script text is loaded only in Executar mode, so in Testar mode Texto is not set
        /// here, while ConnInfo is still built so that the connection can be checked.
        /// </summary>
        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
            if (executionMode == TasqueExecutionModeEnum.Executar)
            {
                bool installOffline = executionInfo.GetPropertyValue<ExecucaoInfoPropertyEnum, bool>(ExecucaoInfoPropertyEnum.InstalacaoOffline);
                string backupBasePath = executionInfo.GetPropertyValue<ExecucaoInfoPropertyEnum, string>(ExecucaoInfoPropertyEnum.InstalacaoOfflineBasePath);
                string backupFolder = installOffline ? backupBasePath : HardCodedInfo.PastaDownload;

                // For PC portfolios, the command returned by GetCarteiraKeyCommand is placed
                // before the script with a GO line in between, so it runs as its own batch before
                // the script's statements.
                if (Convert.ToBoolean(_carteira["BD_PC"]))
                {
                    string descComando;
                    // The key command is built from the shared connection string, the client id
                    // and this row's server and database; a DBNull servidor or bd becomes an empty
                    // string through ToString.
                    ActualizadorGisInterop.GISPCHelper.GetCarteiraKeyCommand(HardCodedInfo.CS, executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.IdCliente).ToString(), _carteira["servidor"].ToString(), _carteira["bd"].ToString(), out descComando);
                    Texto = string.Format("{0}{1}GO{1}{2}", descComando, Environment.NewLine, File.ReadAllText(_scriptPath, System.Text.Encoding.Default));
                }
                else
                {
                    // Encoding.Default reads the file with the system's ANSI code page, so scripts
                    // saved in another encoding may have their accented characters changed.
                    Texto = File.ReadAllText(_scriptPath, System.Text.Encoding.Default);
                }
            }
            // The connection uses this row's server and database with the credentials from the
            // execution info; the ToString calls throw if either property is null.
            ConnInfo = new SqlConnInfo(_carteira["servidor"].ToString(), _carteira["bd"].ToString()
                , executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorBD).ToString()
                , executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PassUtilBD).ToString());
            //não pedimos ao user a opção de guardar pooling, por isso desligar manualmente!
            ConnInfo.Pooling = false;
        }
        /// <summary>
        /// Builds the same bracket and PC-marker rule as the parent list's label, with the script's
        /// file name added in front.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Script extra «{0}» na base de dados ({1}){2}."
                , Path.GetFileName(_scriptPath)
                , Convert.IsDBNull(_carteira["bd"]) ? string.Empty : Convert.ToString(_carteira["bd"])
                , Convert.IsDBNull(_carteira["bd"]) || !Convert.ToBoolean(_carteira["BD_PC"])
                    ? String.Empty
                    : " »»[PC]««"
                );
        }
    }

    /// <summary>
    /// Runs a service executable with " -service" to install it or " -unregserver" to remove it.
    /// The executable path is the folder held in the execution-info property _pastaId joined with
    /// _servico.
    /// </summary>
    public class InstallServiceTasque : ProcessTasque
    {
        private int _pastaId;
        private string _servico;
        private bool _instalar;
        public InstallServiceTasque(int pastaId, string servico, bool instalar)
        {
            _pastaId = pastaId;
            _servico = servico;
            _instalar = instalar;
            if (_instalar) 
                Argumentos = " -service";
            else
                Argumentos = " -unregserver";
        }
        /// <summary>
        /// Comando is only set in DefinirParametrosAntesDeExecutar, so this text shows the resolved
        /// path only after that setup has run.
        /// </summary>
        public override string ToString()
        {
            if (_instalar)
                return string.Format("Instalar o serviço {0}.", Comando);
            else
                return string.Format("Desinstalar o serviço {0}.", Comando);
        }

        /// <summary>
        /// _pastaId is used as a raw property id; a null property value makes ToString throw here.
        /// </summary>
        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
            Comando = Path.Combine(executionInfo.GetPropertyValue(_pastaId).ToString()
                , _servico);
        }
        protected override ActualizadorGis.TasqueResultEnum ExecutarTasque(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            // Only Testar is checked here. Any other mode, including real execution,
            // runs the process.
            if (executionMode == TasqueExecutionModeEnum.Testar)
            {
                // In Testar mode the test only checks that the executable exists on disk, without
                // running it.
                if (!File.Exists(Comando))
                {
                    log = string.Format("O serviço {0} não existe.", Comando);
                    return TasqueResultEnum.Falhou;
                }
            }
            else
                return base.ExecutarTasque(executionInfo, executionMode, out log);
            return TasqueResultEnum.Sucesso;
        }
    }
    /// <summary>
    /// Runs the server setup program from the GW parameters folder, either registering the COM
    /// packages or removing them.
    /// </summary>
    public class SetupGwServerTasque : ProcessTasque
    {
        private bool _instalar;
        public SetupGwServerTasque(bool instalar)
        {
            _instalar = instalar;
        }
        public override string ToString()
        {
            if (_instalar)
                return String.Format("Adicionar os packages ao Component Services. {0}", base.ToString());
            else
                return String.Format("Remover os packages do Component Services. {0}", base.ToString());
        }
        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
            // Comando is set in every mode so that the Testar existence check and the real run use
            // the same path.
            Comando = Path.Combine(executionInfo.GetPropertyValue(HardCodedInfo.PASTA_GWPARAM).ToString()
                , HardCodedInfo.SetupGWServer);
            if (_instalar)
            {
                //nota: faz a instalação do gisparamserver, runorders1server na maquina escolhida
                //e faz a instalação da componente i2ssrv na maquina escolhida.

                ArgumentosDisplay = String.Format(" '/i{0}' '/a{1}' '/e{2}' '/c{3};{4}' /s"
                    , executionInfo.GetPropertyValue(HardCodedInfo.COM_GISPARAM)
                    , executionInfo.GetPropertyValue(HardCodedInfo.COM_RUNORDERS)
                    , executionInfo.GetPropertyValue(HardCodedInfo.COM_I2SSRV)
                    , executionInfo.GetPropertyValue(HardCodedInfo.DB_SERVIDOR_COMPLETO)
                    , HardCodedInfo.ASTERISCOS);
                // The connection switch carries the full server name and the database password
                // joined by a semicolon.
                Argumentos = String.Format(" '/i{0}' '/a{1}' '/e{2}' '/c{3};{4}' /s"
                    , executionInfo.GetPropertyValue(HardCodedInfo.COM_GISPARAM)
                    , executionInfo.GetPropertyValue(HardCodedInfo.COM_RUNORDERS)
                    , executionInfo.GetPropertyValue(HardCodedInfo.COM_I2SSRV)
                    , executionInfo.GetPropertyValue(HardCodedInfo.DB_SERVIDOR_COMPLETO)
                    , executionInfo.GetPropertyValue(HardCodedInfo.DB_PASSWORD));
            }
            else
            {
                //nota: faz a remoção do gisparamserver, runorders1server na maquina escolhida
                Argumentos = String.Format(" {0} {1}"
                    , HardCodedInfo.GWSERVER_UNINSTALL_CHAR
                    , HardCodedInfo.SILENT_CHAR);
            }
        }
        /// <summary>
        /// Mirrors InstallServiceTasque: Testar only checks that the setup file exists, and any
        /// other mode runs the process through the base class.
        /// </summary>
        protected override ActualizadorGis.TasqueResultEnum ExecutarTasque(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            if (executionMode == TasqueExecutionModeEnum.Testar)
            {
                if (!File.Exists(Comando))
                {
                    log = string.Format("O ficheiro {0} não existe.", Comando);
                    return TasqueResultEnum.Falhou;
                }
            }
            else
                return base.ExecutarTasque(executionInfo, executionMode, out log);
            return TasqueResultEnum.Sucesso;
        }
    }
    /// <summary>
    /// Registers or unregisters a native DLL through the base regsvr32 task; the short constructor
    /// sets RegistarSoSeExistir to false.
    /// </summary>
    public class RegistarDLLTasque : RegSvr32Tasque
    {
        private int _pastaId;
        private string _ficheiro;
        public RegistarDLLTasque(int pastaId, string ficheiro, bool registar)
            : this(pastaId, ficheiro, registar, false)
        {
        }
        public RegistarDLLTasque(int pastaId, string ficheiro, bool registar, bool registarSoSeExistir)
        {
            _pastaId = pastaId;
            _ficheiro = ficheiro;
            Registar = registar;
            RegistarSoSeExistir = registarSoSeExistir;
        }

        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
            // PathCompleto is set before the base setup runs, so the base step works with the
            // resolved folder-plus-file path.
            PathCompleto = Path.Combine(executionInfo.GetPropertyValue(_pastaId).ToString()
                , _ficheiro);
            base.DefinirParametrosAntesDeExecutar(executionInfo, executionMode);
        }
        public override string ToString()
        {
            return string.Format("A {0} o componente «{1}» (CMD: {2})", Registar ? "registar" : "desregistar", _ficheiro, base.ToString());
        }
    }
    /// <summary>
    /// Same pattern as RegistarDLLTasque, but uses the base RegAsm task for .NET assemblies.
    /// </summary>
    public class RegistarASMTasque : RegAsmTasque
    {
        private int _pastaId;
        private string _ficheiro;
        public RegistarASMTasque(int pastaId, string ficheiro, bool registar)
            : this(pastaId, ficheiro, registar, false)
        {
        }
        public RegistarASMTasque(int pastaId, string ficheiro, bool registar, bool registarSoSeExistir)
        {
            _pastaId = pastaId;
            _ficheiro = ficheiro;
            Registar = registar;
            RegistarSoSeExistir = registarSoSeExistir;
        }

        /// <summary>
        /// The full path must be in place before the base setup, which follows it.
        /// </summary>
        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
            PathCompleto = Path.Combine(executionInfo.GetPropertyValue(_pastaId).ToString()
                , _ficheiro);
            base.DefinirParametrosAntesDeExecutar(executionInfo, executionMode);
        }

        public override string ToString()
        {
            return string.Format("A {0} o componente «{1}» (CMD: {2})", Registar ? "registar" : "desregistar", _ficheiro, base.ToString());
        }
    }

    /// <summary>
    /// Moves one COM component, given by its CLSID, from one COM+ application to another.
    /// Applications are matched by name, ignoring case. In Testar mode it only reports what it
    /// would do.
    /// </summary>
    public class MoveCOMToApp : TasqueBase
    {
        public MoveCOMToApp(string COMCLSIDToMove, string fromCOMPlusApp, string toCOMPlusApp, string COMCLSIDToMoveAlias)
            : base(string.Format("Mover COM \"{0}\" de \"{1}\" para \"{2}\"."
                    , COMCLSIDToMoveAlias, fromCOMPlusApp, toCOMPlusApp))
        {
            this.COMCLSIDToMove = COMCLSIDToMove;
            this.FromCOMPlusApp = fromCOMPlusApp;
            this.ToCOMPlusApp = toCOMPlusApp;
            this.COMCLSIDToMoveAlias = COMCLSIDToMoveAlias;
        }
        public string COMCLSIDToMoveAlias { get; private set; }
        public string COMCLSIDToMove { get; private set; }
        public string FromCOMPlusApp { get; private set; }
        public string ToCOMPlusApp { get; private set; }

        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {}
        /// <summary>
        /// Makes one pass over the COM+ catalog to find both applications and whether the CLSID
        /// sits in each one. It then picks a result from the four found/not-found combinations, and
        /// calls MoveComponents only when the component is in the source and not yet in the
        /// destination.
        /// </summary>
        protected override ActualizadorGis.TasqueResultEnum ExecutarTasque(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";

            StringBuilder sbLog = new StringBuilder();
            TasqueResultEnum retVal = TasqueResultEnum.Sucesso;

            // All outcomes are collected in sbLog and appended to log in finally, so even an
            // exception log ends with the messages gathered so far.
            try
	        {		        
		        COMPlusAppInfo appInfoFrom = null;
		        COMPlusAppInfo appInfoTo = null;
		        COMAdminCatalog cat = new COMAdminCatalog();
                COMAdminCatalogCollection apps = (COMAdminCatalogCollection)cat.GetCollection("Applications");
                apps.Populate();
                string comAppName = string.Empty;
                bool existeComAppDestino = false;
                bool existeCom = false;
		        foreach (COMAdminCatalogObject app in apps)
		        {
		            // Only the source application's component list is checked for existeCom; the
		            // component name found here is the one used in messages unless the destination
		            // also holds the component.
		            if(app.Name.ToString().Equals(FromCOMPlusApp, StringComparison.OrdinalIgnoreCase))
		            {
		                appInfoFrom = new COMPlusAppInfo();
                        appInfoFrom.Key = app.Key.ToString();
                        appInfoFrom.Name = app.Name.ToString();

		                //verificar as apps
                        //compomentes existentes.
                        COMAdminCatalogCollection components = (COMAdminCatalogCollection)apps.GetCollection("Components", app.Key);
                        components.Populate();
                        foreach (COMAdminCatalogObject component in components)
                        {
                            if (component.Key.ToString().Equals(COMCLSIDToMove, StringComparison.OrdinalIgnoreCase))
                            {
                                existeCom = true;
                                comAppName = component.Name.ToString();
                                break;
                            }
                        }
		            }
                    // Not an else-if: when the source and destination names are equal, the same
                    // application fills both records.
                    if (app.Name.ToString().Equals(ToCOMPlusApp, StringComparison.OrdinalIgnoreCase))
		            {
                        appInfoTo = new COMPlusAppInfo();
                        appInfoTo.Key = app.Key.ToString();
                        appInfoTo.Name = app.Name.ToString();

                        //verificar as apps
                        //compomentes existentes.
                        COMAdminCatalogCollection components = (COMAdminCatalogCollection)apps.GetCollection("Components", app.Key);
                        components.Populate();
                        foreach (COMAdminCatalogObject component in components)
                        {
                            if (component.Key.ToString().Equals(COMCLSIDToMove, StringComparison.OrdinalIgnoreCase))
                            {
                                existeComAppDestino = true;
                                comAppName = component.Name.ToString();
                                break;
                            }
                        }
                    }

                    // The scan stops as soon as both applications have been found, so later
                    // applications are never read.
                    if (appInfoFrom != null && appInfoTo != null)
			            break;
		        }

                // Name used in messages: the catalog name if the component was found, otherwise
                // the alias, otherwise the CLSID string.
                if (string.IsNullOrEmpty(comAppName))
                {
                    comAppName = COMCLSIDToMoveAlias;
                    if (string.IsNullOrEmpty(comAppName))
                    {
                        comAppName = COMCLSIDToMove;
                    }
                }

                if (appInfoFrom == null)
                {
                    sbLog.AppendLine(string.Format("COMApp com o Nome {0} não encontrada!", FromCOMPlusApp));
                    retVal = TasqueResultEnum.Falhou;
                }
                if (appInfoTo == null)
                {
                    sbLog.AppendLine(string.Format("COMApp com o Nome {0} não encontrada!", ToCOMPlusApp));
                    retVal = TasqueResultEnum.Falhou;
                }


                //verificar se já existe o com para a app destino.
                if (!existeCom && !existeComAppDestino)
                {
                    sbLog.AppendLine(string.Format("Component \"{0}\" não encontrado!", comAppName));
                    retVal = TasqueResultEnum.Falhou;
                }
                else if(!existeCom && existeComAppDestino == true)
                {
                    sbLog.AppendLine(string.Format("Component \"{0}\" já se encontra no destino!", COMCLSIDToMoveAlias));
                    retVal = TasqueResultEnum.Sucesso;
                }
                else if (existeCom && existeComAppDestino == true)
                {
                    sbLog.AppendLine(string.Format("Component \"{0}\" encontrado em \"{1}\" e \"{2}\"!"
                        , comAppName, FromCOMPlusApp, ToCOMPlusApp));
                    retVal = TasqueResultEnum.Falhou;
                }
                else if (existeCom && existeComAppDestino == false && appInfoTo != null)
                {
                    //fazer aqui o move do com
                    try
                    {
                        // In this branch both applications exist: the component was found in the
                        // source, and a missing destination failed above.
                        if (executionMode == TasqueExecutionModeEnum.Executar)
                        {
                            // MoveComponents takes the CLSID by reference as an object, so the
                            // string is boxed into a local first.
                            object comToMove = COMCLSIDToMove;
                            cat.MoveComponents(appInfoFrom.Key, ref comToMove, appInfoTo.Key);
                            sbLog.AppendLine(string.Format("A mover Component \"{0}\" de \"{1}\" para \"{2}\"."
                                , comAppName, appInfoFrom.Name, appInfoTo.Name));
                        }
                        else
                        {
                            sbLog.AppendLine(string.Format("Irá mover Component \"{0}\" de \"{1}\" para \"{2}\""
                                , comAppName, appInfoFrom.Name, appInfoTo.Name));
                        }
                    }
                    catch (Exception ex)
                    {
                        sbLog.AppendLine(string.Format("Error a mover Component \"{0}\" de \"{1}\" para \"{2}\". Error Msg: {3}"
                            , comAppName, appInfoFrom.Name, appInfoTo.Name, ex.Message));
                        retVal = TasqueResultEnum.Falhou;
                    }
                }

                return retVal;
	        }
	        catch (Exception ex)
	        {
		        // A catalog access failure replaces log with the full exception text; the finally
		        // block then appends the partial messages.
		        log = ex.ToString();
		        return TasqueResultEnum.Falhou;
	        }
	        finally
	        {
		        log += sbLog.ToString();
	        }
        }

        protected class COMPlusAppInfo
        {
            public string Key { get; set; }
            public string Name { get; set; }
        }
    }

    /// <summary>
    /// Creates a COM+ application if none with that name exists; the short constructor turns on 3GB
    /// support by default.
    /// </summary>
    public class CreateCOMApp : TasqueBase
    {
        public CreateCOMApp(string COMPlusAppName, int? idleShutdownTimeMin)
            : this(COMPlusAppName, true, idleShutdownTimeMin)
        { }
        public CreateCOMApp(string COMPlusAppName, bool threeGigSupportEnabled, int? idleShutdownTimeMin)
            : base(string.Format("Criar COM+ App \"{0}\".", COMPlusAppName))
        {
            this.COMPlusAppName = COMPlusAppName;
            this.ThreeGigSupportEnabled = threeGigSupportEnabled;
            this.IdleShutdownTimeMin = idleShutdownTimeMin;
        }
        public string COMPlusAppName { get; private set; }
        public bool ThreeGigSupportEnabled { get; private set; }
        public int? IdleShutdownTimeMin { get; private set; }

        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
        }
        protected override ActualizadorGis.TasqueResultEnum ExecutarTasque(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";

            StringBuilder sbLog = new StringBuilder();
            try
            {
                COMAdminCatalog cat = new COMAdminCatalog();
                // The catalog is created before the name check, so a failure to create the catalog
                // is reported as an exception even when the name is missing.
                if (string.IsNullOrEmpty(COMPlusAppName))
                {
                    sbLog.AppendLine("Nome da COM+ App a criar não indicado!");
                    return TasqueResultEnum.Falhou;
                }

                COMAdminCatalogCollection apps = (COMAdminCatalogCollection)cat.GetCollection("Applications");
                apps.Populate();
                foreach (COMAdminCatalogObject app in apps)
                {
                    // An existing application with the same name, ignoring case, counts as success
                    // and nothing is changed, so running the task again does no harm.
                    if (app.Name.ToString().Equals(COMPlusAppName, StringComparison.OrdinalIgnoreCase))
                    {
                        sbLog.AppendLine(string.Format("\"{0}\" já existe.", COMPlusAppName));
                        return TasqueResultEnum.Sucesso;
                    }
                }

                // In Testar mode nothing is added, and the task still returns success for an
                // application that does not exist yet.
                if (executionMode == TasqueExecutionModeEnum.Executar)
                {
                    ICatalogObject catObj = (ICatalogObject)apps.Add();
                    //set properties
                    catObj.set_Value("Name", COMPlusAppName);
                    // The new application turns off access checks and runs under the COM user and
                    // password from the execution info; the casts to String throw if either
                    // property is not a string.
                    catObj.set_Value("ApplicationAccessChecksEnabled", false);
                    catObj.set_Value("Identity", ((String)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.UtilizadorCOM)));
                    catObj.set_Value("Password", ((String)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.PasswUtilizadCOM)));
                    if (ThreeGigSupportEnabled)
                    {
                        catObj.set_Value("3GigSupportEnabled", true);
                    }
                    // ShutdownAfter is the COM+ idle time in minutes and is set only when a value
                    // was given; otherwise the catalog default is kept.
                    if (IdleShutdownTimeMin != null)
                    {
                        catObj.set_Value("ShutdownAfter", IdleShutdownTimeMin.Value);
                    }

                    // Nothing is saved to the catalog until SaveChanges runs, so an exception
                    // before this point leaves the catalog unchanged.
                    apps.SaveChanges();
                }
                return TasqueResultEnum.Sucesso;
            }
            catch (Exception ex)
            {
                log = ex.ToString();
                return TasqueResultEnum.Falhou;
            }
            finally
            {
                log += sbLog.ToString();
            }
        }
    }

    /// <summary>
    /// Removes a COM+ application by name; an application that is not there counts as success.
    /// </summary>
    public class RemoveCOMApp : TasqueBase
    {
        public RemoveCOMApp(string COMPlusAppName)
            : base(string.Format("Remover COM+ App \"{0}\".", COMPlusAppName))
        {
            this.COMPlusAppName = COMPlusAppName;
        }

        public string COMPlusAppName { get; private set; }

        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
        }
        protected override ActualizadorGis.TasqueResultEnum ExecutarTasque(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";

            StringBuilder sbLog = new StringBuilder();
            try
            {
                COMAdminCatalog cat = new COMAdminCatalog();
                if (string.IsNullOrEmpty(COMPlusAppName))
                {
                    sbLog.AppendLine("Nome da COM+ App a remover não indicado!");
                    return TasqueResultEnum.Falhou;
                }

                COMAdminCatalogCollection apps = (COMAdminCatalogCollection)cat.GetCollection("Applications");
                apps.Populate();
                bool existe = false;
                // index counts the position of the match in the populated collection, and that
                // position is what Remove expects.
                int index = 0;
                foreach (COMAdminCatalogObject app in apps)
                {
                    if (app.Name.ToString().Equals(COMPlusAppName, StringComparison.OrdinalIgnoreCase))
                    {
                        existe = true;
                        break;
                    }
                    index++;
                }

                if (!existe)
                {
                    sbLog.AppendLine(string.Format("\"{0}\" não encontrada.", COMPlusAppName));
                    return TasqueResultEnum.Sucesso;
                }

                if (executionMode == TasqueExecutionModeEnum.Executar)
                {
                    // Remove only marks the entry; SaveChanges saves the deletion, and it runs
                    // only in Executar mode.
                    apps.Remove(index);
                    apps.SaveChanges();
                }
                return TasqueResultEnum.Sucesso;
            }
            catch (Exception ex)
            {
                log = ex.ToString();
                return TasqueResultEnum.Falhou;
            }
            finally
            {
                log += sbLog.ToString();
            }
        }
    }

    /// <summary>
    /// A fixed setup of MoveCOMToApp for one known component, moving it from one fixed COM+
    /// application to another.
    /// </summary>
    public class MoveGWParamCOM : MoveCOMToApp
    {
        public MoveGWParamCOM()
            : base("{E68D2C5A-D66B-4545-A334-9C767FE7FA38}", "GISMed"
                  , "MIROVANSrv", "GWParam")
        {
        }
    }
    /// <summary>
    /// Creates the receipts-files COM+ application with a one-minute idle shutdown and 3GB support,
    /// then moves the component into it. The create step must come first, because the move fails
    /// when the destination is missing. In Testar mode nothing is created, so the move step reports
    /// the destination as not found unless it already exists.
    /// </summary>
    public class DealWithFicheirosRecibosCOM : TasqueListGenerica
    {
        public const string GISMEDFICHRECS_NAME = "GISMedFichRecs";
        public DealWithFicheirosRecibosCOM()
            : base("Tratar COM FicheirosRecibos")
        {
            AddTasque(new CreateCOMApp(GISMEDFICHRECS_NAME, 1));
            AddTasque(new MoveCOMToApp("{0F0B30E7-1C2F-400B-88E2-3D8B494396E4}", "GISMed"
                  , GISMEDFICHRECS_NAME, "FicheirosRecibos"));
        }
    }
    /// <summary>
    /// Adds one save task for every portfolio row; unlike the extra-scripts list, it does not
    /// filter on carteira_pode.
    /// </summary>
    public class GuardarDadosClienteTransfer3GTasqueList : TasqueListGenerica
    {
        public GuardarDadosClienteTransfer3GTasqueList()
            : base("Guardar dados na MIROVAN (Transfer3G)")
        {
        }
        protected override void DefinirParametrosAntesDeExecutar(ActualizadorGis.ITasqueExecutionInfo executionInfo, ActualizadorGis.TasqueExecutionModeEnum executionMode)
        {
            // Clear first, so that calling this setup again rebuilds the list from the current
            // Carteiras table instead of adding to it.
            Clear();
            DataTable carteiras = (DataTable)executionInfo.GetPropertyValue((int)ExecucaoInfoPropertyEnum.Carteiras);
            foreach (DataRow carteira in carteiras.Rows)
            {
                AddTasque(new GuardarDadosClienteTransfer3GTasque(carteira));
            }
        }
    }
}
