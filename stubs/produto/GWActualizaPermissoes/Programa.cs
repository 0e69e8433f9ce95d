// Substituto do GWActualizaPermissoes.exe (aplica um ficheiro de permissões de utilizadores/perfis a
// uma base de dados do GIS), usado só para correr e testar o ActualizadorGis em máquinas sem o produto.
// Uso: GWActualizaPermissoes.exe /s:"servidor" /d:"bd" /u:"utilizador" /p:"password" /f:"ficheiro".
// Sai com 1 se faltar /s, /d ou /f ou se o ficheiro não existir; senão lê-o e sai com 0. Cada chamada
// fica em <estado>/chamadas.log (sem a password); <estado> é ACTGIS_STANDINS ou
// %TEMP%/ActualizadorGisStandIns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SubstitutoGWActualizaPermissoes
{
    public static class Programa
    {
        public static int Main(string[] args)
        {
            var opcoes = new Dictionary<char, string>();
            foreach (string argumento in args.Where(a => a.Length >= 3 && a[0] == '/' && a[2] == ':'))
            {
                opcoes[char.ToLowerInvariant(argumento[1])] = argumento.Substring(3).Trim('"');
            }

            string pasta = Environment.GetEnvironmentVariable("ACTGIS_STANDINS");
            if (string.IsNullOrEmpty(pasta))
            {
                pasta = Path.Combine(Path.GetTempPath(), "ActualizadorGisStandIns");
            }
            Directory.CreateDirectory(pasta);
            File.AppendAllText(Path.Combine(pasta, "chamadas.log"), "GWActualizaPermissoes.exe "
                + string.Join(" ", args.Select(a => a.StartsWith("/p:", StringComparison.OrdinalIgnoreCase) ? "/p:****" : a))
                + Environment.NewLine);

            foreach (char opcao in new[] { 's', 'd', 'f' })
            {
                if (!opcoes.ContainsKey(opcao) || opcoes[opcao].Length == 0)
                {
                    Console.Error.WriteLine("GWActualizaPermissoes: falta a opção /{0}:. Uso: /s:\"servidor\" /d:\"bd\" /u:\"utilizador\" /p:\"password\" /f:\"ficheiro\"", opcao);
                    return 1;
                }
            }
            if (!File.Exists(opcoes['f']))
            {
                Console.Error.WriteLine("GWActualizaPermissoes: o ficheiro «{0}» não existe.", opcoes['f']);
                return 1;
            }

            int linhas = File.ReadAllLines(opcoes['f']).Count(l => l.Trim().Length > 0);
            Console.WriteLine("Ficheiro de permissões «{0}» ({1} linhas) processado na base de dados {2} de {3}.", opcoes['f'], linhas, opcoes['d'], opcoes['s']);
            return 0;
        }
    }
}
