/*
 * A task that returns its stored warning text as the log, but only in Executar mode. In every
 * other mode the log is empty. It reports Sucesso in every mode, and the title is used only by
 * ToString.
 */
using System.ServiceProcess;
using GWCommonNET;
using System.Windows.Forms;

namespace ActualizadorGis
{
	/// <summary>
	/// Tasque que regista um aviso no log
	/// </summary>
	public class AvisoTasque : TasqueBase
	{
		private string _titulo;
		private string _aviso;

		public string Titulo
		{
			get { return _titulo; }
			set { _titulo = value; }
		}

		public string Aviso
		{
			get { return _aviso; }
			set { _aviso = value; }
		}

		public AvisoTasque()
			: base()
		{
			_titulo = "";
			_aviso = "";
		}

		public AvisoTasque(string titulo, string aviso)
			: base()
		{
			_titulo = titulo;
			_aviso = aviso;

		}

		public override string ToString()
		{
			return string.Format("Dar um aviso «{0}».", _titulo);
		}

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }

		protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
			log = "";
			// A Testar run leaves the log empty, so the warning text appears only when the run
			// really executes.
			if (executionMode == TasqueExecutionModeEnum.Executar)
			{
				log = _aviso;
			}
			return TasqueResultEnum.Sucesso;
		}
	}
}
