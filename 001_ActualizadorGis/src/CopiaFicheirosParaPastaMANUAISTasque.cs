/*
 * Copies the unpacked manuals from the temporary MANUAIS folder into a MANUAIS folder under the
 * server images folder, keeping the subfolder layout. A file is copied when it is missing at the
 * destination, or when a .sfv file beside the source gives a CRC32 that differs from the
 * destination file's. The .sfv files themselves are never copied. Testar returns NaoExecutado
 * without touching files, and Executar returns Sucesso with one log line per file.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksums;

namespace ActualizadorGis
{
    public class CopiaFicheirosParaPastaMANUAISTasque : TasqueBase
    {
        public const string NOME_PASTA_MANUAIS = "MANUAIS";
        /// <summary>
        /// Holds only the folder name until DefinirParametrosAntesDeExecutar replaces it with the
        /// full path, so ToString shows "MANUAIS" before preparation.
        /// </summary>
        private string dstFolderBase = CopiaFicheirosParaPastaMANUAISTasque.NOME_PASTA_MANUAIS;

        public override string ToString()
        {
            return String.Format("Copiar os manuais para a «pasta {0}»", dstFolderBase);
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            dstFolderBase = Path.Combine(executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PastaImagensServidor).ToString(), NOME_PASTA_MANUAIS);
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            if (executionMode == TasqueExecutionModeEnum.Testar)
            {
                return TasqueResultEnum.NaoExecutado;
            }
            log += Environment.NewLine;
            string pastaManuaisUnzip = Path.Combine(HardCodedInfo.PastaTemp, NOME_PASTA_MANUAIS);
            if (Directory.Exists(pastaManuaisUnzip))
            {
                foreach (string srcPath in Directory.GetFiles(pastaManuaisUnzip, "*", SearchOption.AllDirectories))
                {
                    if (!Path.GetExtension(srcPath).Equals(".sfv", StringComparison.OrdinalIgnoreCase))
                    {
                        // The checksum file is the full file name plus ".sfv", e.g. "guia.pdf.sfv"
                        // for "guia.pdf".
                        string srcPathSfv = srcPath + ".sfv";
                        // Mirrors the relative path, e.g. "<temp>\MANUAIS\a\guia.pdf" becomes
                        // "<images>\MANUAIS\a\guia.pdf".
                        string dstPath = srcPath.Replace(pastaManuaisUnzip, dstFolderBase);
                        string dstDirPath = Path.GetDirectoryName(dstPath);
                        if (!Directory.Exists(dstDirPath))
                        {
                            Directory.CreateDirectory(dstDirPath);
                        }

                        // lImplicaCopia alone marks a new file; both flags true mark an existing
                        // file whose CRC differs, which changes the log message.
                        bool lImplicaCopia = false;
                        bool lFicheiroExiste = false;
                        if (!File.Exists(dstPath))
                        {
                            lImplicaCopia = true;
                        }
                        else
                        {
                            // With no .sfv file, or an empty one, an existing destination file is
                            // kept as it is.
                            if (File.Exists(srcPathSfv))
                            {
                                string[] sfv = File.ReadAllLines(srcPathSfv);
                                if (sfv.Length > 0)
                                {
                                    // The first line is expected as "name CRC"; removing the name
                                    // and its space leaves the hex text. For example, "guia.pdf
                                    // 1A2B3C4D" gives 0x1A2B3C4D, and text that is not hex makes
                                    // long.Parse throw.
                                    string crcSerialized = sfv[0].Replace(Path.GetFileName(srcPath) + " ", "");
                                    long crcOriginal = long.Parse(crcSerialized, System.Globalization.NumberStyles.HexNumber);
                                    Crc32 crcComparador = new Crc32();
                                    crcComparador.Reset();
                                    // The CRC is computed over the whole destination file in
                                    // 4096-byte chunks.
                                    using (FileStream fs = File.OpenRead(dstPath))
                                    {
                                        byte[] buffer = new byte[4096];
                                        int read;
                                        while ((read = fs.Read(buffer, 0, 4096)) > 0)
                                        {
                                            crcComparador.Update(buffer, 0, read);
                                        }
                                    }
                                    if (crcComparador.Value != crcOriginal)
                                    {
                                        lImplicaCopia = lFicheiroExiste = true;
                                    }
                                }
                            }
                        }

                        if (lImplicaCopia || lFicheiroExiste)
                        {
                            FileHelper.Copy(srcPath, dstPath);
                            if (!lFicheiroExiste)
                            {
                                log += String.Format("«{0}» para «{1}»{2}", srcPath, dstPath, Environment.NewLine);
                            }
                            else
                            {
                                log += String.Format("Ficheiro «{0}» atualizado.{1}", Path.GetFileName(srcPath), Environment.NewLine);
                            }
                        }
                        else
                        {
                            log += String.Format("Ficheiro «{0}» já existe no destino.{1}", Path.GetFileName(srcPath), Environment.NewLine);
                        }
                    }
                }
            }
            else
            {
                // No unpacked MANUAIS folder means nothing to copy, and this still counts as
                // success.
                log += String.Format("Nada a colocar na pasta de manuais {0}", Environment.NewLine);
            }
            // Returns Sucesso whether files were copied, skipped, or the source folder was
            // missing.
            return TasqueResultEnum.Sucesso;
        }
    }
}
