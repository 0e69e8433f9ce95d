/*
 * Runs an external program as a tasque. Testar only checks that a rooted command path exists; a
 * bare name such as "msiexec.exe" passes without a check. Executar starts the process and, unless
 * UsarShellExecute is set, captures its output into the log. It then waits for the process to end
 * and compares the exit code with SucessoExitCode. Subclasses may fill Comando and Argumentos in
 * DefinirParametrosAntesDeExecutar, which TasqueBase calls right before ExecutarTasque.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ActualizadorGis
{
	/// <summary>
	/// Tasque que corre um programa. Em teste só verifica que o programa existe; a executar corre-o,
	/// espera que acabe e dá Sucesso se o código de saída for SucessoExitCode.
	/// </summary>
	public class ProcessTasque : TasqueBase
	{
		private string _comando;
		private string _argumentos;
		private string _argumentosDisplay;
		private bool _usarShellExecute;
		private int _sucessoExitCode;

		public ProcessTasque()
			: base()
		{
			_comando = "";
			_argumentos = "";
			_usarShellExecute = false;
			_sucessoExitCode = 0;
		}

		public string Comando
		{
			get { return _comando; }
			set { _comando = value; }
		}

		public string Argumentos
		{
			get { return _argumentos; }
			set { _argumentos = value; }
		}

		/// <summary>
		/// Argumentos a mostrar em vez dos verdadeiros (por exemplo sem a password).
		/// </summary>
		public string ArgumentosDisplay
		{
			// When no display form is set, this falls back to the real arguments, so ToString
			// shows them as they are.
			get { return _argumentosDisplay ?? _argumentos; }
			set { _argumentosDisplay = value; }
		}

		public bool UsarShellExecute
		{
			get { return _usarShellExecute; }
			set { _usarShellExecute = value; }
		}

		public int SucessoExitCode
		{
			get { return _sucessoExitCode; }
			set { _sucessoExitCode = value; }
		}

		public override string ToString()
		{
			// No separator is added here, so arguments are expected to start with a space, as " /i
			// ..." does.
			return string.Format("{0}{1}", _comando, this.ArgumentosDisplay);
		}

		protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
		{
		}

		protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
			log = "";
			if (executionMode == TasqueExecutionModeEnum.Testar)
			{
				if (Path.IsPathRooted(_comando) && !File.Exists(_comando))
				{
					log = string.Format("O ficheiro {0} não existe.", _comando);
					return TasqueResultEnum.Falhou;
				}
				return TasqueResultEnum.Sucesso;
			}

			ProcessStartInfo psi = new ProcessStartInfo(_comando, _argumentos.Trim());
			psi.UseShellExecute = _usarShellExecute;
			// Redirection is only allowed with UseShellExecute false, so output is captured only
			// in that mode.
			psi.RedirectStandardOutput = !_usarShellExecute;
			psi.RedirectStandardError = !_usarShellExecute;
			psi.CreateNoWindow = true;
			if (Path.IsPathRooted(_comando))
			{
				psi.WorkingDirectory = Path.GetDirectoryName(_comando);
			}
			using (Process processo = Process.Start(psi))
			{
				if (!_usarShellExecute)
				{
					// Each stream is read to its end before WaitForExit. The log therefore holds
					// all standard output followed by all error output, not interleaved.
					log = processo.StandardOutput.ReadToEnd() + processo.StandardError.ReadToEnd();
				}
				processo.WaitForExit();
				if (processo.ExitCode != _sucessoExitCode)
				{
					log += string.Format("{0}O programa terminou com o código {1}.", Environment.NewLine, processo.ExitCode);
					return TasqueResultEnum.Falhou;
				}
			}
			return TasqueResultEnum.Sucesso;
		}
	}
}
