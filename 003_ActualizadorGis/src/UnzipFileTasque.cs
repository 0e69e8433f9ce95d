/*
 * Extracts a compressed file into a folder through Zip.ExtrairPara, optionally adding the
 * extracted file names to a list kept in an execution-info property. Testar mode checks that the
 * archive and the destination folder exist and that a named property is known. Executar mode
 * extracts, then reads the property's list, appends to it and stores it back. The placeholder
 * property name, like an empty one, means no list is updated.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using GWCommonNET;
using System.IO;

namespace ActualizadorGis
{
	/// <summary>
	/// Tasque que extrai um ficheiro comprimido para uma pasta
	/// </summary>
	public class UnzipFileTasque : TasqueBase
	{
		private string _ficheiro;
		private string _pastaDestino;
		/// <summary>
		/// Placeholder used by the shorter constructors. Matching it exactly, like the empty
		/// string, switches off the list update.
		/// </summary>
		private const string DEFAULT_PROPERTYLISTAFICHEIROS = "<nome da propriedade onde guardar a lista de ficheiros extraídos>";
		private string _propertyListaFicheiros;
		/// <summary>
		/// Passed unchanged to Zip.ExtrairPara, which decides its effect.
		/// </summary>
		private bool _dropChecksumFile;

		public string Ficheiro
		{
			get { return _ficheiro; }
			set { _ficheiro = value; }
		}

		public string PastaDestino
		{
			get { return _pastaDestino; }
			set { _pastaDestino = value; }
		}

		public string PropertyListaFicheiros
		{
			get { return _propertyListaFicheiros; }
			set { _propertyListaFicheiros = value; }
		}

		public bool DropChecksumFile
		{
			get { return _dropChecksumFile; }
			set { _dropChecksumFile = value; }
		}

		/// <summary>
		/// Fills every setting with placeholder text, so the task must be configured before a real
		/// run.
		/// </summary>
		public UnzipFileTasque()
			: this("<path do ficheiro a descomprimir>", "<pasta onde devem ser guardados os ficheiros>", DEFAULT_PROPERTYLISTAFICHEIROS, false)
		{
		}

		public UnzipFileTasque(string ficheiro, string pastaDestino)
			: this(ficheiro, pastaDestino, DEFAULT_PROPERTYLISTAFICHEIROS, false)
		{
		}


		public UnzipFileTasque(string ficheiro, string pastaDestino, string propertyListaFicheiros)
			: this(ficheiro, pastaDestino, propertyListaFicheiros, false)
		{
		}
		public UnzipFileTasque(string ficheiro, string pastaDestino, bool dropChecksumFile)
			: this(ficheiro, pastaDestino, DEFAULT_PROPERTYLISTAFICHEIROS, dropChecksumFile)
		{
		}

		public UnzipFileTasque(string ficheiro, string pastaDestino, string propertyListaFicheiros, bool dropChecksumFile)
			: base()
		{
			_ficheiro = ficheiro;
			_pastaDestino = pastaDestino;
			_propertyListaFicheiros = propertyListaFicheiros;
			_dropChecksumFile = dropChecksumFile;
		}

		public override string ToString()
		{
			return string.Format("Extracção do ficheiro {0}.", _ficheiro);
		}

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }

		protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
			log = "";
			// Unlike the folder copy, a missing destination folder fails the test instead of being
			// created.
			if (executionMode == TasqueExecutionModeEnum.Testar)
			{
				if (!File.Exists(_ficheiro))
				{
					log = string.Format("O ficheiro {0} não existe.", _ficheiro);
					return TasqueResultEnum.Falhou;
				}
				// Checked in order: archive, then folder, then property. The first problem found
				// is the one logged.
				if (!Directory.Exists(_pastaDestino))
				{
					log = string.Format("A pasta {0} não existe.", _pastaDestino);
					return TasqueResultEnum.Falhou;
				}
				// The default placeholder name is skipped here, as in execute mode.
				if (_propertyListaFicheiros.Length > 0 && _propertyListaFicheiros != DEFAULT_PROPERTYLISTAFICHEIROS && !executionInfo.IsProperty(_propertyListaFicheiros))
				{
					log = string.Format("Propriedade inválida {0}.", _propertyListaFicheiros);
					return TasqueResultEnum.Falhou;
				}
			}
			else
			{
				// Extraction happens even when no property is named; the returned names are then
				// dropped.
				List<string> listaFicheirosExtraidos = Zip.ExtrairPara(_ficheiro, _pastaDestino, _dropChecksumFile);
				if (_propertyListaFicheiros.Length > 0 && _propertyListaFicheiros != DEFAULT_PROPERTYLISTAFICHEIROS)
				{
					// The property must already hold a List<string>: another type fails the cast,
					// and a null value makes AddRange throw. Existing entries are kept, so several
					// extractions into one property add up.
					List<string> listaFicheiros = (List<string>)executionInfo.GetPropertyValue(_propertyListaFicheiros);
					listaFicheiros.AddRange(listaFicheirosExtraidos);
					// The same list is stored back under the property name after the new names are
					// appended.
					executionInfo.PutPropertyValue(_propertyListaFicheiros, listaFicheiros);
				}
			}

			return TasqueResultEnum.Sucesso;
		}
	}
}
