/*
 * Checks whether a named process is running. If none is found the step succeeds. If one is found
 * in Executar mode and a parent list exists, the name is handed to the parent's CloserTask and the
 * step still succeeds. In every other case, including Testar mode or no parent, the step fails.
 * Messages are collected in a StringBuilder that becomes the log.
 */
using System;
using System.Text;

namespace ActualizadorGis
{
    public class PreventLockProcess : TasqueBase
    {
        PreventLockProcessList _parent = null;
        string _ProcessName = "";

        public PreventLockProcess(PreventLockProcessList parent, string processName)
            : base(String.Format("Prevenir que o processo «{0}» esteja em execução.", processName))
        {
            _parent = parent;
            _ProcessName = processName;
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            TasqueResultEnum result = TasqueResultEnum.Sucesso;
            var strLog = new StringBuilder();

            try
            {
                // The name is lowercased and every .exe, .bat and .cmd is removed, because
                // GetProcessesByName takes a name without an extension. For example, Gis.EXE
                // becomes gis.
                string pName = _ProcessName.ToLowerInvariant().Replace(".exe", "").Replace(".bat", "").Replace(".cmd", "");
                System.Diagnostics.Process[] processesArray = System.Diagnostics.Process.GetProcessesByName(pName);
                if (processesArray.Length > 0)
                {
                    strLog.AppendLine(String.Format("O processo «{0}» foi encontrado em execução.", _ProcessName));
                    if (executionMode == TasqueExecutionModeEnum.Executar && _parent != null)
                    {
                        // The original, unstripped name is what gets passed to CloserTask.
                        _parent.CloserTask.AddProcess(_ProcessName);
                        strLog.AppendLine(String.Format("Processo «{0}» adicionado à lista a ser fechado.", _ProcessName));
                    }
                    else
                    {
                        result = TasqueResultEnum.Falhou;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as one raised while querying processes, goes to the log and
                // turns the result into Falhou instead of propagating.
                strLog.AppendLine(String.Format("Erro durante a execução: {0}", ex.Message));
                result = TasqueResultEnum.Falhou;
            }

            log = strLog.ToString();
            return result;
        }
    }
}
