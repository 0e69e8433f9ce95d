// Substituto do SetupGWServer.exe (o instalador das aplicações COM+ do GIS), usado só para correr e
// testar o ActualizadorGis em máquinas sem Windows/COM+. Instala e remove, no catálogo do substituto do
// COMAdmin (<estado>/comadmin.xml), as aplicações COM+ que o ActualizadorGis procura (PararCOMs,
// MoveGWParamCOM, DealWithFicheirosRecibosCOM). Cada chamada fica em <estado>/chamadas.log.
//   instalar:   SetupGWServer.exe '/i<servidor GISParam>' '/a<servidor RunOrders>' '/e<servidor I2SSRV>' '/c<servidor BD>;<password>' /s
//   desinstalar: SetupGWServer.exe /u /s
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using COMAdmin;

namespace SubstitutoSetupGWServer
{
    public static class Programa
    {
        /// <summary>
        /// Aplicação COM+, a opção que dá o servidor onde corre, e os seus componentes (CLSID, ProgID).
        /// Os CLSID de GWParam e FicheirosRecibos são os que o ActualizadorGis move; os outros derivam do nome.
        /// </summary>
        private static readonly Tuple<string, char, string[][]>[] Aplicacoes =
        {
            Tuple.Create("GISMed", 'i', new[]
            {
                new[] { "{E68D2C5A-D66B-4545-A334-9C767FE7FA38}", "GWParam" },
                new[] { "{0F0B30E7-1C2F-400B-88E2-3D8B494396E4}", "FicheirosRecibos" },
            }),
            Tuple.Create("MIROVANSrv", 'i', new string[0][]),
            Tuple.Create("GISFESRV", 'i', new string[0][]),
            Tuple.Create("GISMedEventos", 'a', new[] { new[] { ClsidDe("RunOrders1Server"), "RunOrders1Server" } }),
            Tuple.Create("I2SSRV", 'e', new[] { new[] { ClsidDe("I2SSRV"), "I2SSRV" } }),
        };

        public static int Main(string[] args)
        {
            // No Windows, as plicas chegam ao programa; o Mono tira-as ao partir a linha de comandos.
            List<string> argumentos = args.Select(a => a.Trim('\'')).ToList();
            var opcoes = new Dictionary<char, string>();
            foreach (string argumento in argumentos.Where(a => a.Length >= 2 && a[0] == '/'))
            {
                opcoes[char.ToLowerInvariant(argumento[1])] = argumento.Substring(2);
            }

            File.AppendAllText(Path.Combine(CatalogoStandIn.PastaEstado, "chamadas.log"), "SetupGWServer.exe "
                + string.Join(" ", argumentos.Select(a => a.StartsWith("/c", StringComparison.OrdinalIgnoreCase) && a.Contains(';')
                    ? a.Substring(0, a.IndexOf(';') + 1) + "****" : a))
                + Environment.NewLine);

            if (opcoes.ContainsKey('u'))
            {
                foreach (var aplicacao in Aplicacoes)
                {
                    if (CatalogoStandIn.RemoverAplicacao(aplicacao.Item1))
                    {
                        Console.WriteLine("Aplicação COM+ «{0}» removida.", aplicacao.Item1);
                    }
                }
                return 0;
            }

            foreach (char opcao in new[] { 'i', 'a', 'e', 'c' })
            {
                if (!opcoes.ContainsKey(opcao))
                {
                    Console.Error.WriteLine("SetupGWServer: falta a opção /{0}. Uso: SetupGWServer.exe /i<servidor> /a<servidor> /e<servidor> /c<servidor BD>;<password> [/s] | /u [/s]", opcao);
                    return 1;
                }
            }

            foreach (var aplicacao in Aplicacoes)
            {
                CatalogoStandIn.AdicionarAplicacao(aplicacao.Item1
                    , new Dictionary<string, object> { { "ApplicationProxyServerName", opcoes[aplicacao.Item2] } });
                foreach (string[] componente in aplicacao.Item3)
                {
                    CatalogoStandIn.AdicionarComponente(aplicacao.Item1, componente[0], componente[1]
                        , new Dictionary<string, object> { { "ConstructionEnabled", true }, { "ConstructorString", opcoes['c'] } });
                }
                Console.WriteLine("Aplicação COM+ «{0}» instalada (servidor: {1}).", aplicacao.Item1, opcoes[aplicacao.Item2]);
            }
            return 0;
        }

        private static string ClsidDe(string nome)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(nome))).ToString("B").ToUpperInvariant();
            }
        }
    }
}
