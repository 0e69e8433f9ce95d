/*
 * Runs an external executable against one database described by a carteira row, passing its
 * server, its database, the shared database credentials and one permissions text file as
 * command-line switches. DefinirParametrosAntesDeExecutar fills Comando and Argumentos.
 * ExecutarTasque then hands off to the base ProcessTasque and rewrites the log only when the base
 * reports Sucesso.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data;

namespace ActualizadorGis
{
    public class AtualizarPermissoesUtilPerfGISTask : ProcessTasque
    {
        private readonly DataRow _carteira;
        private readonly string _pathEXE;
        private readonly string _pathTXT;

        public AtualizarPermissoesUtilPerfGISTask(DataRow carteira, string pathEXE, string pathTXT)
        {
            _carteira = carteira;
            _pathEXE = pathEXE;
            _pathTXT = pathTXT;
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.UsarShellExecute = false;
            this.SucessoExitCode = 0;
            this.Comando = _pathEXE;
            // Each value is wrapped in double quotes so paths and names with spaces stay one
            // argument, e.g. /s:"SRV1" /d:"GIS" ...
            // /f:"C:\T\PERMISSOES_10\ActualizaPermissoes.txt".
            this.Argumentos = String.Format(
                "/s:\"{0}\" /d:\"{1}\" /u:\"{2}\" /p:\"{3}\" /f:\"{4}\"",
                _carteira["servidor"].ToString(),
                _carteira["bd"].ToString(),
                executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(),
                executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PassUtilBD).ToString(),
                _pathTXT
            );
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            // On any other result the log from the base run is returned unchanged.
            TasqueResultEnum result = base.ExecutarTasque(executionInfo, executionMode, out log);
            if (result == TasqueResultEnum.Sucesso)
            {
                log = String.Format("Ficheiro de permissões \"{0}\" processado com sucesso.", Path.GetFileName(_pathTXT));
            }
            return result;
        }
    }
}
