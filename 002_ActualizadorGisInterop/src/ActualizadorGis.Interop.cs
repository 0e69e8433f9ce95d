using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace ActualizadorGisInterop
{
    /// <summary>
    /// Static helper whose bool return is marshalled as one byte, so COM or native callers see 1
    /// for true and 0 for false.
    /// </summary>
    public class GISPCHelper
    {
        /// <summary>
        /// Checa se uma bd eh PC
        /// </summary>
        /// <param name="sCS">Connection string completa</param>
        /// <param name="server">servidor</param>
        /// <param name="bd">base de dados</param>
        /// <param name="user">usuario</param>
        /// <param name="pwd">senha</param>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckIfIsPC(string sCS, string server, string bd, string user, string pwd)
        {
            SqlConnectionStringBuilder cs = null;
            DataTable dtPC;
            SqlDataAdapter adapterPC = null;
            SqlConnection connPC = null;
            try
            {
                cs = new SqlConnectionStringBuilder();
                cs.PersistSecurityInfo = false;
                cs.DataSource = server;
                cs.InitialCatalog = bd;
                cs.UserID = user;
                cs.Password = pwd;

                // The connection is built only from server, bd, user and pwd; sCS is not read.
                connPC = new SqlConnection(cs.ConnectionString);

                // COUNT(*) always yields one row, so BD_PC is 1 if any listed view exists, else 0.
                // COALESCE and the null check are defensive.
                String SQLPC = "SELECT CAST(COALESCE(CASE WHEN COUNT(*) > 0 THEN 1 ELSE 0 END, 0) AS BIT) AS BD_PC ";
                SQLPC += "FROM INFORMATION_SCHEMA.VIEWS V ";
                SQLPC += "WHERE V.[TABLE_NAME] IN (N'TOMADOR', N'SEGURO', N'CONTRATO')";

                // Fill opens the closed connection itself and closes it again afterwards.
                adapterPC = new SqlDataAdapter(SQLPC, connPC);

                dtPC = new DataTable();
                adapterPC.Fill(dtPC);

                if (dtPC.Rows.Count == 0)
                {
                    return false; //caso nao exista, nao eh PC
                }
                else
                {
                    return (!Convert.IsDBNull(dtPC.Rows[0]["BD_PC"])) ? Convert.ToBoolean(dtPC.Rows[0]["BD_PC"]) : false;
                }                
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// As vistas que fazem de uma bd uma bd PC (as mesmas que CheckIfIsPC procura).
        /// </summary>
        private static readonly string[] VistasPC = { "TOMADOR", "SEGURO", "CONTRATO" };

        /// <summary>
        /// Liga à bd da carteira; os parâmetros extra da carteira juntam-se à connection string.
        /// </summary>
        private static SqlConnection LigacaoCarteira(string servidor, string bd, string user, string pwd, string connExtraParams)
        {
            SqlConnectionStringBuilder cs = new SqlConnectionStringBuilder();
            cs.PersistSecurityInfo = false;
            cs.DataSource = servidor;
            cs.InitialCatalog = bd;
            cs.UserID = user;
            cs.Password = pwd;
            cs.Pooling = false;
            string connectionString = cs.ConnectionString;
            if (!String.IsNullOrEmpty(connExtraParams))
            {
                connectionString += ";" + connExtraParams;
            }
            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            return conn;
        }

        private static int Executar(SqlConnection conn, string sql, params SqlParameter[] parametros)
        {
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parametros);
                return cmd.ExecuteNonQuery();
            }
        }

        private static bool ExisteTabela(SqlConnection conn, string nome)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @nome", conn))
            {
                cmd.Parameters.AddWithValue("@nome", nome);
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Desliga o modo PC da bd: guarda a definição das vistas PC em SYS_PC_VIEWS e apaga-as,
        /// para que os scripts corram sobre as tabelas. PC volta a criá-las.
        /// </summary>
        /// <param name="sCS">Connection string completa (não é lida)</param>
        /// <param name="connNSP">Ligação à bd lite (não é lida)</param>
        /// <param name="provider">provider da carteira (não é lido)</param>
        public static void DPC(string sCS, string connNSP, string provider, string server, string bd, string user, string pwd, string connExtraParams)
        {
            using (SqlConnection conn = LigacaoCarteira(server, bd, user, pwd, connExtraParams))
            {
                if (!ExisteTabela(conn, "SYS_PC_VIEWS"))
                {
                    Executar(conn, "CREATE TABLE SYS_PC_VIEWS (nome NVARCHAR(128) NOT NULL, definicao NVARCHAR(MAX) NOT NULL)");
                }

                DataTable vistas = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT TABLE_NAME, VIEW_DEFINITION FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME IN (@v1, @v2, @v3)", conn))
                {
                    adapter.SelectCommand.Parameters.AddWithValue("@v1", VistasPC[0]);
                    adapter.SelectCommand.Parameters.AddWithValue("@v2", VistasPC[1]);
                    adapter.SelectCommand.Parameters.AddWithValue("@v3", VistasPC[2]);
                    adapter.Fill(vistas);
                }
                foreach (DataRow vista in vistas.Rows)
                {
                    string nome = vista["TABLE_NAME"].ToString();
                    Executar(conn, "INSERT INTO SYS_PC_VIEWS (nome, definicao) VALUES (@nome, @definicao)",
                        new SqlParameter("@nome", nome), new SqlParameter("@definicao", vista["VIEW_DEFINITION"].ToString()));
                    Executar(conn, String.Format("DROP VIEW [{0}]", nome.Replace("]", "]]")));
                }
            }
        }

        /// <summary>
        /// Liga o modo PC da bd: volta a criar as vistas PC guardadas por DPC.
        /// </summary>
        public static void PC(string sCS, string connNSP, string provider, string server, string bd, string user, string pwd, string connExtraParams)
        {
            using (SqlConnection conn = LigacaoCarteira(server, bd, user, pwd, connExtraParams))
            {
                if (!ExisteTabela(conn, "SYS_PC_VIEWS"))
                {
                    return;
                }
                DataTable vistas = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT nome, definicao FROM SYS_PC_VIEWS", conn))
                {
                    adapter.Fill(vistas);
                }
                foreach (DataRow vista in vistas.Rows)
                {
                    Executar(conn, vista["definicao"].ToString());
                    Executar(conn, "DELETE FROM SYS_PC_VIEWS WHERE nome = @nome", new SqlParameter("@nome", vista["nome"].ToString()));
                }
            }
        }

        /// <summary>
        /// O caminho do ficheiro DAT (a bd lite): o "Data Source" da ligação connNSP; "" se não
        /// houver.
        /// </summary>
        public static string GetDBLitePath(string sCS, string connNSP)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connNSP ?? "";
            object caminho;
            return builder.TryGetValue("Data Source", out caminho) ? Convert.ToString(caminho) : "";
        }

        /// <summary>
        /// O comando que identifica o cliente na sessão antes de correr scripts numa bd PC; corre
        /// num lote à parte, antes do script.
        /// </summary>
        public static void GetCarteiraKeyCommand(string sCS, string idCliente, string server, string bd, out string comando)
        {
            comando = String.Format("EXEC sys.sp_set_session_context @key = N'IdCliente', @value = N'{0}'", (idCliente ?? "").Replace("'", "''"));
        }
    }
}
