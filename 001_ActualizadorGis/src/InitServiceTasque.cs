/*
 * Starts a Windows service by its name through ServiceController, unless the service is already
 * running or start-pending. In Testar mode it does nothing and returns NaoExecutado. A Start
 * request is reported as Sucesso without waiting for the service to reach Running.
 */
using System;
using System.ServiceProcess;
using System.IO;

namespace ActualizadorGis
{
    public class InitServiceTasque : TasqueBase
    {
        /// <summary>
        /// This is the execution-info property id passed to GetPropertyValue to get a folder path.
        /// </summary>
        private int _pastaId;
        private string _servico;

        public InitServiceTasque(int pastaId, string servico)
        {
            _pastaId = pastaId;
            _servico = servico;
        }

        public override string ToString()
        {
            return String.Format("A iniciar o serviço {0}.", _servico);
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {            
            log = "";
            // This runs before the mode check, so a null folder property throws even in Testar
            // mode.
            string fullFilename = Path.Combine(executionInfo.GetPropertyValue(_pastaId).ToString(), _servico);
            if (executionMode == TasqueExecutionModeEnum.Testar)
            {
                return TasqueResultEnum.NaoExecutado;
            }
            else
            {
                // Start does not wait for the service. A service already starting is left to come up.
                using (ServiceController service = new ServiceController(_servico))
                {
                    // ServiceController throws InvalidOperationException when no service with this
                    // name is installed. That exception is not caught here.
                    if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
                    {
                        service.Start();
                    }
                }
            }
            // Sucesso means a start was requested or wasn't needed, not that the service is
            // running.
            return TasqueResultEnum.Sucesso;            
        }
    }
}
