// Substituto do Microsoft SQL Server, usado só para correr e testar o ActualizadorGis em máquinas sem ele.
// Uma sessão: a base de dados aberta (ficheiro SQLite), a execução dos lotes e as instruções próprias do SQL Server.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SubstitutoSqlServer
{
    /// Para onde vão os resultados de um lote: tokens TDS ou a consola.
    internal abstract class Saida
    {
        public abstract void Colunas(Coluna[] colunas);
        public abstract void Linha(Coluna[] colunas, object[] valores);
        public abstract void Feito(long? linhas, bool consulta, bool erro);
        public abstract void Erro(int numero, int classe, string mensagem);
        public abstract void Info(int numero, string mensagem);
        public abstract void MudouBase(string antiga, string nova);
    }

    internal enum TipoColuna
    {
        Bit, Int, BigInt, Float, Decimal, DataHora, Guid, Texto, TextoMax, Binario, BinarioMax
    }

    internal sealed class Coluna
    {
        public string Nome;
        public TipoColuna Tipo;
        public byte Precisao = 38;
        public byte Escala;
    }

    internal sealed class Resultado
    {
        public string[] Nomes;
        public string[] Declarados;
        public List<object[]> Linhas;
        public long? Afectadas;
    }

    internal sealed class Sessao : IDisposable
    {
        private const string Catalogo =
            "CREATE TABLE sys.databases(name NVARCHAR(128) COLLATE NOCASE, database_id INT, create_date DATETIME, compatibility_level TINYINT, "
            + "collation_name NVARCHAR(128), state TINYINT, state_desc NVARCHAR(60), recovery_model_desc NVARCHAR(60), is_read_only BIT);"
            + "CREATE TABLE sys.database_files(file_id INT, type TINYINT, type_desc NVARCHAR(60), name NVARCHAR(128) COLLATE NOCASE, "
            + "physical_name NVARCHAR(260), state TINYINT, state_desc NVARCHAR(60), size INT, max_size INT);"
            + "CREATE TABLE sys.objects(name NVARCHAR(128) COLLATE NOCASE, object_id INT, schema_id INT, type CHAR(2) COLLATE NOCASE, type_desc NVARCHAR(60));"
            + "CREATE TABLE INFORMATION_SCHEMA.TABLES(TABLE_CATALOG NVARCHAR(128) COLLATE NOCASE, TABLE_SCHEMA NVARCHAR(128) COLLATE NOCASE, "
            + "TABLE_NAME NVARCHAR(128) COLLATE NOCASE, TABLE_TYPE VARCHAR(10));"
            + "CREATE TABLE INFORMATION_SCHEMA.VIEWS(TABLE_CATALOG NVARCHAR(128) COLLATE NOCASE, TABLE_SCHEMA NVARCHAR(128) COLLATE NOCASE, "
            + "TABLE_NAME NVARCHAR(128) COLLATE NOCASE, VIEW_DEFINITION NVARCHAR(4000), CHECK_OPTION VARCHAR(7), IS_UPDATABLE VARCHAR(2));"
            + "CREATE TABLE INFORMATION_SCHEMA.COLUMNS(TABLE_CATALOG NVARCHAR(128) COLLATE NOCASE, TABLE_SCHEMA NVARCHAR(128) COLLATE NOCASE, "
            + "TABLE_NAME NVARCHAR(128) COLLATE NOCASE, COLUMN_NAME NVARCHAR(128) COLLATE NOCASE, ORDINAL_POSITION INT, COLUMN_DEFAULT NVARCHAR(4000), "
            + "IS_NULLABLE VARCHAR(3), DATA_TYPE NVARCHAR(128));";

        private const string Preencher =
            "INSERT INTO sys.objects SELECT name, rowid, 1, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'TR' END, "
            + "CASE type WHEN 'table' THEN 'USER_TABLE' WHEN 'view' THEN 'VIEW' ELSE 'SQL_TRIGGER' END FROM main.sqlite_master "
            + "WHERE type IN ('table', 'view', 'trigger') AND name NOT LIKE 'sqlite!_%' ESCAPE '!';"
            + "INSERT INTO INFORMATION_SCHEMA.TABLES SELECT $base, 'dbo', name, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END "
            + "FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!';"
            + "INSERT INTO INFORMATION_SCHEMA.VIEWS SELECT $base, 'dbo', name, substr(sql, 1, 4000), 'NONE', 'NO' FROM main.sqlite_master WHERE type = 'view';"
            + "INSERT INTO INFORMATION_SCHEMA.COLUMNS SELECT $base, 'dbo', m.name, p.name, p.cid + 1, p.dflt_value, CASE p.\"notnull\" WHEN 0 THEN 'YES' ELSE 'NO' END, "
            + "lower(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END) "
            + "FROM main.sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!';";

        private readonly Servidor servidor;
        private readonly Saida saida;
        private SqliteConnection ligacao;
        private Dictionary<string, object> parametros;
        private string fonte;
        private bool semContagem;
        private int transacoes;
        public readonly int Id;

        public Sessao(Servidor servidor, Saida saida)
        {
            this.servidor = servidor;
            this.saida = saida;
            this.Id = servidor.NovaSessao();
        }

        public string Base { get; private set; }

        /// Abre a base (false se não existir), com o catálogo do SQL Server em tabelas temporárias.
        public bool Abrir(string nome)
        {
            string real = this.servidor.NomeReal(nome);
            if (real == null)
            {
                return false;
            }
            if (this.transacoes > 0)
            {
                throw new ErroSql(226, "USE não é suportado dentro de uma transacção pelo substituto.");
            }
            var nova = new SqliteConnection("Data Source=" + this.servidor.Ficheiro(real) + ";Mode=ReadWrite;Pooling=False");
            nova.Open();
            raw.sqlite3_busy_timeout(nova.Handle, 30000);
            using (var comando = nova.CreateCommand())
            {
                comando.CommandText = "PRAGMA foreign_keys = ON; ATTACH ':memory:' AS sys; ATTACH ':memory:' AS INFORMATION_SCHEMA;" + Catalogo;
                comando.ExecuteNonQuery();
            }
            nova.CreateFunction<string, object>("serverproperty", p => this.servidor.Propriedade(p));
            nova.CreateFunction("db_name", () => this.Base);
            nova.CreateFunction<string, long?>("len", t => t == null ? (long?)null : t.TrimEnd(' ').Length, true);
            nova.CreateFunction<string, string, long?>("charindex", (a, b) => a == null || b == null ? (long?)null : b.IndexOf(a, StringComparison.OrdinalIgnoreCase) + 1, true);
            nova.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
            if (this.ligacao != null)
            {
                this.ligacao.Dispose();
            }
            this.ligacao = nova;
            this.Base = real;
            return true;
        }

        /// Pedido com o estado "reset connection" (ligação reutilizada do pool).
        public void Repor(string baseLogin)
        {
            if (this.transacoes > 0)
            {
                this.Transacao("ROLLBACK", false);
            }
            this.semContagem = false;
            if (!string.Equals(this.Base, baseLogin, StringComparison.OrdinalIgnoreCase))
            {
                this.Abrir(baseLogin);
            }
        }

        /// Executa um lote; devolve false se parou num erro (já enviado para a saída).
        public bool ExecutarLote(string lote, Dictionary<string, object> parametros)
        {
            this.parametros = parametros ?? new Dictionary<string, object>();
            this.fonte = lote;
            try
            {
                foreach (Instrucao instrucao in Sql.Dividir(Sql.Analisar(lote)))
                {
                    this.Executar(instrucao);
                }
                return true;
            }
            catch (Exception e)
            {
                var erro = e as ErroSql;
                this.saida.Erro(erro == null ? 50000 : erro.Numero, erro == null ? 16 : erro.Classe, e.Message);
                this.saida.Feito(null, false, true);
                return false;
            }
        }

        private void Executar(Instrucao ins)
        {
            if (ins.Bloco != null)
            {
                ins.Bloco.ForEach(this.Executar);
            }
            else if (ins.Se)
            {
                if (Convert.ToInt64(this.Escalar(ins.Simbolos, 0, "SELECT CASE WHEN ", " THEN 1 ELSE 0 END") ?? 0L) != 0)
                {
                    this.Executar(ins.Entao);
                }
                else if (ins.Senao != null)
                {
                    this.Executar(ins.Senao);
                }
            }
            else
            {
                this.ExecutarSimples(ins.Simbolos);
            }
        }

        private void ExecutarSimples(List<Simbolo> s)
        {
            Simbolo p1 = s.Count > 1 ? s[1] : null;
            switch (s[0].Tipo == TipoSimbolo.Palavra ? s[0].Valor : "")
            {
                case "SET":
                    if (p1 == null || p1.Tipo != TipoSimbolo.Palavra)
                    {
                        throw new ErroSql(50000, "O substituto do SQL Server não suporta variáveis T-SQL.");
                    }
                    if (p1.E("NOCOUNT"))
                    {
                        this.semContagem = s.Count > 2 && s[2].E("ON");
                    }
                    this.saida.Feito(null, false, false);
                    return;
                case "DECLARE":
                    throw new ErroSql(50000, "O substituto do SQL Server não suporta variáveis T-SQL.");
                case "USE":
                    string antiga = this.Base;
                    if (p1 == null || !this.Abrir(p1.Valor))
                    {
                        throw new ErroSql(911, "Database '" + (p1 == null ? "" : p1.Valor) + "' does not exist. Make sure that the name is entered correctly.");
                    }
                    this.saida.MudouBase(antiga, this.Base);
                    this.saida.Feito(null, false, false);
                    return;
                case "PRINT":
                    this.saida.Info(0, Convert.ToString(this.Escalar(s, 1, "SELECT ", ""), CultureInfo.InvariantCulture) ?? "");
                    return;
                case "BACKUP":
                    this.Backup(s);
                    return;
                case "CREATE" when p1 != null && p1.E("DATABASE") && s.Count > 2:
                    this.servidor.CriarBase(s[2].Valor);
                    this.saida.Feito(null, false, false);
                    return;
                case "ALTER" when p1 != null && p1.E("DATABASE"):
                    if (s.Count < 7 || !s[3].E("SET") || !s[4].E("COMPATIBILITY_LEVEL") || !s[5].Op("=") || s[6].Tipo != TipoSimbolo.Numero)
                    {
                        throw new ErroSql(50000, "O substituto do SQL Server só suporta ALTER DATABASE ... SET COMPATIBILITY_LEVEL = n.");
                    }
                    string bd = s[2].E("CURRENT") ? this.Base : this.servidor.NomeReal(s[2].Valor);
                    if (bd == null)
                    {
                        this.saida.Erro(5011, 14, "User does not have permission to alter database '" + s[2].Valor + "', the database does not exist, or the database is not in a state that allows access checks.");
                        throw new ErroSql(5069, "ALTER DATABASE statement failed.");
                    }
                    this.MudarNivel(bd, s[6].Valor);
                    return;
                case "EXEC":
                case "EXECUTE":
                    this.Exec(s);
                    return;
                case "BEGIN":
                case "COMMIT":
                case "ROLLBACK":
                    this.Transacao(s[0].Valor, true);
                    return;
            }
            var lista = Sql.ListaSelect(s);
            foreach (Resultado r in this.Correr(Sql.Reescrever(this.fonte, s, 0, this.Variavel)))
            {
                if (r.Nomes == null)
                {
                    this.saida.Feito(this.semContagem ? null : r.Afectadas, false, false);
                    continue;
                }
                Coluna[] colunas = Tipificar(r, lista, this.TipoDeParametro);
                this.saida.Colunas(colunas);
                r.Linhas.ForEach(l => this.saida.Linha(colunas, l));
                this.saida.Feito(this.semContagem ? null : (long?)r.Linhas.Count, true, false);
            }
        }

        public void Transacao(string comando, bool responder)
        {
            if (comando == "BEGIN" && this.transacoes++ == 0)
            {
                this.Correr("BEGIN");
            }
            else if (comando != "BEGIN" && this.transacoes == 0)
            {
                throw new ErroSql(comando == "COMMIT" ? 3902 : 3903, "The " + comando + " TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            }
            else if (comando == "ROLLBACK" || (comando == "COMMIT" && --this.transacoes == 0))
            {
                this.transacoes = 0;
                this.Correr(comando);
            }
            if (responder)
            {
                this.saida.Feito(null, false, false);
            }
        }

        private object Escalar(List<Simbolo> s, int de, string antes, string depois)
        {
            Resultado r = this.Correr(antes + Sql.Reescrever(this.fonte, s, de, this.Variavel) + depois).FirstOrDefault(x => x.Nomes != null);
            return r == null || r.Linhas.Count == 0 ? null : r.Linhas[0][0];
        }

        private string Variavel(string nome)
        {
            switch (nome)
            {
                case "@@VERSION": return Sql.Literal(this.servidor.TextoVersao);
                case "@@MICROSOFTVERSION": return Sql.Numero(this.servidor.MicrosoftVersion);
                case "@@SERVERNAME": return Sql.Literal(Environment.MachineName);
                case "@@SPID": return Sql.Numero(this.Id);
                case "@@ROWCOUNT": return "changes()";
                case "@@IDENTITY": return "last_insert_rowid()";
                case "@@TRANCOUNT": return Sql.Numero(this.transacoes);
                case "@@ERROR": return "0";
                case "@@LANGUAGE": return "'us_english'";
                default: return null;
            }
        }

        /// EXEC [dbo.]sp_dbcmptlevel @dbname = N'x', @new_cmptlevel = n (ou argumentos por posição).
        private void Exec(List<Simbolo> s)
        {
            int j = 1;
            if (j + 1 < s.Count && s[j].Identificador("dbo") && s[j + 1].Op("."))
            {
                j += 2;
            }
            string nome = j < s.Count ? s[j].Valor : "";
            var argumentos = new List<KeyValuePair<string, object>>();
            for (j++; j < s.Count; j++)
            {
                string chave = null;
                if (s[j].Tipo == TipoSimbolo.Variavel && j + 1 < s.Count && s[j + 1].Op("="))
                {
                    chave = s[j].Valor;
                    j += 2;
                }
                if (j < s.Count && !s[j].Op(","))
                {
                    Simbolo v = s[j];
                    object valor = v.Tipo == TipoSimbolo.Texto ? v.Valor
                        : v.Tipo == TipoSimbolo.Numero ? (object)v.Original
                        : v.Tipo == TipoSimbolo.Variavel && this.parametros.TryGetValue(v.Original, out object p) ? p
                        : v.E("NULL") ? null : v.Original;
                    argumentos.Add(new KeyValuePair<string, object>(chave, valor));
                }
            }
            this.Procedimento(nome, argumentos);
        }

        /// Procedimento chamado por EXEC ou por RPC com nome.
        public void Procedimento(string nome, List<KeyValuePair<string, object>> argumentos)
        {
            if (!nome.Equals("sp_dbcmptlevel", StringComparison.OrdinalIgnoreCase) && !nome.Equals("dbo.sp_dbcmptlevel", StringComparison.OrdinalIgnoreCase))
            {
                throw new ErroSql(2812, "Could not find stored procedure '" + nome + "'.");
            }
            Func<string, int, object> argumento = (chave, posicao) =>
            {
                var porNome = argumentos.Where(a => string.Equals(a.Key, chave, StringComparison.OrdinalIgnoreCase)).ToList();
                return porNome.Count > 0 ? porNome[0].Value : posicao < argumentos.Count && argumentos[posicao].Key == null ? argumentos[posicao].Value : null;
            };
            string pedido = Convert.ToString(argumento("@dbname", 0), CultureInfo.InvariantCulture);
            object nivel = argumento("@new_cmptlevel", 1);
            string bd = pedido == null ? null : this.servidor.NomeReal(pedido);
            if (bd == null)
            {
                throw new ErroSql(15010, "The database '" + pedido + "' does not exist. Supply a valid database name. To see available databases, use sys.databases.");
            }
            if (nivel == null)
            {
                this.saida.Info(15054, "The current compatibility level is " + this.servidor.LerNivel(bd) + ".");
                this.saida.Feito(null, false, false);
                return;
            }
            this.MudarNivel(bd, Convert.ToString(nivel, CultureInfo.InvariantCulture));
        }

        private void MudarNivel(string bd, string texto)
        {
            int minimo = this.servidor.Versao.Major <= 10 ? 80 : this.servidor.Versao.Major == 11 ? 90 : 100;
            var validos = new List<int>();
            for (int n = minimo; n <= this.servidor.NivelPorOmissao; n += 10)
            {
                validos.Add(n);
            }
            if (!int.TryParse(texto, out int nivel) || !validos.Contains(nivel))
            {
                throw new ErroSql(15048, "Valid values of the database compatibility level are " + string.Join(", ", validos.Take(validos.Count - 1))
                    + ", or " + validos.Last() + ".");
            }
            this.servidor.GravarNivel(bd, nivel);
            this.saida.Feito(null, false, false);
        }

        /// BACKUP DATABASE [x] TO DISK = 'ficheiro': cópia do ficheiro SQLite (API de backup do SQLite).
        private void Backup(List<Simbolo> s)
        {
            if (s.Count < 7 || !s[1].E("DATABASE") || !s[3].E("TO") || !s[4].E("DISK") || !s[5].Op("=") || s[6].Tipo != TipoSimbolo.Texto)
            {
                throw new ErroSql(50000, "O substituto do SQL Server só suporta BACKUP DATABASE [x] TO DISK = 'ficheiro'.");
            }
            string bd = this.servidor.NomeReal(s[2].Valor);
            if (bd == null)
            {
                this.saida.Erro(911, 16, "Database '" + s[2].Valor + "' does not exist. Make sure that the name is entered correctly.");
                throw new ErroSql(3013, "BACKUP DATABASE is terminating abnormally.");
            }
            string destino = Path.IsPathRooted(s[6].Valor) ? s[6].Valor : Path.Combine(this.servidor.PastaBackup, s[6].Valor);
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(destino))))
            {
                this.saida.Erro(3201, 16, "Cannot open backup device '" + destino + "'. Operating system error 3(The system cannot find the path specified.).");
                throw new ErroSql(3013, "BACKUP DATABASE is terminating abnormally.");
            }
            var relogio = Stopwatch.StartNew();
            File.Delete(destino);
            using (var origem = new SqliteConnection("Data Source=" + this.servidor.Ficheiro(bd) + ";Mode=ReadOnly;Pooling=False"))
            using (var copia = new SqliteConnection("Data Source=" + destino + ";Pooling=False"))
            {
                origem.Open();
                origem.BackupDatabase(copia);
            }
            long paginas = (new FileInfo(destino).Length + 8191) / 8192;
            double segundos = Math.Max(relogio.Elapsed.TotalSeconds, 0.001);
            this.saida.Info(4035, "Processed " + paginas + " pages for database '" + bd + "', file '" + bd + "' on file 1.");
            this.saida.Info(3014, string.Format(CultureInfo.InvariantCulture, "BACKUP DATABASE successfully processed {0} pages in {1:0.000} seconds ({2:0.000} MB/sec).",
                paginas, segundos, paginas * 8192 / 1048576.0 / segundos));
            this.saida.Feito(null, false, false);
        }

        /// sys.* e INFORMATION_SCHEMA.* a partir da pasta de dados, dos ficheiros e do sqlite_master.
        private void AtualizarCatalogo()
        {
            using (var comando = this.ligacao.CreateCommand())
            {
                comando.CommandText = "DELETE FROM sys.databases; DELETE FROM sys.database_files; DELETE FROM sys.objects; DELETE FROM INFORMATION_SCHEMA.TABLES;"
                    + "DELETE FROM INFORMATION_SCHEMA.VIEWS; DELETE FROM INFORMATION_SCHEMA.COLUMNS;"
                    + "INSERT INTO sys.database_files VALUES (1, 0, 'ROWS', $base, $ficheiro, 0, 'ONLINE', $paginas, -1);" + Preencher;
                string ficheiro = this.servidor.Ficheiro(this.Base);
                comando.Parameters.AddWithValue("$base", this.Base);
                comando.Parameters.AddWithValue("$ficheiro", ficheiro);
                comando.Parameters.AddWithValue("$paginas", (new FileInfo(ficheiro).Length + 8191) / 8192);
                comando.ExecuteNonQuery();
                comando.CommandText = "INSERT INTO sys.databases VALUES ($nome, $id, $data, $nivel, 'SQL_Latin1_General_CP1_CI_AS', 0, 'ONLINE', 'SIMPLE', 0)";
                List<string> bases = this.servidor.Bases();
                for (int i = 0; i < bases.Count; i++)
                {
                    comando.Parameters.Clear();
                    comando.Parameters.AddWithValue("$nome", bases[i]);
                    comando.Parameters.AddWithValue("$id", i == 0 ? 1 : i + 4);
                    comando.Parameters.AddWithValue("$data", File.GetCreationTime(this.servidor.Ficheiro(bases[i])).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    comando.Parameters.AddWithValue("$nivel", this.servidor.LerNivel(bases[i]));
                    comando.ExecuteNonQuery();
                }
            }
        }

        /// Corre SQL (já reescrito) no SQLite, instrução a instrução, e devolve os resultados.
        private List<Resultado> Correr(string sql)
        {
            if (Regex.IsMatch(sql, @"\b(sys|INFORMATION_SCHEMA)\b", RegexOptions.IgnoreCase))
            {
                this.AtualizarCatalogo();
            }
            var resultados = new List<Resultado>();
            sqlite3 bd = this.ligacao.Handle;
            string resto = sql;
            while (!string.IsNullOrWhiteSpace(resto))
            {
                if (raw.sqlite3_prepare_v2(bd, resto, out sqlite3_stmt st, out resto) != raw.SQLITE_OK)
                {
                    throw ErroSqlite(bd);
                }
                if (st == null || st.IsInvalid)
                {
                    continue;
                }
                try
                {
                    resultados.Add(this.Passos(bd, st));
                }
                finally
                {
                    st.Dispose();
                }
            }
            return resultados;
        }

        private Resultado Passos(sqlite3 bd, sqlite3_stmt st)
        {
            for (int k = 1; k <= raw.sqlite3_bind_parameter_count(st); k++)
            {
                string nome = raw.sqlite3_bind_parameter_name(st, k).utf8_to_string();
                if (nome == null || !this.parametros.TryGetValue(nome, out object v))
                {
                    throw new ErroSql(137, "Must declare the scalar variable \"" + nome + "\".", 15);
                }
                v = v is bool b ? (b ? 1L : 0L) : v is decimal || v is float ? Convert.ToDouble(v) : v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    : v is Guid g ? g.ToString().ToUpperInvariant() : v is DateTimeOffset o ? o.ToString("yyyy-MM-dd HH:mm:ss.fffffffzzz") : v;
                int rc = v == null ? raw.sqlite3_bind_null(st, k)
                    : v is long || v is int || v is short || v is byte ? raw.sqlite3_bind_int64(st, k, Convert.ToInt64(v))
                    : v is double x ? raw.sqlite3_bind_double(st, k, x)
                    : v is byte[] bytes ? raw.sqlite3_bind_blob(st, k, bytes)
                    : raw.sqlite3_bind_text(st, k, Convert.ToString(v, CultureInfo.InvariantCulture));
            }
            int n = raw.sqlite3_column_count(st);
            var r = new Resultado();
            if (n > 0)
            {
                r.Nomes = Enumerable.Range(0, n).Select(i => raw.sqlite3_column_name(st, i).utf8_to_string()).ToArray();
                r.Declarados = Enumerable.Range(0, n).Select(i => raw.sqlite3_column_decltype(st, i).utf8_to_string()).ToArray();
                r.Linhas = new List<object[]>();
            }
            int passo;
            while ((passo = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                var linha = new object[n];
                for (int i = 0; i < n; i++)
                {
                    switch (raw.sqlite3_column_type(st, i))
                    {
                        case raw.SQLITE_INTEGER: linha[i] = raw.sqlite3_column_int64(st, i); break;
                        case raw.SQLITE_FLOAT: linha[i] = raw.sqlite3_column_double(st, i); break;
                        case raw.SQLITE_TEXT: linha[i] = raw.sqlite3_column_text(st, i).utf8_to_string(); break;
                        case raw.SQLITE_BLOB: linha[i] = raw.sqlite3_column_blob(st, i).ToArray(); break;
                    }
                }
                r.Linhas?.Add(linha);
            }
            if (passo != raw.SQLITE_DONE)
            {
                throw ErroSqlite(bd);
            }
            if (n == 0 && Regex.IsMatch(raw.sqlite3_sql(st).utf8_to_string(), @"^\s*(INSERT|UPDATE|DELETE|REPLACE)\b", RegexOptions.IgnoreCase))
            {
                r.Afectadas = raw.sqlite3_changes(bd);
            }
            return r;
        }

        private static ErroSql ErroSqlite(sqlite3 bd)
        {
            string m = raw.sqlite3_errmsg(bd).utf8_to_string();
            Match x;
            if ((x = Regex.Match(m, @"^no such table: (?:\w+\.)?(.+)$")).Success)
            {
                return new ErroSql(208, "Invalid object name '" + x.Groups[1].Value + "'.");
            }
            if ((x = Regex.Match(m, @"^no such column: (.+)$")).Success)
            {
                return new ErroSql(207, "Invalid column name '" + x.Groups[1].Value + "'.");
            }
            if ((x = Regex.Match(m, @"^(?:table|view|index|trigger) (\S+) already exists$")).Success)
            {
                return new ErroSql(2714, "There is already an object named '" + x.Groups[1].Value + "' in the database.");
            }
            int numero = m.StartsWith("UNIQUE") ? 2627 : m.StartsWith("NOT NULL") ? 515 : m.StartsWith("FOREIGN KEY") ? 547 : m.Contains("syntax error") ? 102 : 50000;
            return new ErroSql(numero, m, numero == 102 ? 15 : 16);
        }

        /// Tipo TDS de cada coluna: o do CAST/CONVERT da lista, senão o declarado, senão o dos valores.
        /// Tipo SQL de um parâmetro, para "SELECT @p".
        private string TipoDeParametro(string nome)
        {
            object v;
            if (!this.parametros.TryGetValue(nome, out v) || v == null)
            {
                return null;
            }
            return v is bool ? "BIT" : v is int || v is short || v is byte ? "INT" : v is long ? "BIGINT" : v is double || v is float ? "FLOAT"
                : v is decimal ? "DECIMAL(38," + ((decimal.GetBits((decimal)v)[3] >> 16) & 0xFF) + ")" : v is DateTime ? "DATETIME"
                : v is Guid ? "UNIQUEIDENTIFIER" : v is byte[] ? "VARBINARY" : v is string ? "NVARCHAR" : null;
        }

        private static Coluna[] Tipificar(Resultado r, List<KeyValuePair<string, bool>> lista, Func<string, string> tipoDeParametro)
        {
            int n = r.Nomes.Length;
            bool alinhada = lista != null && lista.Count == n;
            var colunas = new Coluna[n];
            for (int i = 0; i < n; i++)
            {
                var c = new Coluna { Nome = (alinhada ? lista[i].Value : Regex.IsMatch(r.Nomes[i], @"^[A-Za-z_]\w*$")) ? r.Nomes[i] : "" };
                string declarado = alinhada && lista[i].Key != null ? lista[i].Key : r.Declarados[i];
                declarado = declarado != null && declarado.StartsWith("@") ? tipoDeParametro(declarado) : declarado;
                if (!PorDeclaracao(declarado, c) || !r.Linhas.All(l => Converter(l[i], c, out object _)))
                {
                    c.Tipo = PorValores(r.Linhas, i);
                    c.Precisao = 38;
                    c.Escala = 0;
                }
                foreach (object[] linha in r.Linhas)
                {
                    Converter(linha[i], c, out linha[i]);
                }
                if (c.Tipo == TipoColuna.Texto && r.Linhas.Any(l => ((string)l[i])?.Length > 4000))
                {
                    c.Tipo = TipoColuna.TextoMax;
                }
                if (c.Tipo == TipoColuna.Binario && r.Linhas.Any(l => ((byte[])l[i])?.Length > 8000))
                {
                    c.Tipo = TipoColuna.BinarioMax;
                }
                colunas[i] = c;
            }
            return colunas;
        }

        private static bool PorDeclaracao(string declarado, Coluna c)
        {
            if (declarado == null)
            {
                return false;
            }
            string d = declarado.Replace("[", "").Replace("]", "").Trim().ToUpperInvariant();
            int p = d.IndexOf('(');
            string b = (p < 0 ? d : d.Substring(0, p)).Trim();
            int[] a = p < 0 ? new int[0] : d.Substring(p + 1).TrimEnd(')').Split(',').Select(x => int.TryParse(x.Trim(), out int v) ? v : 0).ToArray();
            switch (b)
            {
                case "BIT": c.Tipo = TipoColuna.Bit; break;
                case "TINYINT": case "SMALLINT": case "INT": case "INTEGER": c.Tipo = TipoColuna.Int; break;
                case "BIGINT": c.Tipo = TipoColuna.BigInt; break;
                case "FLOAT": case "REAL": case "DOUBLE": case "DOUBLE PRECISION": c.Tipo = TipoColuna.Float; break;
                case "DATETIME": case "DATETIME2": case "SMALLDATETIME": case "DATE": c.Tipo = TipoColuna.DataHora; break;
                case "UNIQUEIDENTIFIER": c.Tipo = TipoColuna.Guid; break;
                case "MONEY": case "SMALLMONEY": case "DECIMAL": case "NUMERIC":
                    c.Tipo = TipoColuna.Decimal;
                    c.Precisao = (byte)Math.Clamp(b.Contains("MONEY") ? 19 : a.Length > 0 ? a[0] : 18, 1, 38);
                    c.Escala = (byte)Math.Clamp(b.Contains("MONEY") ? 4 : a.Length > 1 ? a[1] : 0, 0, c.Precisao);
                    break;
                default:
                    if (b.Contains("CHAR") || b.Contains("TEXT") || b.Contains("CLOB") || b == "SYSNAME" || b == "XML")
                    {
                        c.Tipo = TipoColuna.Texto;
                    }
                    else if (b.Contains("BINARY") || b.Contains("BLOB") || b == "IMAGE")
                    {
                        c.Tipo = TipoColuna.Binario;
                    }
                    else
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        private static TipoColuna PorValores(List<object[]> linhas, int i)
        {
            bool inteiro = false, grande = false, real = false, texto = false, binario = false;
            foreach (object[] l in linhas)
            {
                inteiro |= l[i] is long;
                grande |= l[i] is long v && (v < int.MinValue || v > int.MaxValue);
                real |= l[i] is double;
                texto |= l[i] is string;
                binario |= l[i] is byte[];
            }
            return texto || (binario && (inteiro || real)) ? TipoColuna.Texto : binario ? TipoColuna.Binario : real ? TipoColuna.Float
                : grande ? TipoColuna.BigInt : TipoColuna.Int;
        }

        private static bool Converter(object v, Coluna c, out object r)
        {
            r = v;
            var inv = CultureInfo.InvariantCulture;
            switch (c.Tipo)
            {
                case TipoColuna.Bit:
                    r = v is long l ? l != 0 : v is double d ? d != 0 : v is string t && (t == "0" || t == "1") ? t == "1" : v;
                    break;
                case TipoColuna.Int:
                    r = v is long i && i >= int.MinValue && i <= int.MaxValue ? (object)(int)i : v is long ? "" : v;
                    break;
                case TipoColuna.Float:
                    r = v is long || v is double ? Convert.ToDouble(v) : v;
                    break;
                case TipoColuna.Decimal:
                    try
                    {
                        r = v == null ? null : (object)Math.Round(v is string s ? decimal.Parse(s, NumberStyles.Float, inv) : Convert.ToDecimal(v, inv), c.Escala);
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
                    {
                        return false;
                    }
                    break;
                case TipoColuna.DataHora:
                    r = v is string h && DateTime.TryParse(h, inv, DateTimeStyles.None, out DateTime dh) ? dh : v;
                    break;
                case TipoColuna.Guid:
                    r = v is string gs && Guid.TryParse(gs, out Guid g) ? g : v is byte[] gb && gb.Length == 16 ? new Guid(gb) : v;
                    break;
                case TipoColuna.Texto:
                case TipoColuna.TextoMax:
                    r = v is byte[] bytes ? "0x" + Convert.ToHexString(bytes) : v == null ? null : Convert.ToString(v, inv);
                    break;
            }
            Type[] esperados = { typeof(bool), typeof(int), typeof(long), typeof(double), typeof(decimal), typeof(DateTime), typeof(Guid),
                typeof(string), typeof(string), typeof(byte[]), typeof(byte[]) };
            Type esperado = esperados[(int)c.Tipo];
            return r == null || r.GetType() == esperado;
        }

        public void Dispose()
        {
            if (this.ligacao != null)
            {
                this.ligacao.Dispose();
            }
        }
    }
}
