using System.Collections.Generic;
using System.Data.SqlClient;

namespace GWCommonNET
{
	/// <summary>
	/// Texto de uma query, o nome que a identifica nos erros e os seus parâmetros.
	/// </summary>
	public class SqlQueryInfo
	{
		private string _sql;
		private string _identificador;
		private List<SqlParameter> _parametros;

		public SqlQueryInfo(string sql, string identificador)
		{
			_sql = sql;
			_identificador = identificador;
			_parametros = new List<SqlParameter>();
		}

		public string Sql
		{
			get { return _sql; }
		}

		public string Identificador
		{
			get { return _identificador; }
		}

		public List<SqlParameter> Parametros
		{
			get { return _parametros; }
		}

		public SqlQueryInfo AddParametro(string nome, object valor)
		{
			_parametros.Add(new SqlParameter(nome, valor));
			return this;
		}
	}
}
