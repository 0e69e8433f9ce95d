// Substituto do Microsoft SQL Server, usado só para correr e testar o ActualizadorGis em máquinas sem ele.
// Linha de comandos, pasta de dados (uma base = um ficheiro SQLite) e propriedades do servidor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SubstitutoSqlServer
{
    internal static class Programa
    {
        private static int Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The default port is 14330, not SQL Server's usual 1433.
            int porta = 14330;
            string pasta = "DATA", edicao = "Express Edition (64-bit)", versao = "15.0.2000.5";
            bool escutar = true;
            var execucoes = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < args.Length; i++)
            {
                string valor = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": porta = int.Parse(valor); i++; break;
                    case "--data": pasta = valor; i++; break;
                    case "--edition": edicao = valor; i++; break;
                    case "--version": versao = valor; i++; break;
                    case "--no-listen": escutar = false; break;
                    case "--run":
                        execucoes.Add(new KeyValuePair<string, string>(valor, args[i + 2]));
                        i += 2;
                        break;
                    default:
                        Console.Error.WriteLine("Uso: SqlServer --port N --data PASTA [--edition E] [--version V] [--run BD ficheiro.sql ...] [--no-listen]");
                        return 2;
                }
            }
            var servidor = new Servidor(pasta, edicao, versao);
            foreach (var execucao in execucoes)
            {
                if (!servidor.CorrerFicheiro(execucao.Key, execucao.Value))
                {
                    return 1;
                }
            }
            if (!escutar)
            {
                return 0;
            }
            // Listens only on the loopback address, so unlike SQL Server no other machine can
            // connect.
            var escuta = new TcpListener(IPAddress.Loopback, porta);
            escuta.Start();
            Console.WriteLine("A escutar em 127.0.0.1:" + porta);
            Console.Out.Flush();
            while (true)
            {
                TcpClient cliente = escuta.AcceptTcpClient();
                new Thread(() => new LigacaoTds(cliente, servidor).Correr()) { IsBackground = true }.Start();
            }
        }
    }

    internal sealed class Servidor
    {
        public readonly string Pasta, Edicao;
        public readonly Version Versao;
        private int sessoes = 50;

        public Servidor(string pasta, string edicao, string versao)
        {
            this.Pasta = Path.GetFullPath(pasta);
            this.Edicao = edicao;
            this.Versao = Version.Parse(versao);
            Directory.CreateDirectory(this.PastaBackup);
            // master is created as an empty SQLite file and holds none of the system tables of SQL
            // Server's master database.
            if (this.NomeReal("master") == null)
            {
                this.CriarBase("master");
            }
        }

        public string PastaBackup => Path.Combine(this.Pasta, "Backup");

        public int NivelPorOmissao => this.Versao.Major * 10;

        public long MicrosoftVersion => ((long)this.Versao.Major << 24) | ((long)this.Versao.Minor << 16) | (long)Math.Max(0, this.Versao.Build);

        public int NovaSessao() => Interlocked.Increment(ref this.sessoes);

        public string TextoVersao
        {
            get
            {
                string ano = new[] { "2005", "2008", "2012", "2014", "2016", "2017", "2019", "2022", "2025" }.ElementAtOrDefault(this.Versao.Major - 9) ?? "";
                return "Microsoft SQL Server " + ano + " (RTM) - " + this.Versao + " (X64) \n\tCopyright (C) " + ano
                    + " Microsoft Corporation\n\t" + this.Edicao + " on " + Environment.OSVersion.Platform + " (substituto do ActualizadorGis)\n";
            }
        }

        /// SERVERPROPERTY(nome); null para propriedades desconhecidas, como o SQL Server.
        public object Propriedade(string nome)
        {
            string e = this.Edicao.ToUpperInvariant();
            var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "Edition", this.Edicao }, { "ProductVersion", this.Versao.ToString() }, { "ProductMajorVersion", this.Versao.Major.ToString() },
                { "ProductMinorVersion", this.Versao.Minor.ToString() }, { "ProductBuild", this.Versao.Build.ToString() }, { "ProductLevel", "RTM" },
                { "EngineEdition", e.Contains("EXPRESS") ? 4L : e.Contains("ENTERPRISE") || e.Contains("DEVELOPER") || e.Contains("EVALUATION") ? 3L : 2L },
                { "ServerName", Environment.MachineName }, { "MachineName", Environment.MachineName }, { "Collation", "SQL_Latin1_General_CP1_CI_AS" },
                { "IsIntegratedSecurityOnly", 0L }, { "IsClustered", 0L }
            };
            return nome != null && valores.TryGetValue(nome, out object v) ? v : null;
        }

        public string Ficheiro(string nome) => Path.Combine(this.Pasta, nome + ".sqlite");

        /// Nome da base tal como está na pasta (sem distinguir maiúsculas), ou null se não existir.
        public string NomeReal(string nome) => this.Bases().FirstOrDefault(b => string.Equals(b, nome, StringComparison.OrdinalIgnoreCase));

        /// As bases da pasta de dados, master primeiro.
        public List<string> Bases() => Directory.GetFiles(this.Pasta, "*.sqlite").Select(f => Path.GetFileNameWithoutExtension(f))
            .OrderBy(b => b.Equals("master", StringComparison.OrdinalIgnoreCase) ? "" : b, StringComparer.OrdinalIgnoreCase).ToList();

        public void CriarBase(string nome)
        {
            // Names that are empty, longer than 128 characters, start with a dot or hold path
            // characters are refused here. They get number 1801, which SQL Server uses for a
            // database that already exists.
            if (nome.Length == 0 || nome.Length > 128 || nome.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || nome.IndexOfAny(new[] { '\\', ':' }) >= 0 || nome.StartsWith("."))
            {
                throw new ErroSql(1801, "Nome de base de dados inválido para o substituto: '" + nome + "'.");
            }
            if (this.NomeReal(nome) != null)
            {
                throw new ErroSql(1801, "Database '" + nome + "' already exists. Choose a different database name.");
            }
            this.GravarNivel(nome, this.NivelPorOmissao);
        }

        /// O nível de compatibilidade fica no user_version do ficheiro (0 = o do servidor).
        public int LerNivel(string nome)
        {
            var cabecalho = new byte[64];
            using (var f = new FileStream(this.Ficheiro(nome), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                int lidos = f.Read(cabecalho, 0, 64);
                int nivel = lidos < 64 ? 0 : (cabecalho[60] << 24) | (cabecalho[61] << 16) | (cabecalho[62] << 8) | cabecalho[63];
                return nivel == 0 ? this.NivelPorOmissao : nivel;
            }
        }

        public void GravarNivel(string nome, int nivel)
        {
            using (var ligacao = new SqliteConnection("Data Source=" + this.Ficheiro(nome) + ";Pooling=False"))
            {
                ligacao.Open();
                using (var comando = ligacao.CreateCommand())
                {
                    comando.CommandText = "PRAGMA user_version = " + nivel;
                    comando.ExecuteNonQuery();
                }
            }
        }

        /// --run: corre um ficheiro T-SQL, lote a lote (separados por linhas GO), na base indicada.
        public bool CorrerFicheiro(string bd, string ficheiro)
        {
            if (this.NomeReal(bd) == null)
            {
                this.CriarBase(bd);
            }
            using (var sessao = new Sessao(this, new SaidaConsola()))
            {
                sessao.Abrir(bd);
                foreach (string lote in Regex.Split(File.ReadAllText(ficheiro), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (lote.Trim().Length > 0 && !sessao.ExecutarLote(lote, null))
                    {
                        Console.Error.WriteLine("Erro em " + ficheiro + " (base " + bd + ").");
                        return false;
                    }
                }
            }
            return true;
        }
    }

    /// Saída do modo --run: mensagens e linhas na consola.
    internal sealed class SaidaConsola : Saida
    {
        public override void Colunas(Coluna[] colunas) => Console.WriteLine(string.Join("\t", colunas.Select(c => c.Nome)));

        public override void Linha(Coluna[] colunas, object[] valores) => Console.WriteLine(string.Join("\t", valores.Select(v => v == null ? "NULL" : Convert.ToString(v, CultureInfo.InvariantCulture))));

        public override void Feito(long? linhas, bool consulta, bool erro)
        {
        }

        public override void Erro(int numero, int classe, string mensagem) => Console.Error.WriteLine("Msg " + numero + ", Level " + classe + ": " + mensagem);

        public override void Info(int numero, string mensagem) => Console.WriteLine(mensagem);

        public override void MudouBase(string antiga, string nova)
        {
        }
    }
}
