/*
 * Runs parameterized queries over one SqlConnection built from a SqlConnInfo. Each Execute method
 * goes through CriarComando, which opens the connection on first use and builds a new command with
 * copies of the query's parameters. The connection then stays open across calls until Dispose.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace GWCommonNET
{
	/// <summary>
	/// Acesso a uma base de dados: uma ligação, aberta no primeiro comando e fechada no Dispose.
	/// </summary>
	public class SqlDA : IDisposable
	{
		private SqlConnection _connection;
		private string _nome;
		private int _commandTimeout;

		public SqlDA(SqlConnInfo connInfo, string nome)
		{
			_connection = new SqlConnection(connInfo.ConnectionString);
			_nome = nome;
			_commandTimeout = 30;
		}

		public SqlConnection Connection
		{
			get { return _connection; }
		}

		public int CommandTimeout
		{
			get { return _commandTimeout; }
			set { _commandTimeout = value; }
		}

		/// <summary>
		/// O primeiro valor do resultado, ou valorSeVazio se não houver linhas ou vier NULL.
		/// </summary>
		public object ExecuteScalar(SqlQueryInfo query, object valorSeVazio)
		{
			using (SqlCommand cmd = this.CriarComando(query))
			{
				object valor = cmd.ExecuteScalar();
				return (valor == null || valor == DBNull.Value) ? valorSeVazio : valor;
			}
		}

		public int ExecuteNonQuery(SqlQueryInfo query)
		{
			using (SqlCommand cmd = this.CriarComando(query))
			{
				return cmd.ExecuteNonQuery();
			}
		}

		public DataTable ExecuteDataTable(SqlQueryInfo query)
		{
			using (SqlCommand cmd = this.CriarComando(query))
			using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
			{
				DataTable tabela = new DataTable(query.Identificador);
				adapter.Fill(tabela);
				return tabela;
			}
		}

		private SqlCommand CriarComando(SqlQueryInfo query)
		{
			// Opening lazily means that constructing an SqlDA never contacts the server.
			if (_connection.State != ConnectionState.Open)
			{
				_connection.Open();
			}
			SqlCommand cmd = new SqlCommand(query.Sql, _connection);
			cmd.CommandTimeout = _commandTimeout;
			foreach (SqlParameter parametro in query.Parametros)
			{
				// Each parameter is cloned because a SqlParameter can belong to only one command's
				// collection at a time; adding the originals would fail when the same SqlQueryInfo
				// runs a second time.
				cmd.Parameters.Add(((ICloneable)parametro).Clone());
			}
			return cmd;
		}

		public void Dispose()
		{
			_connection.Dispose();
		}
	}
}
