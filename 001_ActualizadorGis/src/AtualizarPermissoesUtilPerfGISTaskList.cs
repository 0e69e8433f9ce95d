/*
 * Finds permission text files left in the temporary permissions folder and groups them by the
 * PERMISSOES folder they sit in. For every carteira row it queues one
 * AtualizarPermissoesUtilPerfGISTask per file, each running the GWActualizaPermissoes.exe found
 * beside the files. The list is cleared first and filled only in Executar mode, so in other modes
 * it stays empty. ExecutarTasque runs the queued tasks only when PrecisaExecutar was set;
 * otherwise it logs that nothing is needed and still returns Sucesso.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.IO;
using GWCommonNET;

namespace ActualizadorGis
{
    public class AtualizarPermissoesUtilPerfGISTaskList : TasqueListGenerica
    {
        private bool _precisaExecutar;
        /// <summary>
        /// Captures as versao the part of the path from the first separator followed by PERMISSOES
        /// up to the folder holding the file, and requires the path to end with one of the two
        /// exact file names. For example, "C:\T\PERMISSOES_10\ActualizaPermissoes.txt" gives
        /// "PERMISSOES_10". Files found by the wider search patterns that have other names fail the
        /// match and are skipped.
        /// </summary>
        internal static readonly Regex rgPermVersionExtractor =
            new Regex(
                @"[\\/](?<versao>PERMISSOES.+?)[\\/](?:(?:ActualizaPermissoes\.txt)|(?:CarregaNovasPermissoes\.txt))$",
                RegexOptions.Compiled
                | RegexOptions.Singleline
                | RegexOptions.IgnoreCase
            );


        public AtualizarPermissoesUtilPerfGISTaskList()
            : base("Atualizar as permissões dos utilizadores/perfis.")
	    {
	    }

        private bool PrecisaExecutar { get { return _precisaExecutar; } set { _precisaExecutar = value; } }

	    protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
	    {
            // Emptied on every call so a repeated preparation does not queue the same tasks twice.
            this.Clear();

            if (executionMode == TasqueExecutionModeEnum.Executar)
            {
                // Sorted by folder name with its numbers compared by value, so tools run from the
                // oldest version up, for example PERMISSOES_9 before PERMISSOES_10.
                SortedDictionary<string, PermissionFilePair> pairs = new SortedDictionary<string, PermissionFilePair>(Comparer<string>.Create((a, b) =>
                    string.CompareOrdinal(Regex.Replace(a, @"\d+", d => d.Value.PadLeft(10, '0')), Regex.Replace(b, @"\d+", d => d.Value.PadLeft(10, '0')))));
                // The pattern is "CarregaNovasPermissoes*.txt", searched in all subfolders.
                foreach (string permFileCarrega in Directory.GetFiles(HardCodedInfo.PastaTempGISPermissoes, PermissionFilePair.CARREGAPERMISSOES_FILENAME_LIST, SearchOption.AllDirectories))
                {
                    Match m = rgPermVersionExtractor.Match(permFileCarrega);
                    if (m.Success)
                    {
                        string v = m.Groups["versao"].Value;
                        // There is one pair per version key; when a key repeats, the later path
                        // overwrites the earlier one.
                        if (!pairs.ContainsKey(v))
                        {
                            PermissionFilePair pair = new PermissionFilePair();
                            pair.CarregaNovasPermissoesFilePath = permFileCarrega;
                            pairs.Add(v, pair);
                        }
                        else
                        {
                            pairs[v].CarregaNovasPermissoesFilePath = permFileCarrega;
                        }
                    }
                }
                // Same grouping for "ActualizaPermissoes*.txt", filling the other slot of an
                // existing pair when the version already has a Carrega file.
                foreach (string permFileActualiza in Directory.GetFiles(HardCodedInfo.PastaTempGISPermissoes, PermissionFilePair.ACTUALIZAPERMISSOES_FILENAME_LIST, SearchOption.AllDirectories))
                {
                    Match m = rgPermVersionExtractor.Match(permFileActualiza);
                    if (m.Success)
                    {
                        string v = m.Groups["versao"].Value;
                        if (!pairs.ContainsKey(v))
                        {
                            PermissionFilePair pair = new PermissionFilePair();
                            pair.ActualizaPermissoesFilePath = permFileActualiza;
                            pairs.Add(v, pair);
                        }
                        else
                        {
                            pairs[v].ActualizaPermissoesFilePath = permFileActualiza;
                        }
                    }
                }

                if (pairs.Count > 0)
                {
                    // The carteiras table is read only when there is something to queue.
                    DataTable tblCarteiras = (DataTable)executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.Carteiras);

                    foreach (DataRow carteira in tblCarteiras.Rows)
                    {
                        // Tasks are ordered by carteira first, then by version in sorted order, so
                        // every version is queued for one carteira before the next carteira
                        // starts.
                        foreach (var pair in pairs)
                        {
                            string pathEXE = pair.Value.GWActualizaPermissoesFilePath;
                            // A version whose executable is not present beside its files queues
                            // nothing and leaves no log entry.
                            if (!String.IsNullOrEmpty(pathEXE) && File.Exists(pathEXE))
                            {
                                if (!String.IsNullOrEmpty(pair.Value.CarregaNovasPermissoesFilePath))
                                {
                                    // Within one version the Carrega file is queued before the
                                    // Actualiza file.
                                    AddTasque(new AtualizarPermissoesUtilPerfGISTask(carteira, pathEXE, pair.Value.CarregaNovasPermissoesFilePath));
                                }
                                if (!String.IsNullOrEmpty(pair.Value.ActualizaPermissoesFilePath))
                                {
                                    AddTasque(new AtualizarPermissoesUtilPerfGISTask(carteira, pathEXE, pair.Value.ActualizaPermissoesFilePath));
                                }
                            }
                        }
                    }
                }
            }

            // Marks that ExecutarTasque must run the queued tasks; an empty list leaves the flag
            // as it was.
            if (this.Count > 0)
                this.PrecisaExecutar = true;
            
	    }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            if (this.PrecisaExecutar)
            {
                return base.ExecutarTasque(executionInfo, executionMode, out log);
            }
            else
            {
                if (executionMode == TasqueExecutionModeEnum.Executar)
                {
                    // ComponentesZip may be null, in which case the version part of the message is
                    // left empty.
                    ComponentesZip cmpZips = (ComponentesZip)executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.VersaoAInstalar);
                    // Still reports Sucesso, so having nothing to apply is not treated as a
                    // failure.
                    log = String.Format("GWActualizaPermissoes não necessita ser executado nesta versão {0}.", cmpZips == null ? "" : cmpZips.Versao.ToString());
                }
            }
            return TasqueResultEnum.Sucesso;
        }



        /// <summary>
        /// Holds, for one version folder, the paths of its Carrega and Actualiza text files; either
        /// may stay null.
        /// </summary>
        private class PermissionFilePair
        {
            private string _CarregaNovasPermissoesFilePath;
            private string _ActualizaPermissoesFilePath;

            internal static readonly string GWACTUALIZAPERMISSOES_FILENAME = "GWActualizaPermissoes.exe";
            internal static readonly string ACTUALIZAPERMISSOES_FILENAME = "ActualizaPermissoes.txt";
            /// <summary>
            /// Replace(".", "*.") inserts a wildcard before the extension, turning
            /// "ActualizaPermissoes.txt" into "ActualizaPermissoes*.txt" for Directory.GetFiles.
            /// </summary>
            internal static readonly string ACTUALIZAPERMISSOES_FILENAME_LIST = ACTUALIZAPERMISSOES_FILENAME.Replace(".", "*.");
            internal static readonly string CARREGAPERMISSOES_FILENAME = "CarregaNovasPermissoes.txt";
            internal static readonly string CARREGAPERMISSOES_FILENAME_LIST = CARREGAPERMISSOES_FILENAME.Replace(".", "*.");
            
            public PermissionFilePair()
            {
            }

            public string CarregaNovasPermissoesFilePath
            {
                get
                {
                    return _CarregaNovasPermissoesFilePath;
                }
                set
                {
                    _CarregaNovasPermissoesFilePath = value;
                }
            }
            public string ActualizaPermissoesFilePath
            {
                get
                {
                    return _ActualizaPermissoesFilePath;
                }
                set
                {
                    _ActualizaPermissoesFilePath = value;
                }
            }

            /// <summary>
            /// Takes the folder of the Carrega file, or of the Actualiza file when there is no
            /// Carrega file, and puts the executable name in it. For example,
            /// "C:\T\PERMISSOES_10\CarregaNovasPermissoes.txt" gives
            /// "C:\T\PERMISSOES_10\GWActualizaPermissoes.exe". With neither path set it returns an
            /// empty string.
            /// </summary>
            public string GWActualizaPermissoesFilePath
            {
                get
                {
                    string basePath = String.Empty;
                    if (!String.IsNullOrEmpty(this.CarregaNovasPermissoesFilePath))
                    {
                        basePath = Path.GetDirectoryName(this.CarregaNovasPermissoesFilePath);
                    }
                    else if (!String.IsNullOrEmpty(this.ActualizaPermissoesFilePath))
                    {
                        basePath = Path.GetDirectoryName(this.ActualizaPermissoesFilePath);
                    }
                    if (!String.IsNullOrEmpty(basePath))
                    {
                        return Path.Combine(basePath, PermissionFilePair.GWACTUALIZAPERMISSOES_FILENAME);
                    }
                    return "";
                }
            }

        }
    }

}
