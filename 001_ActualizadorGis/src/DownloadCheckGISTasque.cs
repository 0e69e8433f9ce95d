/*
 * Downloads CheckGIS.SQL from the fixed UrlCheckGIS address into the download folder, where
 * CheckGisBDTasque reads it in online installs.
 */
using System.IO;

namespace ActualizadorGis
{
    public class DownloadCheckGISTasque : DownloadFileTasque
    {
        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Url = HardCodedInfo.UrlCheckGIS;
            this.PathDestino = Path.Combine(HardCodedInfo.PastaDownload, "CheckGIS.SQL");
        }
    }
}
