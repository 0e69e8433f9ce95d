/*
 * For each .sql file in the zip's unpacked folder, picks a target database by file name. Files
 * ending _FE.sql go to the FE database set in the execution info, _GDOC.sql files to the
 * carteira's document database, and all others to its main database. FE files are shared across
 * carteiras: a static map keyed by file name lets each one run, or be replaced by a warning, only
 * once until ResetBDFETratada clears it. FE credentials fall back to the main database login when
 * either FE value is empty, and every connection is built with pooling off.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Data;
using System.IO;

namespace ActualizadorGis
{
    /// <summary>
    /// Builds the scripts of one packaged database zip for one client row (carteira). In Testar mode
    /// it only tests the FE connection; in Executar it queues one script task per .sql file found
    /// in the unzipped folder.
    /// </summary>
    public class RunScriptBDZipTasqueLista: TasqueListGenerica
    {
        private ScriptBD _scriptBD;
        private DataRow _carteira;

        /// <summary>
        /// Not anchored, so it matches any path containing some text followed by "_FE.sql",
        /// case-insensitively; it is checked before _rgGDOC.
        /// </summary>
        private readonly Regex _rgFE = new Regex(
            ".+_FE\\.sql",
            RegexOptions.CultureInvariant
            | RegexOptions.Compiled
            | RegexOptions.Singleline
            | RegexOptions.IgnoreCase
        );
        private readonly Regex _rgGDOC = new Regex(
            ".+_GDOC\\.sql",
            RegexOptions.CultureInvariant
            | RegexOptions.Compiled
            | RegexOptions.Singleline
            | RegexOptions.IgnoreCase
        );

        /// <summary>
        /// Static, so it is shared by every instance and every carteira in the process; a true
        /// value means that name is already handled.
        /// </summary>
        private static Dictionary<string, bool> BDFETratada = new Dictionary<string, bool>();

        /// <summary>
        /// Clears the handled marks so FE scripts and the FE connection test can be queued again.
        /// </summary>
        public static void ResetBDFETratada()
        {
            BDFETratada.Clear();
        }

        /// <summary>
        /// The description uses the trimmed carteira name and the zip file name.
        /// </summary>
        public RunScriptBDZipTasqueLista(ScriptBD script, DataRow carteira)
            : base (String.Format("Actualizar da carteira {0} «{1}».", carteira["nome"].ToString().Trim(), script.NomeDoFicheiro))
        {
            _scriptBD = script;
            _carteira = carteira;
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            this.Clear();
            if (executionMode == TasqueExecutionModeEnum.Testar)
            {
                // Only when UpdateFE is set and this zip's name has not yet been marked as
                // handled. The key is the zip name here but the .sql name in Executar, so marks
                // made there do not suppress this test.
                if ((!BDFETratada.ContainsKey(Path.GetFileName(_scriptBD.NomeDoFicheiro))
                    ||
                    !BDFETratada[Path.GetFileName(_scriptBD.NomeDoFicheiro)])
                    &&
                    ((bool)executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.FEBDPodeCorrerTask))
                )
                {
                    // When either the FE user or the FE password is empty, both are replaced by
                    // the main database login.
                    string userOSAutenticacao = executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.FEBDUser).ToString();
                    string passwordOSAutenticacao = executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.FEBDUserPW).ToString();
                    if (String.IsNullOrEmpty(userOSAutenticacao) || String.IsNullOrEmpty(passwordOSAutenticacao))
                    {
                        userOSAutenticacao = executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.UtilizadorBD).ToString();
                        passwordOSAutenticacao = executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PassUtilBD).ToString();
                    }

                    GWCommonNET.SqlConnInfo connInfo;
                    connInfo = new GWCommonNET.SqlConnInfo(
                        executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.FEBDServer).ToString(),
                        executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.FEBDName).ToString(),
                        userOSAutenticacao,
                        passwordOSAutenticacao
                    );
                    connInfo.Pooling = false;
                    // A single SELECT NULL only checks that the FE database accepts the
                    // connection. It is added with true as the second argument, as FE scripts are
                    // in Executar.
                    this.AddTasque(new ExecuteSQLQueryTasque("SELECT NULL", connInfo, String.Format("Testar FE «{0}»", _scriptBD.NomeDoFicheiro)), true);
                }
            }
            else if (executionMode == TasqueExecutionModeEnum.Executar)
            {
                // The unpacked folder is the temporary folder plus the zip name without its
                // extension, e.g. "Upd_11.zip" gives "<temp>\Upd_11"; only its top level is
                // searched.
                string folderZip = Path.Combine(HardCodedInfo.PastaTemp, Path.GetFileNameWithoutExtension(_scriptBD.NomeDoFicheiro));
                List<string> scripts = new List<string>(Directory.GetFiles(folderZip, "*.sql", SearchOption.TopDirectoryOnly));
                // Scripts are queued in the order of their upper-cased names, so "01_a.sql" comes
                // before "02_B.sql" whatever their case.
                scripts.Sort(delegate(string s1, string s2) { return s1.ToUpperInvariant().CompareTo(s2.ToUpperInvariant()); });
                foreach (string scriptPath in scripts)
                {
                    ITasque candidate = null;
                    bool lIsTasqueToInsertBeforeCurrentTasqueBeingExecuted = false;
                    // Each script keeps the version range of the zip it came from.
                    ScriptBD scriptFicheiro = new ScriptBD(Path.GetFileName(scriptPath), folderZip, _scriptBD.VersaoOrigem, _scriptBD.VersaoDestino);
                    if (_rgFE.IsMatch(scriptPath))
                    {
                        // Checked per file name, so the same FE script found in later zips or for
                        // later carteiras is not queued again.
                        if (!BDFETratada.ContainsKey(Path.GetFileName(scriptPath))
                            || !BDFETratada[Path.GetFileName(scriptPath)])
                        {
                            if ((bool)executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.FEBDPodeCorrerTask))
                            {
                                string userOSAutenticacao = executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.FEBDUser).ToString();
                                string passwordOSAutenticacao = executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.FEBDUserPW).ToString();
                                if (String.IsNullOrEmpty(userOSAutenticacao) || String.IsNullOrEmpty(passwordOSAutenticacao))
                                {
                                    userOSAutenticacao = executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.UtilizadorBD).ToString();
                                    passwordOSAutenticacao = executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PassUtilBD).ToString();
                                }

                                GWCommonNET.SqlConnInfo connInfo;
                                connInfo = new GWCommonNET.SqlConnInfo(
                                    executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.FEBDServer).ToString(),
                                    executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.FEBDName).ToString(),
                                    userOSAutenticacao,
                                    passwordOSAutenticacao
                                );
                                connInfo.Pooling = false;
                                // The FE and GDOC tasks pass false as a third argument, while main
                                // database scripts use the two-argument constructor.
                                candidate = new RunScriptBDTasque(scriptFicheiro, connInfo, false);
                                // Only FE script tasks are added with this flag set.
                                lIsTasqueToInsertBeforeCurrentTasqueBeingExecuted = true;
                            }
                            else
                            {
                                // When FE tasks may not run, a warning task named after the script
                                // is queued instead; its text carries the ACTGISAVISO markers.
                                candidate = new AvisoTasque(Path.GetFileName(scriptPath), "[ACTGISAVISO_INI]Não foi possivel encontrar o FE para atualizar o mesmo, deverá ser atualizado de forma manual.[ACTGISAVISO_FIM]");
                            }
                            // Marked in both branches, so the warning is also given only once per
                            // file name.
                            BDFETratada[Path.GetFileName(scriptPath)] = true;
                        }
                    }
                    else if (_rgGDOC.IsMatch(scriptPath))
                    {
                        // Convert.ToString gives an empty string for DBNull, so a row without a
                        // document server or database skips GDOC scripts with no log entry.
                        if (!String.IsNullOrEmpty(Convert.ToString(_carteira["servidor_doc"]))
                            && !String.IsNullOrEmpty(Convert.ToString(_carteira["bd_doc"])))
                        {
                            GWCommonNET.SqlConnInfo connInfo;
                            connInfo = new GWCommonNET.SqlConnInfo(
                                _carteira["servidor_doc"].ToString(),
                                _carteira["bd_doc"].ToString(),
                                executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(),
                                executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PassUtilBD).ToString()
                            );
                            connInfo.Pooling = false;
                            candidate = new RunScriptBDTasque(scriptFicheiro, connInfo, false);
                        }
                    }
                    else
                    {
                        // Main database scripts are queued one per file, for every carteira.
                        GWCommonNET.SqlConnInfo connInfo;
                        connInfo = new GWCommonNET.SqlConnInfo(
                            _carteira["servidor"].ToString(),
                            _carteira["bd"].ToString(),
                            executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(),
                            executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PassUtilBD).ToString()
                        );
                        connInfo.Pooling = false;
                        candidate = new RunScriptBDTasque(scriptFicheiro, connInfo);
                    }

                    // candidate stays null for an FE script that is already handled, or for a GDOC
                    // script with no target.
                    if (candidate != null)
                    {
                        AddTasque(candidate, lIsTasqueToInsertBeforeCurrentTasqueBeingExecuted);
                    }
                }
            }
        }
    }
}
