/*
 * Registers or unregisters a COM component. It turns Registar and PathCompleto into a command line
 * for the program in Programa and runs it through ProcessTasque. Subclasses such as RegAsmTasque
 * replace Programa and ArgumentosRegisto.
 */
using System.IO;

namespace ActualizadorGis
{
	/// <summary>
	/// Regista (ou desregista) um componente COM com o regsvr32. Com RegistarSoSeExistir um
	/// ficheiro que não existe é passado à frente.
	/// </summary>
	public class RegSvr32Tasque : ProcessTasque
	{
		public bool Registar { get; set; }
		public bool RegistarSoSeExistir { get; set; }
		public string PathCompleto { get; set; }

		protected virtual string Programa
		{
			get { return "regsvr32.exe"; }
		}

		protected virtual string ArgumentosRegisto
		{
			// With Registar true and PathCompleto "C:\x.dll" this gives ` /s "C:\x.dll"`. With
			// Registar false it gives ` /s /u "C:\x.dll"`.
			get { return string.Format(" /s{0} \"{1}\"", this.Registar ? "" : " /u", this.PathCompleto); }
		}

		protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
		{
			this.Comando = this.Programa;
			this.Argumentos = this.ArgumentosRegisto;
		}

		protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
			if (!File.Exists(this.PathCompleto))
			{
				if (this.RegistarSoSeExistir)
				{
					log = string.Format("O ficheiro {0} não existe, não foi {1}.", this.PathCompleto, this.Registar ? "registado" : "desregistado");
					return TasqueResultEnum.Sucesso;
				}
				// In Executar mode, a missing file without RegistarSoSeExistir still runs the
				// program, and the result depends on its exit code.
				if (executionMode == TasqueExecutionModeEnum.Testar)
				{
					log = string.Format("O ficheiro {0} não existe.", this.PathCompleto);
					return TasqueResultEnum.Falhou;
				}
			}
			return base.ExecutarTasque(executionInfo, executionMode, out log);
		}
	}
}
