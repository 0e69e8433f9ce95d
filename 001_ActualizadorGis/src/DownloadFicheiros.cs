/*
 * Builds the download phase: one list empties PastaDownload and then fetches the binaries package,
 * the report packages, the database scripts and the permission packages. Every file is saved in
 * PastaDownload under its NomeDoFicheiro, which is the path the unzip steps use for packages
 * marked OnLine. The list classes rebuild their children from executionInfo properties in
 * DefinirParametrosAntesDeExecutar, clearing any left from a previous preparation first.
 */
using System.Collections.Generic;

namespace ActualizadorGis
{
    public class DownloadFicheirosTasqueList : TasqueListGenerica
    {
        public DownloadFicheirosTasqueList()
            : base("Download de ficheiros.")
        {
            // Clearing is added ahead of the downloads that write into the same folder.
            AddTasque(new LimparPastaDownloadTasque());
            AddTasque(new DownloadBinariosTasque());
            AddTasque(new DownloadZipsRptsTasque());
            AddTasque(new DownloadScriptsBDTasque());
            AddTasque(new DownloadZipsPermissoesTasque());
        }

        
    }

    public class LimparPastaDownloadTasque : TasqueBase
    {
        public LimparPastaDownloadTasque()
        {
            
        }

        public override string ToString()
        {
            return string.Format("Limpar pasta download {0}.",HardCodedInfo.PastaDownload);
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            // Testar restores nothing. It reports Sucesso and leaves the folder as it is.
            if (executionMode == TasqueExecutionModeEnum.Testar) return TasqueResultEnum.Sucesso;
            // There is no try/catch, so an exception from LimparFolder leaves the method instead
            // of becoming Falhou.
            FileHelper.LimparFolder(HardCodedInfo.PastaDownload);
            return TasqueResultEnum.Sucesso;
        }
    }

    /// <summary>
    /// Downloads the binaries package described by property 17, taking the source from its
    /// UrlFicheiro.
    /// </summary>
    public class DownloadBinariosTasque : DownloadFileTasque
    {
        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            var cfg = (ComponentesZip)executionInfo.GetPropertyValue(17);
            Url = cfg.UrlFicheiro;
            // The saved name is NomeDoFicheiro, which matches the path UnzipFicheiroBinariosTasque
            // builds for OnLine packages.
            PathDestino = System.IO.Path.Combine(HardCodedInfo.PastaDownload,cfg.NomeDoFicheiro);

        }
    }

    public class DownloadZipsRptsTasque : TasqueListGenerica
    {
        public DownloadZipsRptsTasque()
            : base("Descarregar ficheiros com relatórios.")
        {
        }

        /// <summary>
        /// No version ordering is done here. One DownloadFileTasque is queued per package, in list
        /// order, always with UrlFicheiro as the source whether or not OnLine is set.
        /// </summary>
        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            Clear();
            // A null list throws in the foreach, and an empty list leaves the step with no
            // children.
            var itensRpts = (List<ComponentesZip>)executionInfo.GetPropertyValue(20);
            foreach (var item in itensRpts)
            {
                AddTasque(new DownloadFileTasque(item.UrlFicheiro,
                    System.IO.Path.Combine(HardCodedInfo.PastaDownload,item.NomeDoFicheiro)));
            }
        }
    }

    public class DownloadScriptsBDTasque : TasqueListGenerica
    {
        public DownloadScriptsBDTasque()
            : base("Descarregar scripts.")
        {
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            Clear();
            var scripts = (List<ScriptBD>)executionInfo.GetPropertyValue(19);
            // Every script is queued whatever its extension, so non-zip scripts reach
            // PastaDownload too.
            foreach (var item in scripts)
            {
                AddTasque(new DownloadFileTasque(item.UrlFicheiro,
                    System.IO.Path.Combine(HardCodedInfo.PastaDownload,item.NomeDoFicheiro)));
            }
        }
    }

    public class DownloadZipsPermissoesTasque : TasqueListGenerica
    {
        public DownloadZipsPermissoesTasque()
            : base("Descarregar ficheiros com permissões.")
        {
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            Clear();
            // This is the same property 21 list that UnzipFicheirosPermissoesTasqueList unpacks.
            var itensPermissoes = (List<ComponentesZip>)executionInfo.GetPropertyValue(21);
            foreach (var item in itensPermissoes)
            {
                AddTasque(new DownloadFileTasque(item.UrlFicheiro,
                    System.IO.Path.Combine(HardCodedInfo.PastaDownload,item.NomeDoFicheiro)));
            }
        }
    }

    public class DownloadZipsManuaisTasque : TasqueListGenerica
    {
        public DownloadZipsManuaisTasque()
            : base("Descarregar ficheiros com manuais.")
        {
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            Clear();
            // Property 22 is the list that UnzipFicheirosManuaisTasqueList unpacks into
            // PastaTemp\MANUAIS.
            var itensman = (List<ComponentesZip>)executionInfo.GetPropertyValue(22);
            foreach (var item in itensman)
            {
                AddTasque(new DownloadFileTasque(item.UrlFicheiro,
                    System.IO.Path.Combine(HardCodedInfo.PastaDownload, item.NomeDoFicheiro)));
            }
        }
    }
}
