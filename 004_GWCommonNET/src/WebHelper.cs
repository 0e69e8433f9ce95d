using System;
using System.IO;
using System.Net;
using System.Text;

namespace GWCommonNET
{
	public static class WebHelper
	{
		/// <summary>
		/// Pede só o cabeçalho do endereço; lança WebException se não existir ou não responder.
		/// </summary>
		public static void TestaUrl(string url)
		{
			HttpWebRequest pedido = (HttpWebRequest)WebRequest.Create(url);
			pedido.Method = "HEAD";
			using (WebResponse resposta = pedido.GetResponse())
			{
			}
		}

		/// <summary>
		/// Descarrega o endereço para o ficheiro, criando a pasta se faltar.
		/// </summary>
		public static void DownloadFile(string url, string pathDestino)
		{
			string pasta = Path.GetDirectoryName(pathDestino);
			if (!string.IsNullOrEmpty(pasta) && !Directory.Exists(pasta))
			{
				Directory.CreateDirectory(pasta);
			}
			using (WebClient cliente = new WebClient())
			{
				cliente.DownloadFile(url, pathDestino);
			}
		}

		/// <summary>
		/// Descarrega um texto e parte-o pelos separadores, sem linhas vazias nem espaços nas pontas.
		/// </summary>
		public static string[] DownloadDataAsStringArray(string url, params string[] separadores)
		{
			string texto;
			using (WebClient cliente = new WebClient())
			{
				cliente.Encoding = Encoding.UTF8;
				texto = cliente.DownloadString(url);
			}
			string[] partes = texto.Split(separadores, StringSplitOptions.RemoveEmptyEntries);
			return Array.FindAll(Array.ConvertAll(partes, p => p.Trim()), p => p.Length > 0);
		}
	}
}
