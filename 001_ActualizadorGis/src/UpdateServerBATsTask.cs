/*
 * Looks for GISUPD*.bat files in the top level of three folders and queues one UpdateServerBATTask
 * per file. Two of the folders are Actualizadores and Atualizadores under the server images
 * folder; the third is a path relative to the local computer. The message for the case where no
 * file is found lists all three folders.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace ActualizadorGis
{
    public class UpdateServerBATsTask : TasqueListGenerica
    {
        private System.Text.StringBuilder _logSemUpdates;

        public UpdateServerBATsTask()
            : base("Atualizar os ficheiros BAT do servidor.")
        {
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();
            // Rebuilt on each preparation so folder lists from earlier runs do not pile up.
            _logSemUpdates = new System.Text.StringBuilder();
            _logSemUpdates.Append("Não foram encontrados os BAT de update no servidor. É esperado que os mesmos se encontrem em");

            string[] pastas = new string[] {
                Path.Combine((string)executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PastaImagensServidor), "Actualizadores"),
                Path.Combine((string)executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PastaImagensServidor), "Atualizadores"),
                (string)executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PastaImagensPadraoRelativoComputadorLocal)
            };
            foreach (string pasta in pastas)
            {
                if (Directory.Exists(pasta))
                {
                    foreach (string bat in Directory.GetFiles(pasta, "GISUPD*.bat", SearchOption.TopDirectoryOnly))
                    {
                        AddTasque(new UpdateServerBATTask(bat));
                    }
                }
                // Every folder is listed, whether or not it exists.
                _logSemUpdates.AppendFormat(" '{0}'", pasta);
                // Adds " ou em" after every folder but the last, giving "... em 'A' ou em 'B' ou
                // em 'C'".
                if (Array.IndexOf<string>(pastas, pasta) < pastas.Length - 1)
                {
                    _logSemUpdates.Append(" ou em");
                }
            }
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            // In Executar, finding no BAT files is reported as an error, and the message lists
            // the folders searched.
            if (executionMode == TasqueExecutionModeEnum.Executar && this.listaTasques.Count == 0)
            {
                log = _logSemUpdates.ToString();
                return TasqueResultEnum.Falhou;
            }
            // With tasks queued, or outside Executar, the base list runs them.
            return base.ExecutarTasque(executionInfo, executionMode, out log);
        }
    }
}
