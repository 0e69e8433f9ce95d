/*
 * Builds the unpacking phase of an update: one list empties the temporary folder and then unzips
 * the database script packages, the binaries package, the report packages and the permission
 * packages. Sources are read from executionInfo properties inside
 * DefinirParametrosAntesDeExecutar, so each child unzip task is only created just before its list
 * runs. Packages marked OnLine are read from HardCodedInfo.PastaDownload, where the download phase
 * saves them, and the others are read from the location their UrlFicheiro gives. The list classes
 * first clear their children and then queue one unzip per package, ordered by a version-keyed
 * SortedList from oldest to newest.
 */
using System;
using System.Collections.Generic;

namespace ActualizadorGis
{
    public class DescomprimirFicheirosTasqueList : TasqueListGenerica
    {
        public DescomprimirFicheirosTasqueList()
            : base("Extracção de ficheiros para pasta temporária.")
        {
            // Emptying PastaTemp is added before the unzip steps that write into it: binaries and
            // reports go straight into PastaTemp, and scripts go into subfolders of it.
            AddTasque(new LimparPastaTemporariaTasque());
            AddTasque(new UnzipFicheirosScriptsBDTasqueList());
            AddTasque(new UnzipFicheiroBinariosTasque());
            AddTasque(new UnzipFicheirosRptsTasqueList());
            AddTasque(new UnzipFicheirosPermissoesTasqueList());
        }
    }

    public class LimparPastaTemporariaTasque : TasqueBase
    {
        public LimparPastaTemporariaTasque()
        {

        }

        public override string ToString()
        {
            return string.Format("Limpar pasta temporária {0}.",HardCodedInfo.PastaTemp);
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            // Testar only reports Ok. Whatever was cleared is not brought back.
            if (executionMode == TasqueExecutionModeEnum.Testar) return TasqueResultEnum.Sucesso;
            // There is no try/catch here, so an exception from LimparFolder leaves this method
            // instead of being turned into Falhou.
            FileHelper.LimparFolder(HardCodedInfo.PastaTemp);
            return TasqueResultEnum.Sucesso;
        }
    }

    /// <summary>
    /// Adds one thing to UnzipFileTasque: in Testar mode extraction is skipped entirely. The
    /// constructors only forward their arguments, including dropChecksumFile, to the base.
    /// </summary>
    public class UnzipFileSemPrepararTasque : UnzipFileTasque
    {
        public UnzipFileSemPrepararTasque()
        {
            
        }

        public UnzipFileSemPrepararTasque(string ficheiro, string pastaDestino)
            : base(ficheiro, pastaDestino)
        {
        }

        public UnzipFileSemPrepararTasque(string ficheiro, string pastaDestino, string propertyListaFicheiros)
            : base(ficheiro, pastaDestino, propertyListaFicheiros) 
        {
        }

        public UnzipFileSemPrepararTasque(string ficheiro, string pastaDestino, bool dropChecksumFile)
            : base(ficheiro, pastaDestino, dropChecksumFile)
        {
        }

        public UnzipFileSemPrepararTasque(string ficheiro, string pastaDestino, string propertyListaFicheiros, bool dropChecksumFile)
            : base(ficheiro, pastaDestino, propertyListaFicheiros, dropChecksumFile)
        {
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            // In Testar this returns Sucesso without calling the base, so files already extracted
            // stay where they are.
            if (executionMode == TasqueExecutionModeEnum.Testar) return TasqueResultEnum.Sucesso;
            return base.ExecutarTasque(executionInfo, executionMode, out log);
        }
    }

