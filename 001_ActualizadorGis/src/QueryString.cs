/*
 * Builds the query string for the assistance address from fixed pairs. Each value is escaped with
 * Uri.EscapeDataString, so an "&" or "=" inside a value cannot split or merge pairs.
 */
using System;
using System.Collections.Generic;

namespace ActualizadorGis
{
    public static class QueryString
    {
        /// <summary>
        /// A query string com os dados da instalação para o endereço da assistência, por exemplo
        /// "?origem=CLIENTE&amp;servidor=...&amp;versaobd=12.0.0.0".
        /// </summary>
        public static string Build(string origem, InstalacaoInfo info)
        {
            List<string> pares = new List<string>();
            pares.Add("origem=" + Uri.EscapeDataString(origem));
            // Convert.ToString gives an empty string for a null client id, so the pair then
            // becomes "cliente=".
            pares.Add("cliente=" + Uri.EscapeDataString(Convert.ToString(info.Definicao(ExecucaoInfoPropertyEnum.IdCliente))));
            pares.Add("servidor=" + Uri.EscapeDataString(info.Servidor));
            pares.Add("bd=" + Uri.EscapeDataString(info.BDPrincipal));
            pares.Add("versaobd=" + Uri.EscapeDataString(info.VersaoBD.ToString()));
            pares.Add("versaoapp=" + Uri.EscapeDataString(info.VersaoGWApp.ToString()));
            pares.Add("maquina=" + Uri.EscapeDataString(Environment.MachineName));
            return "?" + string.Join("&", pares.ToArray());
        }
    }
}
