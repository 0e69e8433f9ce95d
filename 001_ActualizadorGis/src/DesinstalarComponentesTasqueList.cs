/*
 * Queues a fixed uninstall sequence in its constructor. First come the service tasks for
 * GWServicoEventos and GWServicoSimulacaoNET, then PararCOMs, then InstallServiceTasque with
 * false. The list ends with RemoveCOMApp, SetupGwServerTasque with false, and registration tasks
 * for DLLs and assemblies, also with false. The component names match those in
 * InstalarComponentesTasqueList, but the order differs: GWMapasGIS and CRUFLGW come before the
 * MIROVAN libraries here.
 */
namespace ActualizadorGis
{
    public class DesinstalarComponentesTasqueList : TasqueListGenerica
    {
        public DesinstalarComponentesTasqueList()
            : base("Desinstalar componentes, DLLs e GWServicoEventos.")
        {
            AddTasque(new StartStopWin32ServiceTasque("GWServicoEventos", false));
            AddTasque(new StartStopWin32ServiceTasque("GWServicoSimulacaoNET", false, true), true);
            // PararCOMs shuts down the five GIS COM+ applications and kills any leftover host
            // processes before the component steps that follow.
            AddTasque(new PararCOMs());
            // services
            AddTasque(new InstallServiceTasque(HardCodedInfo.PastaDebug, "GWServicoEventos.exe", false));
            AddTasque(new RemoveCOMApp("GISMedFichRecs"), true);
            // dlls
            AddTasque(new SetupGwServerTasque(false), true);
            // Every registration task in this list gets false, where the install list passes true
            // for the same DLL names.
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "GWMapasGIS.DLL", false));
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "CRUFLGW.DLL", false));
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "MIROVANConceito.DLL", false));
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "MIROVANPrint.DLL", false, true));
            // MIROVANPrintNET is the only assembly here given a fourth argument of true.
            // Transfer3GCom, FiledocWrapperCOM and GWCertToolsNET take it in the install list but
            // not here.
            AddTasque(new RegistarASMTasque(HardCodedInfo.PastaDebug, "MIROVANPrintNET.DLL", false, true));
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "GWAux.dll", false));
            AddTasque(new RegistarASMTasque(HardCodedInfo.PastaDebug, "Transfer3GCom.dll", false));
            AddTasque(new RegistarASMTasque(HardCodedInfo.PastaDebug, "FiledocWrapperCOM.dll", false));
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "Redemption.dll", false));            
            AddTasque(new RegistarASMTasque(HardCodedInfo.PastaDebug, "GWCertToolsNET.dll", false));
        }
    }
}
