using System.IO;

namespace ActualizadorGis
{
    /// <summary>
    /// Instala o Crystal Reports runtime que serve a versão a instalar: descarrega-o do servidor de
    /// actualizações, ou lê-o da pasta escolhida, e corre-o com o msiexec.
    /// </summary>
    public class InstalarSoftwareAdicionalGISTasqueList : TasqueListGenerica
    {
        public InstalarSoftwareAdicionalGISTasqueList()
            : base("Instalar software adicional (Crystal Reports runtime).")
        {
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();
            ComponentesZip versao = (ComponentesZip)executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.VersaoAInstalar);
            string nome = HardCodedInfo.NomeCRRuntime(versao.Versao);
            string ficheiro;
            if (versao.OnLine)
            {
                ficheiro = Path.Combine(HardCodedInfo.PastaDownload, nome);
                this.AddTasque(new DownloadFileTasque(HardCodedInfo.UrlRecursos(nome), ficheiro));
            }
            else
            {
                ficheiro = Path.Combine(versao.UrlFicheiro, nome);
            }
            ProcessTasque instalar = new ProcessTasque();
            instalar.Comando = "msiexec.exe";
            instalar.Argumentos = string.Format(" /i \"{0}\" /qn /norestart", ficheiro);
            this.AddTasque(instalar);
        }
    }
}
