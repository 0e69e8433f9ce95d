/*
 * Queues the install steps in its constructor: SetupGwServerTasque with true, two COM steps, then
 * DLL and assembly registrations with true. The ExecutarTasque override returns NaoExecutado in
 * Testar mode before the base list runs. As a result, none of the queued tasks is run or simulated
 * in that mode.
 */
namespace ActualizadorGis
{
    public class InstalarComponentesTasqueList : TasqueListGenerica
    {
        public InstalarComponentesTasqueList()
            : base("Instalação de componentes (SetupGWServer e registar DLLs.)")
        {
            // setupgwserver
            AddTasque(new SetupGwServerTasque(true), true);
            // manual COM
            AddTasque(new MoveGWParamCOM(), true);
            AddTasque(new DealWithFicheirosRecibosCOM(), true);
            // dlls
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "MIROVANConceito.DLL", true));
            // The MIROVAN libraries are registered first here, while the uninstall list handles
            // them after GWMapasGIS and CRUFLGW.
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "MIROVANPrint.DLL", true, true));
            AddTasque(new RegistarASMTasque(HardCodedInfo.PastaDebug, "MIROVANPrintNET.DLL", true, true));
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "GWMapasGIS.DLL", true));
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "CRUFLGW.DLL", true));
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "GWAux.dll", true));
            // These assembly tasks take a fourth argument of true, which the uninstall list passes
            // only for MIROVANPrintNET.
            AddTasque(new RegistarASMTasque(HardCodedInfo.PastaDebug, "Transfer3GCom.dll", true, true));
            AddTasque(new RegistarASMTasque(HardCodedInfo.PastaDebug, "FiledocWrapperCOM.dll", true, true));
            AddTasque(new RegistarDLLTasque(HardCodedInfo.PastaDebug, "Redemption.dll", true));
            AddTasque(new RegistarASMTasque(HardCodedInfo.PastaDebug, "GWCertToolsNET.dll", true, true));
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            // The early return keeps the log as "" and skips every child task.
            if (executionMode == TasqueExecutionModeEnum.Testar) {
                return TasqueResultEnum.NaoExecutado;
            }            
            // The base call assigns the out log itself, replacing the "" set above.
            return base.ExecutarTasque(executionInfo, executionMode, out log);
        }
    }
}
