/*
 * Copies one file to a target that may be a file path or an existing folder. ExecutarTasque first
 * resolves the real target path into a field. In Testar mode it then only checks that the source
 * exists and, when overwriting is off, that the target is absent. In Executar mode it copies,
 * through FileHelper when overwriting and through File.Copy otherwise.
 */
using System.ServiceProcess;
using GWCommonNET;
using System.IO;

namespace ActualizadorGis
{
	/// <summary>
	/// Tasque que copia um ficheiro para outro ficheiro ou pasta
	/// </summary>
	public class CopyFileTasque : TasqueBase
	{
		private string _origem;
		private string _destino;
		private bool _overWrite;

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

		public bool OverWrite
		{
			get { return _overWrite; }
			set { _overWrite = value; }
		}

		public CopyFileTasque()
			: base()
		{
			_origem = "<ficheiro origem>";
			_destino = "<ficheiro ou pasta destino>";
			_overWrite = true;
		}

		public CopyFileTasque(string origem, string destino, bool overWrite)
			: base()
		{
			_origem = origem;
			_destino = destino;
			_overWrite = overWrite;

		}

		public override string ToString()
		{
			return string.Format("Copiar {0} para {1}.", _origem, _destino);
		}

        /// <summary>
        /// Recomputed at the start of every ExecutarTasque call, so it always follows the current
        /// Destino value rather than an earlier run's.
        /// </summary>
        private string ficheiroDestino;

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }


        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
			log = "";

            // An existing folder as Destino gets the source file name appended: origem C:\a\x.dll
            // with destino C:\b gives C:\b\x.dll. Anything else is used as the full target file
            // path.
            if (Directory.Exists(_destino))
            {
                ficheiroDestino = Path.Combine( _destino, Path.GetFileName(_origem));
            }
            else
            {
                ficheiroDestino = _destino;
            }

			if (executionMode == TasqueExecutionModeEnum.Testar)
			{
				if (!File.Exists(_origem))
				{
					log = string.Format("O ficheiro {0} não existe.", _origem);
					return TasqueResultEnum.Falhou;
				}
                if (!_overWrite && File.Exists(ficheiroDestino))
				{
                    log = string.Format("O ficheiro {0} já existe no destino.", ficheiroDestino);
					return TasqueResultEnum.Falhou;
				}
			}
			else
			{
                if (_overWrite)
                {
                    FileHelper.Copy(_origem, ficheiroDestino);
                }
                else
                {
                    // With overwrite false, File.Copy throws an IOException when the target
                    // already exists, so an execute run still stops on a clash that appeared after
                    // the test.
                    File.Copy(_origem, ficheiroDestino, false);
                }
			}

			return TasqueResultEnum.Sucesso;
		}

	}
}
