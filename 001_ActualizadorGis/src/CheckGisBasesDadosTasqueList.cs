/*
 * Rebuilds the list on each preparation. When the installation is not offline it first downloads
 * CheckGIS.SQL, then it queues one CheckGisBDTasque for every carteira whose carteira_pode is
 * true.
 */
using System;
using System.Data;
using GWCommonNET;

namespace ActualizadorGis
{
    public class CheckGisBasesDadosTasqueList : TasqueListGenerica
    {
        public CheckGisBasesDadosTasqueList()
            : base("Check GIS da(s) base(s) de dados.")
        {
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();

            bool lInstalacaoOffline = executionInfo.GetPropertyValue<ExecucaoInfoPropertyEnum, bool>(ExecucaoInfoPropertyEnum.InstalacaoOffline);

            // Queued ahead of the checks, which in online installs read the downloaded file from
            // the download folder.
            if (!lInstalacaoOffline)
            {
                AddTasque(new DownloadCheckGISTasque());
            }

            DataTable carteiras;
            carteiras = (DataTable)executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.Carteiras);

            foreach (DataRow carteira in carteiras.Rows)
            {
                // Rows with carteira_pode false get no check.
                if (Convert.ToBoolean(carteira["carteira_pode"]))
                {
                    AddTasque(new CheckGisBDTasque(carteira));
                }
            }


            
        }
    }
}
