// Substituto do GWServicoEventos.exe (o serviço Windows de eventos do GIS), usado só para correr e
// testar o ActualizadorGis em máquinas sem Windows. Como o real: "-service" instala o serviço
// "GWServicoEventos" (parado) e "-unregserver" retira-o, aqui no registo do substituto do
// System.ServiceProcess (<estado>/servicos). Cada chamada fica em <estado>/chamadas.log.
using System;
using System.IO;
using System.ServiceProcess;

namespace SubstitutoGWServicoEventos
{
    public static class Programa
    {
        public const string NomeServico = "GWServicoEventos";

        public static int Main(string[] args)
        {
            File.AppendAllText(Path.Combine(RegistoServicos.PastaEstado, "chamadas.log")
                , "GWServicoEventos.exe " + string.Join(" ", args) + Environment.NewLine);

            string opcao = args.Length == 1 ? args[0].TrimStart('-', '/').ToLowerInvariant() : "";
            switch (opcao)
            {
                case "service":
                    RegistoServicos.Registar(NomeServico);
                    Console.WriteLine("Serviço «{0}» instalado.", NomeServico);
                    return 0;
                case "unregserver":
                    RegistoServicos.Desregistar(NomeServico);
                    Console.WriteLine("Serviço «{0}» desinstalado.", NomeServico);
                    return 0;
                default:
                    Console.Error.WriteLine("Uso: GWServicoEventos.exe -service | -unregserver");
                    return 1;
            }
        }
    }
}
