/*
 * A task that reads the whole SYS_CFG table of one carteira's database, turns it into XML and
 * sends it, with the carteira's server and database names, to a configuration web service. Only
 * the Executar mode does any work; every other mode returns success at once, and the service's
 * reply becomes the task log.
 */
using System;
using System.Data;
using System.IO;
using GWCommonNET;
using ActualizadorGis.MIROVANWebServiceConfigCli;

namespace ActualizadorGis
{
    /// <summary>
    /// Guarda na MIROVAN (Transfer3G) a configuração de ligação de uma carteira e a sua SYS_CFG.
    /// Em teste não envia nada.
    /// </summary>
    public class GuardarDadosClienteTransfer3GTasque : TasqueBase
    {
        private readonly DataRow _carteira;

        public GuardarDadosClienteTransfer3GTasque(DataRow carteira)
            : base(string.Format("Guardar dados da carteira {0} na MIROVAN.", carteira["nome"]))
        {
            _carteira = carteira;
        }

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }

        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
        {
            log = "";
            if (executionMode != TasqueExecutionModeEnum.Executar)
            {
                return TasqueResultEnum.Sucesso;
            }

            DataTable sysCfg;
            // The server and database come from the carteira row, while the SQL login and password
            // come from the execution info.
            SqlConnInfo connInfo = new SqlConnInfo(_carteira["servidor"].ToString(), _carteira["bd"].ToString(),
                executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.UtilizadorBD).ToString(), executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.PassUtilBD).ToString());
            connInfo.Pooling = false;
            using (SqlDA dal = new SqlDA(connInfo, "GuardarDadosClienteTransfer3GTasque"))
            {
                sysCfg = dal.ExecuteDataTable(new SqlQueryInfo("SELECT * FROM SYS_CFG", "SYS_CFG"));
            }
            StringWriter xml = new StringWriter();
            // The XML text is sent as the SXML of a single query named SYS_CFG inside the WebParam
            // below.
            sysCfg.WriteXml(xml);

            QueryXML query = new QueryXML();
            query.SNomeQuery = "SYS_CFG";
            query.SXML = xml.ToString();
            WebParam config = new WebParam();
            config.SServidor = _carteira["servidor"].ToString();
            config.SBaseDados = _carteira["bd"].ToString();
            config.ListaQuerys = new QueryXML[] { query };

            // The service is opened with the execution's Codigo and Password and disposed once its
            // reply is in log; exceptions from the database or the service are not caught here, so
            // the success below is reached only when both calls return.
            using (WebServiceConfigCli servico = MIROVANWebService.CriarServico(
                executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.Codigo).ToString(), executionInfo.GetPropertyValue(ExecucaoInfoPropertyEnum.Password).ToString()))
            {
                log = servico.SaveConfiguracao(config);
            }
            return TasqueResultEnum.Sucesso;
        }
    }
}
