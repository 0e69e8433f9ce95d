/*
 * Copies a whole folder tree into another folder. In Testar mode ExecutarTasque checks that the
 * source exists and creates a missing destination. In Executar mode the recursive copyTudo runs,
 * filling the log with one line per copied file.
 */
using System;
using System.IO;
using System.ServiceProcess;
using GWCommonNET;
using Microsoft.Win32;


namespace ActualizadorGis
{
	/// <summary>
	/// Tasque que copia todo o conteúdo de uma pasta, incluindo subpastas, para outra pasta.
	/// </summary>
	public class CopyFolderTasque : TasqueBase
	{

		private string _origem = "";
		private string _destino = "";

		public string Origem
		{
			get { return _origem; }
			set { _origem = value; }
		}
		public string Destino
		{
			get { return _destino; }
			set { _destino = value; }
		}

		public CopyFolderTasque()
			: base()
		{
			_origem = "<pasta origem>";
			_destino = "<pasta destino>";

		}

		public CopyFolderTasque(string origem, string destino)
			: base()
		{
			_origem = origem;
			_destino = destino;

		}

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }

		public override string ToString()
		{
			return string.Format("Copiar o conteúdo de {0} para {1}", _origem, _destino);
		}

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
		    log = "";

			if (executionMode == TasqueExecutionModeEnum.Testar)
			{
				if (!Directory.Exists(_origem))
				{
				    log = "Pasta origem não existe";
					return TasqueResultEnum.Falhou;
				}
				// Even the Testar run has this side effect: a missing destination folder is
				// created.
				if (!Directory.Exists(_destino))
				{
				    Directory.CreateDirectory(_destino);
				}
			}
			else
			{
			    // Every copied file adds its line to log through the ref parameter, so the task's
			    // log lists the full copy.
			    copyTudo(_origem, _destino, ref log);
			}
			return TasqueResultEnum.Sucesso;
		}

        /// <summary>
        /// Creates the target folder, recurses into each subfolder with a same-named target
        /// subfolder, then copies this folder's own files with FileHelper. Subfolders are therefore
        /// handled before the files beside them.
        /// </summary>
        private void copyTudo(string from, string to, ref string log)
        {
			if (!Directory.Exists(to))
			{
				Directory.CreateDirectory(to);
			}

            string[] subs = Directory.GetDirectories(from);
            foreach (string s in subs)
            {
                // A subfolder whose path matches the target, ignoring case, is skipped. For
                // example, copying C:\a into C:\a\b never walks into C:\a\b, the copy being built.
                if (s.ToUpper() != to.ToUpper())
                {
                    copyTudo(s, Path.Combine(to, Path.GetFileName(s)), ref log);
                }
            }
            string[] files = Directory.GetFiles(from);
            foreach (string f in files)
            {
                log += string.Format("{0} para {1}{2}", f, to, Environment.NewLine);
                FileHelper.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            }
        }
    }
}
