using System;
using System.IO;
using ActualizadorGis.MIROVANWebServiceConfigCli;

namespace ActualizadorGis
{
    /// <summary>
    /// Acesso ao serviço Transfer3G da MIROVAN pelo proxy WebServiceConfigCli, no endereço da
    /// definição ActualizadorGis_WebServiceConfigCli_WebServiceConfigCli.
    /// </summary>
    public static class MIROVANWebService
    {
        public static WebServiceConfigCli CriarServico(string codigoCarteira, string passwordCarteira)
        {
            WebServiceConfigCli servico = new WebServiceConfigCli();
            servico.Url = Properties.Settings.Default.ActualizadorGis_WebServiceConfigCli_WebServiceConfigCli;
            AuthHeader autenticacao = new AuthHeader();
            autenticacao.SABC = codigoCarteira;
            autenticacao.SXPTO = passwordCarteira;
            servico.AuthHeaderValue = autenticacao;
            return servico;
        }

        /// <summary>
        /// Envia o ficheiro DAT da base de dados principal; devolve a resposta do serviço.
        /// </summary>
        public static bool SavePCFile(string filePath, string codigoCarteira, string passwordCarteira)
        {
            using (WebServiceConfigCli servico = CriarServico(codigoCarteira, passwordCarteira))
            {
                PCWebParam parametro = new PCWebParam();
                parametro.ServidorEntrada = HardCodedInfo.Definicao("Servidor", "");
                parametro.BaseDadosEntrada = HardCodedInfo.Definicao("BDPrincipal", "");
                parametro.File = Convert.ToBase64String(File.ReadAllBytes(filePath));
                return servico.SavePCFile(parametro);
            }
        }
    }
}
