/*
 * Builds a fresh list of copy tasks on each run, with one CopyFileTasque for each top-level file
 * in the update folder, targeting the installation folder. Files whose names appear in a static
 * ignore set are skipped. The static constructor fills that set once, and the set is shared by
 * every instance of the class. Names are stored and looked up upper-cased, so matching ignores
 * case.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ActualizadorGis
{
    public class CopiarComponentesParaProgramFilesTasqueList : TasqueListGenerica
    {
        static CopiarComponentesParaProgramFilesTasqueList()
        {
            // A static constructor runs once, before the class is first used. Each name may appear
            // only once, because the Add below throws on a repeat.
            AddToIgnoredFiles("CLIENTE.DBF");
            AddToIgnoredFiles("GWCFG");
            AddToIgnoredFiles("GWActualizaPermissoes.exe");
            AddToIgnoredFiles("CarregaNovasPermissoes.txt");
            AddToIgnoredFiles("ActualizaPermissoes.txt");
            AddToIgnoredFiles("GISFERes.dll");
            AddToIgnoredFiles("GISFEResImg.dll");
			AddToIgnoredFiles("GISFE.exe");
        }

        public CopiarComponentesParaProgramFilesTasqueList()
            :base("Copiar componentes para a pasta onde o GIS está instalado (Program Files).")
        {
            
        }

        #region IgnoredFiles
        /// <summary>
        /// The dictionary serves only as a set of upper-cased file names. Its values are always
        /// null.
        /// </summary>
        private static readonly Dictionary<string, object> _ignoredFiles = new Dictionary<string,object>();
        private static Dictionary<string, object> IgnoredFiles{
            get { return _ignoredFiles; }            
        }

        private static void AddToIgnoredFiles(string filename)
        {
            // Dictionary.Add throws ArgumentException when the upper-cased name is already
            // present.
            _ignoredFiles.Add(filename.ToUpper(), null);
        }

        private static bool CheckIfFileShouldBeIgnored(string filename)
        {
            // For example, "gisfe.EXE" becomes "GISFE.EXE" and matches the entry added for
            // "GISFE.exe".
            return _ignoredFiles.ContainsKey(filename.ToUpper());
        }

        #endregion

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            // Clear runs first so that tasks added by an earlier run don't pile up alongside the
            // new ones.
            Clear();

            // Both values are cast to string, so a property value of another type raises
            // InvalidCastException.
            string pastaActualizar = (string)executionInfo.GetPropertyValue(HardCodedInfo.PastaActualizar);
            string programFilesPath = (string)executionInfo.GetPropertyValue(HardCodedInfo.PastaInstalacao);
            // Only files directly in the update folder are considered. Subfolders are not copied
            // by this list.
            foreach (string file in Directory.GetFiles(pastaActualizar))
            {
                if (!CheckIfFileShouldBeIgnored(Path.GetFileName(file)))
                {
                    AddTasque(new CopyFileTasque(file, programFilesPath, true));
                }
            }
        }
    }
}