    /// <summary>
    /// Unzips the binaries package straight into PastaTemp. The target is fixed in the constructor,
    /// but Ficheiro is only known at run time, so it is set during preparation.
    /// </summary>
    public class UnzipFicheiroBinariosTasque : UnzipFileSemPrepararTasque
    {
        public UnzipFicheiroBinariosTasque()
        {
            PastaDestino = HardCodedInfo.PastaTemp;
            PropertyListaFicheiros = "";
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            // Property 17 must hold a ComponentesZip. Any other type makes the cast throw
            // InvalidCastException, and null fails on the OnLine read that follows.
            var cfg = (ComponentesZip)executionInfo.GetPropertyValue(17);
            // For offline packages UrlFicheiro is used as the folder that holds the file. For
            // example, with UrlFicheiro C:\rep and NomeDoFicheiro bin.zip, Ficheiro becomes
            // C:\rep\bin.zip.
            var baseDir = cfg.OnLine ? HardCodedInfo.PastaDownload : cfg.UrlFicheiro;
            Ficheiro = System.IO.Path.Combine(baseDir,cfg.NomeDoFicheiro);

            
        }
    }

    public class UnzipFicheirosRptsTasqueList : TasqueListGenerica
    {
        public UnzipFicheirosRptsTasqueList()
            : base("Descomprimir ficheiros com relatórios.")
        {
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            // Clear drops the children from a previous preparation, so a package is not queued
            // twice when the list is prepared again.
            Clear();
            // Property 20 is cast to List<ComponentesZip>. A null list throws in the foreach, and
            // an empty list leaves this step with no children.
            var itensRpts = (List<ComponentesZip>)executionInfo.GetPropertyValue(20);
            //dois passos. 1- vai ordenar da versao mais antiga para a mais recente
            //2ª passo, vai meter as cópias
            var aux = new SortedList<VersaoGIS, ComponentesZip>();
            foreach (var item in itensRpts)
            {
                // SortedList.Add throws ArgumentException when two packages share the same Versao,
                // so versions must be unique within this list.
                aux.Add(item.Versao, item);
            }

            //copias
            foreach (var compRpts in aux.Values)
            {
                var baseDir = compRpts.OnLine ? HardCodedInfo.PastaDownload : compRpts.UrlFicheiro;
                AddTasque(
                    new UnzipFileSemPrepararTasque(System.IO.Path.Combine(baseDir,compRpts.NomeDoFicheiro), HardCodedInfo.PastaTemp));
            }
        }
    }

    public class UnzipFicheirosPermissoesTasqueList : TasqueListGenerica
    {
        public UnzipFicheirosPermissoesTasqueList()
            : base("Descomprimir ficheiros permissões a carregar/atualizar.")
        {
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            Clear();
            // Property 21 is the same list that DownloadZipsPermissoesTasque fetches into
            // PastaDownload.
            var itensPermissoes = (List<ComponentesZip>)executionInfo.GetPropertyValue(21);
            //dois passos. 1- vai ordenar da versao mais antiga para a mais recente
            //2ª passo, vai meter as cópias
            var aux = new SortedList<VersaoGIS, ComponentesZip>();
            foreach (var item in itensPermissoes)
            {
                // A duplicate Versao throws here, just as in the report list.
                aux.Add(item.Versao, item);
            }

            //copias
            foreach (var compPermissoes in aux.Values)
            {
                var baseDir = compPermissoes.OnLine ? HardCodedInfo.PastaDownload : compPermissoes.UrlFicheiro;
                // Each package gets its own folder named after the zip without its extension. For
                // example, perm_2.zip unpacks into PastaTempGISPermissoes\perm_2.
                AddTasque(
                    new UnzipFileSemPrepararTasque(System.IO.Path.Combine(baseDir, compPermissoes.NomeDoFicheiro),
                            System.IO.Path.Combine(HardCodedInfo.PastaTempGISPermissoes, System.IO.Path.GetFileNameWithoutExtension(compPermissoes.NomeDoFicheiro))));
            }
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            // The permissions folder is deleted recursively, and only in Executar. If the delete
            // fails, the step ends with Falhou and the exception message as its log, before anything
            // is unpacked.
            if (executionMode == TasqueExecutionModeEnum.Executar)
            {
                //vai limpar antes de unzip ficheiros
                try
                {
                    // Checking Exists first keeps a missing folder from counting as a failure.
                    if (System.IO.Directory.Exists(HardCodedInfo.PastaTempGISPermissoes))
                    {
                        System.IO.Directory.Delete(HardCodedInfo.PastaTempGISPermissoes, true);
                    }
                }
                catch (Exception ex)
                {
                    log = ex.Message;
                    return TasqueResultEnum.Falhou;
                }
                
            }
            // Reached in Testar mode and after a successful delete. Control passes to the base
            // list's ExecutarTasque.
            return base.ExecutarTasque (executionInfo, executionMode, out log);
        }
    }

