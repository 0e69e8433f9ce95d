/*
 * Runs a SQL script on the connection in ConnInfo. In Testar mode it only opens the connection. In
 * Executar mode it splits the text on GO lines and runs each non-blank batch in order. Server info
 * messages, and on failure the SqlException errors, are collected in one buffer that becomes the
 * log. A SQL error stops the remaining batches and gives Falhou.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using GWCommonNET;

namespace ActualizadorGis
{
	/// <summary>
	/// Tasque que corre um texto SQL numa base de dados. Em teste só prova a ligação; a executar
	/// corre o texto lote a lote (separados por linhas GO) e guarda no log as mensagens do servidor.
	/// </summary>
	public class ExecuteSQLQueryTasque : TasqueBase
	{
		/// <summary>
		/// Matches a line holding only GO, in any case, with optional spaces and an optional
		/// trailing "--" comment. Multiline makes ^ and $ anchor at each line, and Split drops the
		/// GO lines themselves.
		/// </summary>
		private static readonly Regex rxGo = new Regex(@"^\s*GO\s*(?:--.*)?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

		private string _texto;
		private SqlConnInfo _connInfo;
		private int _sqlCommandTimeout;

		public ExecuteSQLQueryTasque()
			: base()
		{
			_texto = "";
			_sqlCommandTimeout = 30;
		}

		public ExecuteSQLQueryTasque(string texto, SqlConnInfo connInfo, string descricao)
			: base(descricao)
		{
			_texto = texto;
			_connInfo = connInfo;
			_sqlCommandTimeout = 30;
		}

		public string Texto
		{
			get { return _texto; }
			set { _texto = value; }
		}

		public SqlConnInfo ConnInfo
		{
			get { return _connInfo; }
			set { _connInfo = value; }
		}

		public int SQLCommandTimeout
		{
			get { return _sqlCommandTimeout; }
			set { _sqlCommandTimeout = value; }
		}

		private static void Juntar(StringBuilder mensagens, SqlErrorCollection erros)
		{
			foreach (SqlError erro in erros)
			{
				mensagens.AppendLine(erro.Message);
			}
		}

		protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
		{
		}

		protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
			StringBuilder mensagens = new StringBuilder();
			using (SqlDA dal = new SqlDA(_connInfo, this.ToString()))
			{
				// The handler is attached before Open, so messages raised during the whole run,
				// such as PRINT output, end up in mensagens.
				dal.Connection.InfoMessage += (object s, SqlInfoMessageEventArgs e) => Juntar(mensagens, e.Errors);
				dal.CommandTimeout = _sqlCommandTimeout;
				try
				{
					dal.Connection.Open();
					if (executionMode == TasqueExecutionModeEnum.Executar)
					{
						foreach (string lote in rxGo.Split(_texto ?? ""))
						{
							if (lote.Trim().Length > 0)
							{
								dal.ExecuteNonQuery(new SqlQueryInfo(lote, this.ToString()));
							}
						}
					}
				}
				catch (SqlException ex)
				{
					// Only SqlException is caught here. Any other exception reaches
					// TasqueBase.Executar, which logs just its message, and the info messages
					// collected so far are not kept.
					Juntar(mensagens, ex.Errors);
					log = mensagens.ToString();
					return TasqueResultEnum.Falhou;
				}
			}
			log = mensagens.ToString();
			return TasqueResultEnum.Sucesso;
		}
	}
}
