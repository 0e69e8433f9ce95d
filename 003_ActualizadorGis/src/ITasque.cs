using System.ComponentModel;
using GWCommonNET;

namespace ActualizadorGis
{
	/// <summary>
	/// Um passo da actualização. As propriedades visíveis (Browsable) são as colunas da grelha que
	/// mostra a lista de tasques.
	/// </summary>
	public interface ITasque
	{
		[DisplayName("Tarefa")]
		string Descricao { get; }

		[DisplayName("Executar")]
		bool ExecutarTarefa { get; set; }

		[DisplayName("Ignorar erros")]
		bool IgnorarSeDerErro { get; set; }

		[Browsable(false)]
		int Nivel { get; }

		[DisplayName("Resultado")]
		TasqueExecutionResultInfo ExecutionResultInfo { get; }

		[Browsable(false)]
		ITasque ParentTasque { get; set; }

		event TasqueEventHandler BeforeActionExecute;
		event TasqueEventHandler AfterActionExecute;

		TasqueResultEnum Executar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode);
		void ResetResultado();
		HReportElement HResultado();
	}
}
