/*
 * Copies the files of the temporary folder into two destination folders. A file with the .RPT
 * extension goes to the report folder and any other file goes to the binaries folder. After that,
 * the files of a NET subfolder of the temporary folder, if it exists, go to a NET subfolder of the
 * report folder. DefinirParametrosAntesDeExecutar takes both folder paths from execution
 * properties 6 and 9. In Testar mode nothing is copied, and each copied file adds one "source para
 * destination" line to the log.
 */
using System;
using System.IO;

namespace ActualizadorGis
{
    public class CopiaFicheirosParaPastaUpdateBinERptsTasque : TasqueBase
    {
        /// <summary>
        /// These defaults appear in ToString until DefinirParametrosAntesDeExecutar overwrites both
        /// fields with the values read from execution info.
        /// </summary>
        private string pastaDestinoBinarios = "UpdateBin";
        private string pastaDestinoRPTS = "Rpts";

        public override string ToString()
        {
            return String.Format("Copiar os novos componentes para as pastas {0} e {1}", pastaDestinoBinarios, pastaDestinoRPTS);
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            // ToString is called on the returned value, so a null property value raises
            // NullReferenceException here.
            pastaDestinoBinarios = executionInfo.GetPropertyValue(6).ToString();
            pastaDestinoRPTS = executionInfo.GetPropertyValue(9).ToString();
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            // Testar returns before the folder is listed, so the log stays empty and no file is
            // touched.
            if (executionMode == TasqueExecutionModeEnum.Testar) {
                return TasqueResultEnum.NaoExecutado;
            }
            
            // GetFiles returns only files at the top level of the folder. Subfolders such as NET
            // are not walked here and are handled separately below.
            foreach (var sourceFile in System.IO.Directory.GetFiles(HardCodedInfo.PastaTemp))
            {
                // Upper-casing makes the test case-insensitive, so "a.rpt" gives ".RPT" and goes
                // to the report folder. A file without an extension gives "" and goes to the
                // binaries folder.
                var ext = Path.GetExtension(sourceFile).ToUpper();
                if (ext == ".RPT")
                {
                    log += String.Format("{0} para {1}{2}", sourceFile, pastaDestinoRPTS, Environment.NewLine);
                    FileHelper.Copy(sourceFile, Path.Combine(pastaDestinoRPTS, Path.GetFileName(sourceFile)));
                }
                else
                {
                    log += String.Format("{0} para {1}{2}", sourceFile, pastaDestinoBinarios, Environment.NewLine);
                    FileHelper.Copy(sourceFile, Path.Combine(pastaDestinoBinarios, Path.GetFileName(sourceFile)));
                }
            }

            string pastaNETOrigem = Path.Combine(HardCodedInfo.PastaTemp, "NET");
            string pastaNETDestino = Path.Combine(pastaDestinoRPTS, "NET");
            // When the source NET folder is absent, this step does nothing and the task still
            // succeeds.
            if (Directory.Exists(pastaNETOrigem))
            {
                foreach (var sourceFile in System.IO.Directory.GetFiles(pastaNETOrigem))
                {
                    log += String.Format("{0} para {1}{2}", sourceFile, pastaNETDestino, Environment.NewLine);
                    FileHelper.Copy(sourceFile, Path.Combine(pastaNETDestino, Path.GetFileName(sourceFile)));
                }
            }

            // Sucesso is returned once both loops finish. An exception thrown by FileHelper.Copy
            // is not caught here and leaves the method.
            return TasqueResultEnum.Sucesso;
        }
    }
}
