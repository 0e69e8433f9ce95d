namespace ActualizadorGis
{
	/// <summary>
	/// Modo de execução de uma tasque: Testar verifica cada passo sem alterar nada (ensaio),
	/// Executar faz o trabalho a sério.
	/// </summary>
	public enum TasqueExecutionModeEnum
	{
		Testar,
		Executar,
	}
}
