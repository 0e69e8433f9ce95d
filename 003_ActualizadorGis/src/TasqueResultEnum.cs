namespace ActualizadorGis
{
	/// <summary>
	/// Resultado de uma tasque; NaoExecutado é o valor antes de correr e o de uma tasque desligada.
	/// </summary>
	public enum TasqueResultEnum
	{
		NaoExecutado,
		Sucesso,
		ConcluiuComErros,
		Falhou,
	}
}
