/*
 * Runs the CheckGIS.SQL script against one carteira database. In Executar the script is read from
 * the offline installation path or from the download folder. For rows flagged BD_PC, the script is
 * prefixed by a key command that GISPCHelper returns for the client, server and database. The
 * connection is set in every mode, with pooling off.
 */
using System;
using System.Text;
using System.IO;
using GWCommonNET;
using System.Data;

namespace ActualizadorGis
{
    public class CheckGisBDTasque : ExecuteSQLQueryTasque
    {
        private DataRow _carteira;

        public CheckGisBDTasque(DataRow carteira)
        {
            _carteira = carteira;
            // 60 minutes expressed in seconds, so SQLCommandTimeout is 3600.
            this.SQLCommandTimeout = Convert.ToInt32(TimeSpan.FromMinutes(60).TotalSeconds);
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
            if (executionMode == TasqueExecutionModeEnum.Executar)
            {
                bool lInstalacaoOffline = executionInfo.GetPropertyValue<ExecucaoInfoPropertyEnum, bool>(ExecucaoInfoPropertyEnum.InstalacaoOffline);
                string pathOffline = executionInfo.GetPropertyValue<ExecucaoInfoPropertyEnum, string>(ExecucaoInfoPropertyEnum.InstalacaoOfflineBasePath);
                // In online installs the file read here is the one DownloadCheckGISTasque stored
                // in the download folder.
                string pathCheckGIS = lInstalacaoOffline ? pathOffline : HardCodedInfo.PastaDownload;
                if (Convert.ToBoolean(_carteira["BD_PC"]))
                {
                    string keyCommand;
                    ActualizadorGisInterop.GISPCHelper.GetCarteiraKeyCommand(
                            HardCodedInfo.CS,
                            executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.IdCliente).ToString(),
                            _carteira["servidor"].ToString(),
                            _carteira["bd"].ToString(),
                            out keyCommand
                    );
                    // Builds the key command, then a line holding only GO, then the script text,
                    // placing GO on its own line between them.
                    this.Texto = String.Format(
                        "{0}{1}GO{1}{2}",
                        keyCommand, Environment.NewLine,
                        File.ReadAllText(Path.Combine(pathCheckGIS, "CheckGIS.SQL"), Encoding.Default)
                    );
                }
                else
                {
                    this.Texto = File.ReadAllText(Path.Combine(pathCheckGIS, "CheckGIS.SQL"), Encoding.Default);
                }
                
                

            }
            // Set in every mode, while Texto is set only in Executar.
            this.ConnInfo = new SqlConnInfo(_carteira["servidor"].ToString(), _carteira["bd"].ToString(),
                executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(), executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PassUtilBD).ToString());
            this.ConnInfo.Pooling = false;
        }

        public override string ToString()
        {
            // The database name is blank when bd is DBNull, and the »»[PC]«« marker is added only
            // when bd is present and BD_PC is true.
            return String.Format("Check GIS da base de dados ({0}){1}.", Convert.IsDBNull(_carteira["bd"]) ? "" : Convert.ToString(_carteira["bd"]), Convert.IsDBNull(_carteira["bd"]) || !Convert.ToBoolean(_carteira["BD_PC"]) ? "" : " »»[PC]««");
        }
    }
}
