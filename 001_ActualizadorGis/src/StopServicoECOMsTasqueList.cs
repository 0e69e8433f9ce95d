/*
 * Queues a service task for GWServicoEventos with false, followed by PararCOMs to shut down the
 * GIS COM+ applications.
 */
namespace ActualizadorGis
{
    public class StopServicoECOMsTasqueList : TasqueListGenerica
    {
        public StopServicoECOMsTasqueList()
            :base("Parar GWServicoEventos e COMs.")
        {
            AddTasque(new StartStopWin32ServiceTasque("GWServicoEventos", false));
            AddTasque(new PararCOMs());
        }
    }
}
