/*
 * Queues the install of GWServicoEventos.exe from the PastaDebug folder, then a start of that
 * service. Last comes a service task for GWServicoSimulacaoNET with true.
 */
namespace ActualizadorGis
{
    public class InstalarServicoTasqueList : TasqueListGenerica
    {
        public InstalarServicoTasqueList()
            :base("Instalar e iniciar GWServicoEventos.")
        {
            // service
            AddTasque(new InstallServiceTasque(HardCodedInfo.PastaDebug, "GWServicoEventos.exe", true));
            // InitServiceTasque only asks the service to start and does not wait for it to be
            // running.
            AddTasque(new InitServiceTasque(HardCodedInfo.PastaDebug, "GWServicoEventos"));
            AddTasque(new StartStopWin32ServiceTasque("GWServicoSimulacaoNET", true, true), true);
        }
    }
}
