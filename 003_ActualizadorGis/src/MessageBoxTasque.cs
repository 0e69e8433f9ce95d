/*
 * Pauses the run with an OK/Cancel message box showing the question and title. The box appears in
 * both Testar and Executar modes. Cancel makes the task return Falhou, and any other answer
 * returns Sucesso. ToString is fixed and ignores both texts.
 */
using System.ServiceProcess;
using GWCommonNET;
using System.Windows.Forms;

namespace ActualizadorGis
{
	/// <summary>
	/// Tasque messageBox
	/// </summary>
	public class MessageBoxTasque : TasqueBase
	{
		private string _titulo;
		private string _pergunta;

		public string Titulo
		{
			get { return _titulo; }
			set { _titulo = value; }
		}

		public string Pergunta
		{
			get { return _pergunta; }
			set { _pergunta = value; }
		}

		public MessageBoxTasque()
			: base()
		{
			_titulo = "<título da janela>";
			_pergunta = "<texto da pergunta>";
		}

		public MessageBoxTasque(string titulo, string pergunta)
			: base()
		{
			_titulo = titulo;
			_pergunta = pergunta;

		}

		public override string ToString()
		{
			return "Pausa antes de continuar.";
		}

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }


        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
			log = "";

			// Blocks until the user answers. In Windows Forms, closing an OK/Cancel box from its
			// title bar also yields Cancel, which fails the task.
			DialogResult result = MessageBox.Show(_pergunta, _titulo, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
			if (result == DialogResult.Cancel)
			{
				return TasqueResultEnum.Falhou;
			}
			return TasqueResultEnum.Sucesso;

		}



	}
}
