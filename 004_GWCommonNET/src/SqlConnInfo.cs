/*
 * Holds server, database and credentials, and builds a SQL Server connection string from them each
 * time ConnectionString is read; pooling is on unless it is switched off.
 */
using System.Data.SqlClient;

namespace GWCommonNET
{
	/// <summary>
	/// Dados de ligação a uma base de dados SQL Server. Sem utilizador usa a autenticação integrada.
	/// </summary>
	public class SqlConnInfo
	{
		private string _servidor;
		private string _baseDados;
		private string _utilizador;
		private string _password;
		private bool _pooling;

		public SqlConnInfo(string servidor, string baseDados, string utilizador, string password)
		{
			_servidor = servidor;
			_baseDados = baseDados;
			_utilizador = utilizador;
			_password = password;
			_pooling = true;
		}

		public string Servidor
		{
			get { return _servidor; }
		}

		public string BaseDados
		{
			get { return _baseDados; }
		}

		public bool Pooling
		{
			get { return _pooling; }
			set { _pooling = value; }
		}

		public string ConnectionString
		{
			get
			{
				SqlConnectionStringBuilder cs = new SqlConnectionStringBuilder();
				cs.DataSource = _servidor;
				cs.InitialCatalog = _baseDados;
				// A null or empty user switches to Windows integrated security, and the password
				// is then ignored; otherwise both the user and the password go into the string.
				if (string.IsNullOrEmpty(_utilizador))
				{
					cs.IntegratedSecurity = true;
				}
				else
				{
					cs.UserID = _utilizador;
					cs.Password = _password;
				}
				cs.Pooling = _pooling;
				// With this false, an open connection no longer returns the password through its
				// ConnectionString.
				cs.PersistSecurityInfo = false;
				return cs.ConnectionString;
			}
		}
	}
}
