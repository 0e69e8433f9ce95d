/*
 * Rewrites one GISUPD batch file by applying the regex replacements whose version range includes
 * the version being installed. Executar streams the file line by line into a ".new" copy, keeping
 * CRC32 checksums of the original and of the replaced lines. Only when the checksums differ is the
 * original swapped for the copy with File.Replace, which keeps a ".bak" backup; a read-only
 * attribute is cleared around the swap and set back afterwards. Testar returns NaoExecutado, and a
 * leftover ".new" file is deleted after the swap step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Checksums;

namespace ActualizadorGis
{
    public class UpdateServerBATTask : TasqueBase
    {
        private readonly string _batchfile;

        /// <summary>
        /// One rewrite rule; both version bounds are inclusive, and a null bound leaves that side
        /// open.
        /// </summary>
        protected class BATReplaceInfo
        {
            public Regex FindRegex { get; set; }
            public string ReplaceText { get; set; }
            public VersaoGIS DesdeAVersao { get; set; }
            public VersaoGIS AteAVersao { get; set; }

            public bool IsApplyable(VersaoGIS versaoAInstalar)
            {
                if (DesdeAVersao == null && AteAVersao == null)
                {
                    return true;
                }
                if (DesdeAVersao != null && AteAVersao != null
                    &&  versaoAInstalar.CompareTo(DesdeAVersao) >= 0
                    && versaoAInstalar.CompareTo(AteAVersao) <= 0
                )
                {
                    return true;
                }
                if (DesdeAVersao != null && AteAVersao == null 
                    && versaoAInstalar.CompareTo(DesdeAVersao) >= 0 )
                {
                    return true;
                }
                if (DesdeAVersao == null && AteAVersao != null
                    && versaoAInstalar.CompareTo(AteAVersao) <= 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Built once in the static constructor and shared by every instance.
        /// </summary>
        protected static List<BATReplaceInfo> TAGs { get; set; }
        /// <summary>
        /// Keeps the list order, which is the order in which replacements are applied to each line.
        /// </summary>
        protected static List<BATReplaceInfo> GetApplyableTAGs(VersaoGIS versaoAInstalar)
        {
            List<BATReplaceInfo> bri = new List<BATReplaceInfo>();
            foreach (BATReplaceInfo batReplaceInfo in TAGs)
            {
                if (batReplaceInfo.IsApplyable(versaoAInstalar))
                {
                    bri.Add(batReplaceInfo);
                }
            }
            return bri;
        }

        static UpdateServerBATTask()
        {
            TAGs = new List<BATReplaceInfo>();
            TAGs.Add(
                new BATReplaceInfo()
                {
                    FindRegex = new Regex(@"(.*x?copy.*)GWConceito\.txt(.*)", RegexOptions.IgnoreCase),
                    ReplaceText = "$1GWConceito*.txt$2",
                    DesdeAVersao = new VersaoGIS("11.0.0.1")
                }
            );
        }

        public UpdateServerBATTask(string batchfile)
            : base(string.Format("Atualizar o ficheiro BAT «{0}».", batchfile))
        {
            _batchfile = batchfile;
        }

        /// <summary>
        /// Nothing to prepare; the file path comes from the constructor.
        /// </summary>
        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            switch (executionMode)
            {
                case TasqueExecutionModeEnum.Testar:
                    {
                        return TasqueResultEnum.NaoExecutado;
                    }
                case TasqueExecutionModeEnum.Executar:
                    {
                        // The version comes from the ComponentesZip stored as VersaoAInstalar.
                        List<BATReplaceInfo> applyableTAGs = UpdateServerBATTask.GetApplyableTAGs(((ComponentesZip)executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.VersaoAInstalar)).Versao);
                        // With no rule for this version, the file is not even read.
                        if (applyableTAGs.Count == 0)
                        {
                            log = "Nada aplicável ao BAT encontrado.";
                            return TasqueResultEnum.Sucesso;
                        }

                        // Both work files sit beside the batch file, e.g. "GISUPD1.bat" gets
                        // "GISUPD1.bat.bak" and "GISUPD1.bat.new".
                        string backupFile = Path.Combine(Path.GetDirectoryName(_batchfile), string.Format("{0}.bak", Path.GetFileName(_batchfile)));
                        string batchfilePatched = Path.Combine(Path.GetDirectoryName(_batchfile), string.Format("{0}.new", Path.GetFileName(_batchfile)));
                        bool lRequerBackup = false;
                        // The checksums cover line text without line breaks, so differing line
                        // endings alone never trigger a replacement.
                        Crc32 original = new Crc32(), changed = new Crc32();
                        using (StreamReader reader = new StreamReader(_batchfile, System.Text.Encoding.Default))
                        {
                            using (StreamWriter writer = new StreamWriter(batchfilePatched, false, System.Text.Encoding.Default))
                            {
                                string currentLine;
                                while ((currentLine = reader.ReadLine()) != null)
                                {
                                    original.Update(System.Text.Encoding.Default.GetBytes(currentLine));
                                    foreach (BATReplaceInfo batReplaceInfo in applyableTAGs)
                                    {
                                        currentLine = batReplaceInfo.FindRegex.Replace(currentLine, batReplaceInfo.ReplaceText);
                                    }
                                    changed.Update(System.Text.Encoding.Default.GetBytes(currentLine));

                                    // EndOfStream tells whether this is the last line, whose
                                    // trailing line break must be reproduced only if the source
                                    // had one.
                                    if (!reader.EndOfStream)
                                    {
                                        writer.WriteLine(currentLine);
                                    }
                                    else
                                    {
                                        bool lTerminaComNovaLinha = false;
                                        if (reader.BaseStream.CanSeek)
                                        {
                                            // Reads the file's last byte as a character; if it is
                                            // one of the characters of Environment.NewLine, the
                                            // last line is written with a line break.
                                            reader.BaseStream.Seek(-1, SeekOrigin.End);
                                            char c = (char)reader.Read();
                                            if (Environment.NewLine.IndexOf(c) > -1)
                                            {
                                                lTerminaComNovaLinha = true;
                                            }
                                        }
                                        if (!lTerminaComNovaLinha)
                                        {
                                            writer.Write(currentLine);
                                        }
                                        else
                                        {
                                            writer.WriteLine(currentLine);
                                        }
                                    }
                                }
                            }
                        }
                        // Equal checksums mean no rule changed any line, so the original is left
                        // untouched and the .new copy is discarded.
                        if (original.Value != changed.Value)
                        {
                            lRequerBackup = true;
                        }

                        bool lChangedReadOnly = false;
                        FileInfo fiOriginal = new FileInfo(_batchfile);
                        // The read-only flag is cleared only when the file will actually be
                        // replaced, and lChangedReadOnly records that it must be set back.
                        if (fiOriginal.IsReadOnly)
                        {
                            if (lRequerBackup)
                            {
                                lChangedReadOnly = true;
                                fiOriginal.IsReadOnly = false;
                            }
                        }

                        try
                        {
                            if (lRequerBackup)
                            {
                                // Moves the .new copy over the batch file and keeps the previous
                                // content as .bak; the true argument ignores metadata merge
                                // errors.
                                File.Replace(batchfilePatched, _batchfile, backupFile, true);
                            }
                            else
                            {
                                log = "Não houve necessidade do ficheiro ser atualizado.";
                            }
                        }
                        finally
                        {
                            // After a successful replace the .new file no longer exists; it
                            // remains only when no replacement was needed or the replace failed,
                            // and any delete error is ignored.
                            if (File.Exists(batchfilePatched))
                            {
                                try
                                {
                                    File.Delete(batchfilePatched);
                                }
                                catch (Exception) { ; }
                            }
                            if (lChangedReadOnly)
                            {
                                //Com base no if que baralhou a lChangedReadOnly 
                                // só pode estar a true se lRequer Backup for true.
                                if (lRequerBackup)
                                {
                                    fiOriginal.IsReadOnly = true;
                                }
                            }
                        }
                    }
                    break;
            }
            // Both Executar paths end with Sucesso; errors surface only as exceptions.
            return TasqueResultEnum.Sucesso;
        }


    }
}
