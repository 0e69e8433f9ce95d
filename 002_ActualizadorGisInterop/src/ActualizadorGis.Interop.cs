using System;
using System.Data;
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
    }
}
