/*
 * Stops five GIS COM+ applications through the COM+ admin catalog. It reads the Applications
 * collection and keeps the matching ones, keyed by their catalog Key. It then attaches every
 * running instance from ApplicationInstances to its application. Next, it shuts down each instance
 * whose process still exists and then each application. Finally, it polls up to five times, every
 * 2.5 seconds, for dllhost and dllhst3g processes whose "/Processid:" GUID equals a selected Key,
 * and kills them. In Testar mode it only logs what it would do. A failure on one item lowers the
 * result to ConcluiuComErros, and an exception outside those handlers returns Falhou.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using COMAdmin;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Management;

namespace ActualizadorGis
{
    public class PararCOMs : TasqueBase
    {
        /// <summary>
        /// Windows error code - the RPC server is unavailable
        /// http://msdn.microsoft.com/en-us/library/ms681381(VS.85).aspx
        /// </summary>
        private const int RPC_SERVER_UNAVAILABLE = -2147023174;


        /// <summary>
        /// Holds one running instance. PID is kept as the catalog's text and parsed only when the
        /// process is checked.
        /// </summary>
        class COMAppInstInfo
        {
            public string InstanceID { get; set; }
            public string PID { get; set; }
        }

        /// <summary>
        /// Key serves three roles: dictionary key, the value matched against each instance's
        /// "Application" property, and the value matched against the GUID in a host's command line.
        /// </summary>
        class COMAppInfo
        {
            public COMAppInfo() { Instances = new List<COMAppInstInfo>(); }

            public string Key { get; set; }
            public string Name { get; set; }
            public List<COMAppInstInfo> Instances { get; set; }
        }

        /// <summary>
        /// Captures a GUID wrapped in braces or parentheses after "/Processid:". The later
        /// dictionary lookup uses the default ordinal comparer, so the captured text only matches
        /// when its case and brackets equal the catalog Key string.
        /// </summary>
        private static Regex rgExtractProcessid = new Regex(@"/Processid:(?<APPID>[{(][0-9A-F]{8}[-][0-9A-F]{4}[-][0-9A-F]{4}[-][0-9A-F]{4}[-][0-9A-F]{12}[)}])", RegexOptions.IgnoreCase);

        public PararCOMs()
            : base("Parar os COMs do GIS.")
        {

        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            StringBuilder logContentBuilder = new StringBuilder();
            TasqueResultEnum retorno = TasqueResultEnum.Sucesso;

            try
            {
                // Add throws if two selected applications share a Key. That exception would end
                // the task with Falhou through the outer catch.
                var COMAppInfoLst = new Dictionary<string, COMAppInfo>();

                var ComAdCatalog = new COMAdminCatalog();
                var Applications = (COMAdminCatalogCollection)ComAdCatalog.GetCollection("Applications");
                // Populate loads the catalog data; the collection is not filled until this call.
                Applications.Populate();

                // 1 - select the desired COMs from a list                 
                foreach (COMAdminCatalogObject Application in Applications)
                {
                    // Upper-casing with the invariant culture makes the name test
                    // case-insensitive. Applications with other names are never touched.
                    switch (Application.Name.ToString().ToUpperInvariant())
                    {
                        case "GISFESRV":
                        case "GISMED":
                        case "GISMEDEVENTOS":
                        case "I2SSRV":
                        case "GISMEDFICHRECS":
                            {
                                COMAppInfoLst.Add(Application.Key.ToString(), new COMAppInfo()
                                {
                                    Key = Application.Key.ToString(),
                                    Name = Application.Name.ToString(),
                                });
                                break;
                            }
                    }

                }

                // 2 - for each COM get its instances
                var ComAppInstances = (COMAdminCatalogCollection)ComAdCatalog.GetCollection("ApplicationInstances");
                ComAppInstances.Populate();
                foreach (COMAdminCatalogObject ComAppInstance in ComAppInstances)
                {
                    // The instance's "Application" value is compared with the selected Keys, so
                    // instances of other applications are skipped.
                    string Application = ComAppInstance.get_Value("Application").ToString();
                    string InstanceID = ComAppInstance.get_Value("InstanceID").ToString();
                    string pid = ComAppInstance.get_Value("ProcessID").ToString();

                    if (COMAppInfoLst.ContainsKey(Application))
                    {
                        COMAppInfoLst[Application].Instances.Add(new COMAppInstInfo
                        {
                            InstanceID = InstanceID,
                            PID = pid,
                        });
                    }
                }

                // 3 - for the selected COMs, for each one, kill all instances
                //     then shutdown COM
                foreach (var item in COMAppInfoLst)
                {
                    foreach (COMAppInstInfo ComAppInstance in item.Value.Instances)
                    {
                        try
                        {
                            // The ID is boxed because ShutdownApplicationInstances takes it by ref
                            // as an object.
                            object oComAppInstance = ComAppInstance.InstanceID;

                            // test to see if the process exists
                            Process.GetProcessById(int.Parse(ComAppInstance.PID));

                            // Any mode other than Executar only logs an "Irá tentar" line.
                            if (executionMode == TasqueExecutionModeEnum.Executar)
                            {
                                ComAdCatalog.ShutdownApplicationInstances(ref oComAppInstance);
                                logContentBuilder.AppendLine(String.Format("A parar COMApp Instance »» Name: {0}; Key: {1}; InstanceID: {2}; PID: {3}", item.Value.Name, item.Value.Key, ComAppInstance.InstanceID, ComAppInstance.PID));
                            }
                            else
                            {
                                logContentBuilder.AppendLine(String.Format("Irá tentar parar COMApp Instance »» Name: {0}; Key: {1}; InstanceID: {2}; PID: {3}", item.Value.Name, item.Value.Key, ComAppInstance.InstanceID, ComAppInstance.PID));
                            }
                        }
                        catch (COMException ex)
                        {
                            // Both branches count as an error. Only the message differs: the COM
                            // error text, or a "Zombie" line when the RPC server is unavailable.
                            if (ex.ErrorCode != RPC_SERVER_UNAVAILABLE){
                                logContentBuilder.AppendLine(String.Format("COMApp »» Name: {0}; Key: {1}; InstanceID: {2}; PID: {3}; Error Msg: {4}", item.Value.Name, item.Value.Key, ComAppInstance.InstanceID, ComAppInstance.PID, ex.Message));
                            }
                            else
                            {
                                logContentBuilder.AppendLine(String.Format("Zombie COMApp Instance »» Name: {0}; Key: {1}; InstanceID: {2}; PID: {3}", item.Value.Name, item.Value.Key, ComAppInstance.InstanceID, ComAppInstance.PID));
                            }

                            retorno = TasqueResultEnum.ConcluiuComErros;
                        }
                        catch (Exception ex)
                        {
                            logContentBuilder.AppendLine(String.Format("COMApp Name: {0}; Key: {1}; InstanceID: {2}; PID: {3}; Error Msg: {4}", item.Value.Name, item.Value.Key, ComAppInstance.InstanceID, ComAppInstance.PID, ex.Message));
                            retorno = TasqueResultEnum.ConcluiuComErros;
                        }
                    }

                    // The application shutdown is attempted even when some of its instances
                    // failed. An error on one application does not stop the next one.
                    try
                    {
                        if( executionMode == TasqueExecutionModeEnum.Executar)
                        {
                            ComAdCatalog.ShutdownApplication(item.Value.Key);
                            logContentBuilder.AppendLine(String.Format("A parar COMApp »» Name: {0}; Key: {1}", item.Value.Name, item.Value.Key));
                        }
                        else
                        {
                            logContentBuilder.AppendLine(String.Format("Irá tentar parar COMApp »» Name: {0}; Key: {1}", item.Value.Name, item.Value.Key));
                        }
                    }
                    catch (COMException ex)
                    {
                        if (ex.ErrorCode != RPC_SERVER_UNAVAILABLE)
                        {
                            logContentBuilder.AppendLine(String.Format("COMApp »» Name: {0}; Key: {1}; Error Msg: {2}", item.Value.Name, item.Value.Key, ex.Message));
                        }
                        else
                        {
                            logContentBuilder.AppendLine(String.Format("Zombie COMApp Instance »» Name: {0}; Key: {1}", item.Value.Name, item.Value.Key));
                        }
                        retorno = TasqueResultEnum.ConcluiuComErros;
                    }
                    catch (Exception ex)
                    {
                        logContentBuilder.AppendLine(String.Format("COMApp »» Name: {0}; Key: {1}; Error Msg: {2}", item.Value.Name, item.Value.Key, ex.Message));
                        retorno = TasqueResultEnum.ConcluiuComErros;
                    }
                }

                // The loop runs at most five passes. The counter goes 0 to 4 and stops when ++trys
                // reaches 5. Each pass sleeps 2.5 s first, so there is at least a 2.5 s wait and
                // at most 12.5 s of sleeping.
                int trys = 0;
                bool hadZombies = false;
                do
                {
                    // Reset on each pass, so the loop only continues while the latest pass found
                    // something to kill.
                    hadZombies = false;
                    Thread.Sleep(2500);

                    var zumbis = Process.GetProcessesByName("dllhost");
                    foreach (var zumbi in zumbis)
                    {
                        // Any process that getCommandLines can read but that lacks a matching
                        // "/Processid:" argument is ignored.
                        var me = rgExtractProcessid.Match(getCommandLines(zumbi));

                        if (me.Success)
                        {
                            string appid = me.Groups["APPID"].Value;

                            // Id detectado é um dos nossos
                            if (COMAppInfoLst.ContainsKey(appid))
                            {
                                try {
                                    // Outside Executar, nothing is killed and hadZombies stays
                                    // false, so the loop ends after the first pass.
                                    if (executionMode == TasqueExecutionModeEnum.Executar)
                                    {
                                        // The flag is set before Kill, so a Kill that throws still
                                        // triggers another pass.
                                        hadZombies = true;
                                        zumbi.Kill();
                                        logContentBuilder.AppendLine(String.Format("A matar COMApp »» Name: {0}; Key: {1}", COMAppInfoLst[appid].Name, COMAppInfoLst[appid].Key));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logContentBuilder.AppendLine(String.Format("COMApp »» Name: {0}; Key: {1}; Error Msg: {2}", COMAppInfoLst[appid].Name, COMAppInfoLst[appid].Key, ex.Message));
                                    retorno = TasqueResultEnum.ConcluiuComErros;
                                }
                            }
                        }
                    }

                    // The second host process name gets the same matching and killing as dllhost
                    // above.
                    zumbis = Process.GetProcessesByName("dllhst3g");
                    foreach (var zumbi in zumbis)
                    {
                        var me = rgExtractProcessid.Match(getCommandLines(zumbi));

                        if (me.Success)
                        {
                            string appid = me.Groups["APPID"].Value;

                            // Id detectado é um dos nossos
                            if (COMAppInfoLst.ContainsKey(appid))
                            {
                                try
                                {
                                    if (executionMode == TasqueExecutionModeEnum.Executar)
                                    {
                                        hadZombies = true;
                                        zumbi.Kill();
                                        logContentBuilder.AppendLine(String.Format("A matar COMApp »» Name: {0}; Key: {1}", COMAppInfoLst[appid].Name, COMAppInfoLst[appid].Key));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logContentBuilder.AppendLine(String.Format("COMApp »» Name: {0}; Key: {1}; Error Msg: {2}", COMAppInfoLst[appid].Name, COMAppInfoLst[appid].Key, ex.Message));
                                    retorno = TasqueResultEnum.ConcluiuComErros;
                                }
                            }
                        }
                    }

                    // A pass that killed nothing ends the polling early.
                    if (!hadZombies)
                    {
                        break;
                    }
                } while (++trys < 5);

            }
            catch (Exception ex)
            {
                // The log is replaced by the exception text, then the finally block appends
                // whatever was collected before the failure.
                log = ex.ToString();
                return TasqueResultEnum.Falhou;
            }
            finally
            {
                // This runs on both the normal and the exception path, so collected lines are
                // never lost.
                log += logContentBuilder.ToString();
            }
          
            return retorno;
        }

        /// <summary>
        /// Reads the process command line through WMI. A null CommandLine usually means access was
        /// denied; that throws, which ends the whole task with Falhou through the outer
        /// catch.
        /// </summary>
        private static string getCommandLines(Process process)
        {
            // The query selects by ProcessId and normally yields one row. If the process exited
            // after being listed, no row is returned, the result is "", and the regex does not
            // match.
            StringBuilder sb = new StringBuilder();

            using (ManagementObjectSearcher commandLineSearcher = new ManagementObjectSearcher(
                   "SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
            using (ManagementObjectCollection commandLines = commandLineSearcher.Get())
            foreach (ManagementObject commandLine in commandLines)
            using (commandLine)
            {
                var objClt = commandLine["CommandLine"];

                if (objClt != null )
                {
                    sb.Append(objClt.ToString());
                }
                else
                {
                    throw new Exception(string.Format("Não foi possivel obter os parametros do processo {0} (pid: {1}). Sugere-se um restart à máquina.", process.ProcessName, process.Id ));
                }
            }

            return sb.ToString();
        }
    }
}
