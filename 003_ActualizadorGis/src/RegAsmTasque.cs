using System.IO;
using System.Runtime.InteropServices;

namespace ActualizadorGis
{
	/// <summary>
	/// Regista (ou desregista) um assembly .NET para COM com o RegAsm do framework, ou com o que
	/// estiver no PATH se o framework não o tiver.
	/// </summary>
	public class RegAsmTasque : RegSvr32Tasque
	{
		protected override string Programa
		{
			get
			{
				string regAsm = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "RegAsm.exe");
				return File.Exists(regAsm) ? regAsm : "RegAsm.exe";
			}
		}

		protected override string ArgumentosRegisto
		{
			get { return string.Format(" \"{0}\" {1} /silent", this.PathCompleto, this.Registar ? "/codebase /tlb" : "/u"); }
		}
	}
}