    public class UnzipFicheirosScriptsBDTasqueList : TasqueListGenerica
    {
        public UnzipFicheirosScriptsBDTasqueList()
            : base("Descomprimir ficheiros dos script BD.")
        {
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            Clear();
            // Property 19 is cast to List<ScriptBD>. Items are keyed by VersaoOrigem, not Versao.
            var scripts = (List<ScriptBD>)executionInfo.GetPropertyValue(19);
            //dois passos. 1- vai ordenar da versao mais antiga para a mais recente
            //2ª passo, vai meter as cópias
            var aux = new SortedList<VersaoGIS, ScriptBD>();
            foreach (var item in scripts)
            {
                // Only names ending in .zip, in any letter case, are unpacked. Other scripts are
                // downloaded but never queued here.
                if (item.NomeDoFicheiro.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Two zip scripts with the same VersaoOrigem make Add throw ArgumentException.
                    aux.Add(item.VersaoOrigem, item);
                }
                
            }

            //copias
            foreach (var script in aux.Values)
            {
                // Unlike the component packages, UrlFicheiro of an offline script is treated as
                // the file path itself, and only its folder is kept. For example, C:\rep\s1.zip
                // gives C:\rep, which is then joined with NomeDoFicheiro.
                var baseDir = script.OnLine ? HardCodedInfo.PastaDownload : System.IO.Path.GetDirectoryName(script.UrlFicheiro);
                // Each script zip unpacks into PastaTemp under its name without the extension. For
                // example, s1.zip goes to PastaTemp\s1.
                AddTasque(
                    new UnzipFileSemPrepararTasque(System.IO.Path.Combine(baseDir, script.NomeDoFicheiro),
                            System.IO.Path.Combine(HardCodedInfo.PastaTemp, System.IO.Path.GetFileNameWithoutExtension(script.NomeDoFicheiro))));
            }
        }
    }

    /// <summary>
    /// Unzips the manual packages, oldest version first, into the single folder PastaTemp\MANUAIS.
    /// </summary>
    public class UnzipFicheirosManuaisTasqueList : TasqueListGenerica
    {
        public UnzipFicheirosManuaisTasqueList()
            : base("Descomprimir ficheiros com manuais.")
        {
            
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            Clear();
            var itensman = (List<ComponentesZip>)executionInfo.GetPropertyValue(22);
            //dois passos. 1- vai ordenar da versao mais antiga para a mais recente
            //2ª passo, vai meter as cópias
            var aux = new SortedList<VersaoGIS, ComponentesZip>();
            foreach (var item in itensman)
            {
                aux.Add(item.Versao, item);
            }
            //ensurar que as pastas de manuais são removidas
            var finalPath = System.IO.Path.Combine(HardCodedInfo.PastaTemp, "MANUAIS");
            // This delete runs during preparation in every mode. Any exception is swallowed,
            // including the one raised when the folder does not exist yet.
            try
            {
                System.IO.Directory.Delete(finalPath, true);
            }
            catch (Exception) { }
            //copias
            foreach (var compManuais in aux.Values)
            {
                var baseDir = compManuais.OnLine ? HardCodedInfo.PastaDownload : compManuais.UrlFicheiro;
                // All manual packages share one target folder, and dropChecksumFile true is passed
                // on to UnzipFileTasque.
                AddTasque(
                    new UnzipFileSemPrepararTasque(System.IO.Path.Combine(baseDir, compManuais.NomeDoFicheiro), finalPath, dropChecksumFile:true));
            }
        }
    }
}
