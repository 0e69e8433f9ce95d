namespace GWCommonNET
{
	/// <summary>
	/// Tipos de elemento do relatório: Block agrupa, Taskblock agrupa os filhos de uma lista de
	/// tasques (indentado), Table/Row/Cell são a tabela e Text um texto.
	/// </summary>
	public enum HReportBlockTypes
	{
		Block,
		Taskblock,
		Table,
		Row,
		Cell,
		Text,
	}
}
