/*
 * Rebuilds a three-step manuals list on each preparation: download the manual zips (skipped
 * offline), unzip them, then copy the result into the MANUAIS folder. The copy step reads from the
 * temporary MANUAIS folder, so it is queued last.
 */
namespace ActualizadorGis
{
    public class ManuaisGISTasqueList : TasqueListGenerica
    {
        public ManuaisGISTasqueList()
            : base("Copiar os manuais GIS para a pasta de manuais.")
        {
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();

            bool lInstalacaoOffline = executionInfo.GetPropertyValue<ExecucaoInfoPropertyEnum, bool>(ExecucaoInfoPropertyEnum.InstalacaoOffline);
            
            if (!lInstalacaoOffline)
            {
                this.AddTasque(new DownloadZipsManuaisTasque());
            }

            this.AddTasque(new UnzipFicheirosManuaisTasqueList());
            this.AddTasque(new CopiaFicheirosParaPastaMANUAISTasque());
        }
    }
}
