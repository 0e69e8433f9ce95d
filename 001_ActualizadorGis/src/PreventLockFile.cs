using System;
using System.IO;

namespace ActualizadorGis
{
    /// <summary>
    /// Checks whether a file in the installation folder is in use by opening it with ReadWrite
    /// access and FileShare.None, then closing it at once. A missing file counts as Sucesso. If the
    /// open fails with an IOException, the result is Falhou, unless the parent list's closer task
    /// already holds the hint process name, in which case the result is Sucesso. That closer is
    /// added by PreventLockProcessList after the file checks.
    /// </summary>
    public class PreventLockFile : TasqueBase
    {
        private PreventLockProcessList _parent;
        private string _fileName;
        private string _processHint;
        private string _dica;

        /// <summary>
        /// This overload passes "" as the hint text, so no "(DICA: ...)" suffix is logged.
        /// </summary>
        public PreventLockFile( PreventLockProcessList parent, string fileName, string processHint )
            : this( parent, fileName, processHint, "" )
        {
        }
        
        public PreventLockFile(PreventLockProcessList parent, string fileName, string processHint, string dica)
            : base(string.Format("Prevenir que o ficheiro «{0}» esteja em uso.", fileName))
        {
            _parent = parent;
            _fileName = fileName;
            _processHint = processHint;
            _dica = dica;
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            FileStream fs = null;
            try
            {
                string fullFilename = Path.Combine(executionInfo.GetPropertyValue(HardCodedInfo.PastaInstalacao).ToString(), _fileName);
                FileInfo fi = new FileInfo(fullFilename);
                // The exclusive open fails with IOException while another process holds the file
                // open.
                fs = fi.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (FileNotFoundException ex) // ficheiro não existe, n faz mal
            {
            }
            catch (IOException ex)
            {
                // The hint is appended only when it is non-empty, producing for example "...
                // bloqueado. (DICA: ...)".
                log = String.Format("O ficheiro «{0}» encontra-se bloqueado.{1}", _fileName, string.IsNullOrEmpty(_dica) ? "" : String.Format(" (DICA: {0})", _dica));
                // nao conseguiu obter o processo, verifica agora se os passados no construtor existem
                if (_parent != null && !String.IsNullOrEmpty(_processHint) && _parent.CloserTask.ContainsProcess(_processHint))
                {
                    log += Environment.NewLine + String.Format("O processo «{0}» foi encontrado com indicação para ser fechado, a assumir que se trata do processo a bloquear o ficheiro «{1}»", _processHint, _fileName);
                    return TasqueResultEnum.Sucesso;
                }
                return TasqueResultEnum.Falhou;
            }
            finally
            {
                // The handle is closed in every case, so the check itself never leaves the file
                // locked. Exceptions other than IOException, such as UnauthorizedAccessException,
                // still leave the method after this runs.
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return TasqueResultEnum.Sucesso;
        }
    }
}
