using System.IO;

namespace ActualizadorGis
{
	public static class FileHelper
	{
		/// <summary>
		/// Copia por cima do destino, mesmo só de leitura, criando a pasta do destino se faltar.
		/// </summary>
		public static void Copy(string origem, string destino)
		{
			string pasta = Path.GetDirectoryName(destino);
			if (!string.IsNullOrEmpty(pasta) && !Directory.Exists(pasta))
			{
				Directory.CreateDirectory(pasta);
			}
			if (File.Exists(destino))
			{
				File.SetAttributes(destino, FileAttributes.Normal);
			}
			File.Copy(origem, destino, true);
		}

		/// <summary>
		/// Deixa a pasta vazia; cria-a se não existir.
		/// </summary>
		public static void LimparFolder(string pasta)
		{
			if (!Directory.Exists(pasta))
			{
				Directory.CreateDirectory(pasta);
				return;
			}
			foreach (string ficheiro in Directory.GetFiles(pasta))
			{
				File.SetAttributes(ficheiro, FileAttributes.Normal);
				File.Delete(ficheiro);
			}
			foreach (string subPasta in Directory.GetDirectories(pasta))
			{
				Directory.Delete(subPasta, true);
			}
		}
	}
}
