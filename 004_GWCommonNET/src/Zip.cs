using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.Zip;

namespace GWCommonNET
{
	public static class Zip
	{
		/// <summary>
		/// Extrai todos os ficheiros para a pasta (mantendo as subpastas) e devolve os caminhos
		/// extraídos. Com dropChecksumFile deixa ao lado de cada ficheiro um «ficheiro.sfv» com a
		/// linha «nome CRC» (CRC32 em hexadecimal).
		/// </summary>
		public static List<string> ExtrairPara(string ficheiro, string pastaDestino, bool dropChecksumFile)
		{
			List<string> extraidos = new List<string>();
			ZipFile zip = new ZipFile(ficheiro);
			try
			{
				foreach (ZipEntry entrada in zip)
				{
					string caminho = Path.Combine(pastaDestino, entrada.Name.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
					if (entrada.IsDirectory)
					{
						Directory.CreateDirectory(caminho);
						continue;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(caminho));
					if (File.Exists(caminho))
					{
						File.SetAttributes(caminho, FileAttributes.Normal);
					}
					Crc32 crc = new Crc32();
					using (Stream origem = zip.GetInputStream(entrada))
					using (FileStream destino = File.Create(caminho))
					{
						byte[] buffer = new byte[4096];
						int lidos;
						while ((lidos = origem.Read(buffer, 0, buffer.Length)) > 0)
						{
							destino.Write(buffer, 0, lidos);
							crc.Update(buffer, 0, lidos);
						}
					}
					extraidos.Add(caminho);
					if (dropChecksumFile)
					{
						File.WriteAllText(caminho + ".sfv", string.Format("{0} {1:X8}", Path.GetFileName(caminho), crc.Value));
					}
				}
			}
			finally
			{
				zip.Close();
			}
			return extraidos;
		}

		/// <summary>
		/// Se algum ficheiro do zip tem um nome (sem pasta) que casa com o padrão.
		/// </summary>
		public static bool ContainsFilename(string ficheiroZip, string padraoRegex)
		{
			Regex padrao = new Regex(padraoRegex, RegexOptions.IgnoreCase);
			ZipFile zip = new ZipFile(ficheiroZip);
			try
			{
				foreach (ZipEntry entrada in zip)
				{
					if (entrada.IsFile && padrao.IsMatch(Path.GetFileName(entrada.Name)))
					{
						return true;
					}
				}
			}
			finally
			{
				zip.Close();
			}
			return false;
		}
	}
}
