/*
 * Rebuilds its children on each run. It clears itself, adds process checks for eight fixed
 * executable names and file-lock checks for two DLLs, then adds the shared closer task last. Every
 * child gets this list as parent, so PreventLockFile can consult CloserTask. Clear replaces the
 * closer, so process names collected in a previous run are not carried over.
 */
namespace ActualizadorGis
{
    public class PreventLockProcessList : TasqueListGenericaShowAllErrors
    {
        /// <summary>
        /// There is one closer per build, reached by children through CloserTask. Clear swaps it
        /// for a new instance.
        /// </summary>
        private PreventLockProcessesCloser _closerTask = new PreventLockProcessesCloser();

        internal PreventLockProcessesCloser CloserTask
        {
            get { return _closerTask; }
        }

        public PreventLockProcessList()
            :base("Prevenir processos em execução/ficheiros em uso.")
        {
        }

        public override void Clear()
        {
            base.Clear();
            // The new closer is created after base.Clear, and the old one, with its list of names,
            // is dropped.
            _closerTask = new PreventLockProcessesCloser();
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();
            // processos
            this.AddTasque(new PreventLockProcess(this, "GISFE.exe"));
            this.AddTasque(new PreventLockProcess(this, "OUTLOOK.exe"));
            this.AddTasque(new PreventLockProcess(this, "MIROVANPrintNetApp.exe"));
            this.AddTasque(new PreventLockProcess(this, "MIROVAN.Brokers.Server.Agent.exe"));
            this.AddTasque(new PreventLockProcess(this, "GWEditCartas.exe"));
            this.AddTasque(new PreventLockProcess(this, "VBGISCubo.exe"));
            this.AddTasque(new PreventLockProcess(this, "GWCriaContratoSimples.exe"));
            this.AddTasque(new PreventLockProcess(this, "anexoContasGIS.exe"));
            // ficheiros
            this.AddTasque(new PreventLockFile(this, "CRUFLGW.DLL", "MIROVANPrintNetApp.exe", "Ver se programas que usem o CrystalReports estão abertos, p/ ex: Sage, Primavera, etc..."));
            this.AddTasque(new PreventLockFile(this, "Redemption.dll", "OUTLOOK.exe"));
            
            // terminar processos
            this.AddTasque(CloserTask);
        }
    }
}
