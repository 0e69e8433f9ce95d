namespace ActualizadorGis
{
	/// <summary>
	/// Propriedades de uma execução, pedidas pelas tasques por id (ordinal de
	/// ExecucaoInfoPropertyEnum), pelo próprio enum ou pelo nome.
	/// </summary>
	public interface ITasqueExecutionInfo
	{
		object GetPropertyValue(object id);
		T GetPropertyValue<T>(int id);
		TValue GetPropertyValue<TKey, TValue>(TKey id);
		void PutPropertyValue(string nome, object valor);
		bool IsProperty(string nome);
	}
}
