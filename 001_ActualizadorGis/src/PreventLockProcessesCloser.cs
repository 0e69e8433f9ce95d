/*
 * Collects process names through AddProcess, guarded by a lock on the instance. At execution it
 * finds the running processes with those names, shows them in a modal Yes/No/Cancel dialog, and on
 * Yes closes each one. It first tries CloseMainWindow with a 30 s wait, then Kill. The result is
 * NaoExecutado in Testar mode, with an empty name list, or when none of the named processes is
 * running. It is Falhou on No, on Cancel, or on an unexpected exception, and ConcluiuComErros when
 * a Kill fails. Every Process object obtained is disposed in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace ActualizadorGis
{
    public class PreventLockProcessesCloser : TasqueBase
    {
        /// <summary>
        /// Key and value are both the name, so the dictionary acts as a set. The default comparer
        /// is case-sensitive, so "gisfe.exe" and "GISFE.exe" would be two entries.
        /// </summary>
        private Dictionary<string, string> _processNameListToClose = new Dictionary<string,string>();

        public PreventLockProcessesCloser()
            :base("Fechar processos impeditivos em execução.")
        {
            
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log) 
        {
            TasqueResultEnum resultado = TasqueResultEnum.Sucesso;
            var logStr = new StringBuilder();

            log = "";
            // Simulation mode never prompts or kills. An empty list also ends with NaoExecutado, not
            // success.
            if( executionMode == TasqueExecutionModeEnum.Testar || _processNameListToClose == null || _processNameListToClose.Count == 0)
            {
                return TasqueResultEnum.NaoExecutado;
            }

            // Declared outside the try so the finally block can dispose whatever was collected,
            // even after an exception.
            var processesToClose = new List<Process>();
            try
            {
                var buffProcessToKill = new StringBuilder();
                buffProcessToKill.AppendLine("Os seguintes processos foram encontrados em execução:");
                foreach (var processNameToKill in _processNameListToClose.Keys)
                {
                    // GetProcessesByName wants the name without its extension, so
                    // "MIROVAN.Brokers.Server.Agent.exe" becomes "mirovan.brokers.server.agent".
                    // Replace removes every occurrence of ".exe", ".bat" and ".cmd", not only a
                    // trailing one.
                    var procName = processNameToKill.ToLowerInvariant().Replace(".exe", "").Replace(".bat", "").Replace(".cmd", "");
                    var list = Process.GetProcessesByName(procName);
                    
                    if (list.Length > 0)
                    {
                        // The message shows the registered name and how many instances were found,
                        // for example "» GISFE.exe (2 instancias)".
                        buffProcessToKill.AppendLine(String.Format("\t» {0} ({1} instancias)", processNameToKill, list.Length));
                        processesToClose.AddRange(list);
                        
                    }
                }


                // With no matching process, nothing is shown and the result is NaoExecutado. The
                // finally block still runs on this return.
                if( processesToClose.Count == 0 )
                {
                    return TasqueResultEnum.NaoExecutado;
                }

                buffProcessToKill.AppendLine().AppendLine().Append("Deseja fechar os processos?");

                // This is a modal dialog, so the update blocks until the user answers. No and
                // Cancel both make the result Falhou; only Cancel writes to the log.
                DialogResult answer = MessageBox.Show(buffProcessToKill.ToString(), Descricao, MessageBoxButtons.YesNoCancel);
                switch( answer )
                {
                    case DialogResult.No:
                        resultado = TasqueResultEnum.Falhou;
                        break;

                    case DialogResult.Cancel:
                        logStr.AppendLine("Execução abortada!");
                        resultado = TasqueResultEnum.Falhou;
                        break;

                    case DialogResult.Yes:
                        logStr.AppendLine("Indicação dada para terminar os processos.");
                        foreach (var proc in processesToClose)
                        {
                            // The Id is read first because MainModule can throw, for example when
                            // access is denied. In that case the name falls back to ProcessName
                            // plus ".exe".
                            int pId = proc.Id;
                            string fileName = string.Empty;
                            try
                            {
                                fileName = Path.GetFileName(proc.MainModule.FileName);
                            }
                            catch (Exception ex)
                            {
                                fileName = string.Format("{0}.exe", proc.ProcessName);
                            }

                            string procInfoDescription = string.Format("{0}:{1}", fileName, pId);
                            string username, domainName;
                            if (ProcessHelper.GetProcessUsernameAndDomain(pId, out username, out domainName))
                            {
                                procInfoDescription = string.Format("{0}:{1}:{2}\\{3}", fileName, pId, domainName, username);
                            }

                            logStr.AppendLine(string.Format("A tentar fecho gracioso do processo «{0}»", procInfoDescription));
                            // CloseMainWindow returns false when there is no main window to close,
                            // and then the process is killed without waiting. When it returns
                            // true, the task waits up to 30000 ms and kills the process if it has
                            // not exited.
                            bool forcarMorte = !proc.CloseMainWindow();
                            if (!forcarMorte)
                            {
                                forcarMorte = !proc.WaitForExit(30000); // espera ate 30s
                            }

                            if (forcarMorte)
                            {
                                logStr.AppendLine(String.Format("Fecho gracioso em 30s terminou com insucesso («{0}»).", procInfoDescription))
                                    .AppendLine(String.Format("A terminar processo «{0}»", procInfoDescription));
                                try
                                {
                                    proc.Kill();
                                    // This WaitForExit has no timeout, so the task blocks until
                                    // the killed process is gone.
                                    proc.WaitForExit();
                                }
                                catch (Exception killExc)
                                {
                                    logStr.AppendLine(String.Format("Não foi possivel terminar o processo «{0}»: {1}", procInfoDescription, killExc.Message));
                                    // A failed Kill is logged, and the loop goes on with the
                                    // remaining processes.
                                    resultado = TasqueResultEnum.ConcluiuComErros;
                                }
                            }
                            else
                            {
                                logStr.AppendLine(String.Format("Fecho gracioso do processo «{0}» realizado com sucesso.", procInfoDescription));
                            }
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                // An exception not caught inside the Yes branch, for example from CloseMainWindow
                // or WaitForExit, lands here. It skips the remaining processes, keeps the lines
                // already logged, and sets Falhou.
                logStr.AppendLine(String.Format("Erro durante a execução: {0}", exc.Message));
                resultado = TasqueResultEnum.Falhou;
            }
            finally
            {
                foreach (var proc in processesToClose)
                {
                    proc.Dispose();
                }
            }

            log = logStr.ToString();
            return resultado;
        }


        public void AddProcess(string processName)
        {
            lock (this)
            {
                // A repeated name is ignored, so adding the same process twice is harmless.
                if (!_processNameListToClose.ContainsKey(processName))
                {
                    _processNameListToClose.Add(processName, processName);
                }
            }
        }

        public bool ContainsProcess(string processName)
        {
            lock (this)
            {
                // This is an exact, case-sensitive lookup on the name as passed to AddProcess.
                if (_processNameListToClose.ContainsKey(processName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
