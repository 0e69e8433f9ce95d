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
        public byte Precisao = 38, Escala;
    }

    internal sealed class Sessao : IDisposable
    {
        private const string Catalogo = "ATTACH ':memory:' AS sys; ATTACH ':memory:' AS INFORMATION_SCHEMA;"
            + "CREATE TABLE sys.databases(name NVARCHAR(128) COLLATE NOCASE, database_id INT, create_date DATETIME, compatibility_level TINYINT, "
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

        /// <summary>
        /// INFORMATION_SCHEMA puts every object under schema dbo, and sys.objects gives them all
        /// schema_id 1. sys.database_files holds only the one data file, with no log file as a SQL
        /// Server database has.
        /// </summary>
        private const string Preencher = "DELETE FROM sys.databases; DELETE FROM sys.database_files; DELETE FROM sys.objects; DELETE FROM INFORMATION_SCHEMA.TABLES;"
            + "DELETE FROM INFORMATION_SCHEMA.VIEWS; DELETE FROM INFORMATION_SCHEMA.COLUMNS;"
            + "INSERT INTO sys.database_files VALUES (1, 0, 'ROWS', $base, $ficheiro, 0, 'ONLINE', $paginas, -1);"
            + "INSERT INTO sys.objects SELECT name, rowid, 1, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'TR' END, "
            + "CASE type WHEN 'table' THEN 'USER_TABLE' WHEN 'view' THEN 'VIEW' ELSE 'SQL_TRIGGER' END FROM main.sqlite_master "
            + "WHERE type IN ('table', 'view', 'trigger') AND name NOT LIKE 'sqlite!_%' ESCAPE '!';"
            + "INSERT INTO INFORMATION_SCHEMA.TABLES SELECT $base, 'dbo', name, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END "
            + "FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!';"
            + "INSERT INTO INFORMATION_SCHEMA.VIEWS SELECT $base, 'dbo', name, substr(sql, 1, 4000), 'NONE', 'NO' FROM main.sqlite_master WHERE type = 'view';"
            + "INSERT INTO INFORMATION_SCHEMA.COLUMNS SELECT $base, 'dbo', m.name, p.name, p.cid + 1, p.dflt_value, CASE p.\"notnull\" WHEN 0 THEN 'YES' ELSE 'NO' END, "
            + "lower(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END) "
            + "FROM main.sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!';";

        private static readonly Dictionary<string, TipoColuna> Tipos = new Dictionary<string, TipoColuna>
        {
            { "BIT", TipoColuna.Bit }, { "TINYINT", TipoColuna.Int }, { "SMALLINT", TipoColuna.Int }, { "INT", TipoColuna.Int }, { "INTEGER", TipoColuna.Int },
            { "BIGINT", TipoColuna.BigInt }, { "FLOAT", TipoColuna.Float }, { "REAL", TipoColuna.Float }, { "DOUBLE", TipoColuna.Float },
            { "DECIMAL", TipoColuna.Decimal }, { "NUMERIC", TipoColuna.Decimal }, { "MONEY", TipoColuna.Decimal }, { "SMALLMONEY", TipoColuna.Decimal },
            { "DATETIME", TipoColuna.DataHora }, { "DATETIME2", TipoColuna.DataHora }, { "SMALLDATETIME", TipoColuna.DataHora }, { "DATE", TipoColuna.DataHora },
            { "UNIQUEIDENTIFIER", TipoColuna.Guid }, { "SYSNAME", TipoColuna.Texto }, { "XML", TipoColuna.Texto }, { "IMAGE", TipoColuna.Binario }
        };

        private static readonly Type[] Clr =
        {
            typeof(bool), typeof(int), typeof(long), typeof(double), typeof(decimal), typeof(DateTime), typeof(Guid), typeof(string), typeof(string), typeof(byte[]), typeof(byte[])
        };

        private readonly Servidor servidor;
        private readonly Saida saida;
        private SqliteConnection ligacao;
        private Dictionary<string, object> parametros;
        private string fonte;
        private bool semContagem;
        private int transacoes;
        private readonly Dictionary<string, object> contexto = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public readonly int Id;

        public Sessao(Servidor servidor, Saida saida)
        {
            this.servidor = servidor;
            this.saida = saida;
            this.Id = servidor.NovaSessao();
        }

        public string Base { get; private set; }

        /// Abre a base (false se não existir), com o catálogo do SQL Server em bases anexadas em memória.
        public bool Abrir(string nome)
        {
            string real = this.servidor.NomeReal(nome);
            if (real == null)
            {
                return false;
            }
            if (this.transacoes > 0)
            {
                // SQL Server lets USE change database while a transaction is open, but the stub
                // refuses it. The transaction belongs to the SQLite connection that USE replaces.
                throw new ErroSql(226, "USE não é suportado dentro de uma transacção pelo substituto.");
            }
            var nova = new SqliteConnection("Data Source=" + this.servidor.Ficheiro(real) + ";Mode=ReadWrite;Pooling=False");
            nova.Open();
            raw.sqlite3_busy_timeout(nova.Handle, 30000);
            using (var comando = nova.CreateCommand())
            {
                comando.CommandText = "PRAGMA foreign_keys = ON;" + Catalogo;
                comando.ExecuteNonQuery();
            }
            nova.CreateFunction<string, object>("serverproperty", p => this.servidor.Propriedade(p));
            nova.CreateFunction("db_name", () => this.Base);
            nova.CreateFunction<string, long?>("len", t => t?.TrimEnd(' ').Length, true);
            nova.CreateFunction<string, string, long?>("charindex", (a, b) => a == null || b == null ? null : (long?)b.IndexOf(a, StringComparison.OrdinalIgnoreCase) + 1, true);
            nova.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
            Func<string, long?> objecto = objectoNome =>
            {
                raw.sqlite3_prepare_v2(nova.Handle, "SELECT rowid FROM main.sqlite_master WHERE name = ?1 COLLATE NOCASE", out sqlite3_stmt st);
                using (st)
                {
                    raw.sqlite3_bind_text(st, 1, (objectoNome ?? "").Substring((objectoNome ?? "").LastIndexOf('.') + 1).Trim('[', ']'));
                    return raw.sqlite3_step(st) == raw.SQLITE_ROW ? raw.sqlite3_column_int64(st, 0) : (long?)null;
                }
            };
            nova.CreateFunction("object_id", objecto);
            // The type argument is ignored and any schema or database prefix is dropped. A name of
            // the wrong type still gives an id, where SQL Server's OBJECT_ID gives NULL.
            nova.CreateFunction<string, string, long?>("object_id", (objectoNome, tipo) => objecto(objectoNome));
            this.ligacao?.Dispose();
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
            this.contexto.Clear();
            if (!string.Equals(this.Base, baseLogin, StringComparison.OrdinalIgnoreCase))
            {
                this.Abrir(baseLogin);
            }
        }

        /// Executa um lote; devolve false se parou num erro (já enviado para a saída), como o SQL Server.
        public bool ExecutarLote(string lote, Dictionary<string, object> parametros)
        {
            this.parametros = parametros ?? new Dictionary<string, object>();
            this.fonte = lote;
            try
            {
                Sql.Dividir(Sql.Analisar(lote)).ForEach(this.Executar);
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
            else if (!ins.Se)
            {
                this.ExecutarSimples(ins.Simbolos);
            }
            else if (Convert.ToInt64(this.Escalar(ins.Simbolos, 0, "SELECT CASE WHEN ", " THEN 1 ELSE 0 END") ?? 0L) != 0)
            {
                this.Executar(ins.Entao);
            }
            else if (ins.Senao != null)
            {
                this.Executar(ins.Senao);
            }
        }

        private void ExecutarSimples(List<Simbolo> s)
        {
            Simbolo p1 = s.Count > 1 ? s[1] : null;
            switch (s[0].Tipo == TipoSimbolo.Palavra ? s[0].Valor : "")
            {
                case "SET" when p1 != null && p1.Tipo == TipoSimbolo.Palavra:
                    // Only SET NOCOUNT has an effect; any other SET option is accepted and
                    // ignored.
                    this.semContagem = p1.E("NOCOUNT") ? s.Count > 2 && s[2].E("ON") : this.semContagem;
                    this.saida.Feito(null, false, false);
                    return;
                case "SET":
                case "DECLARE":
                    // DECLARE and SET @variable fail here, unlike in T-SQL. Only the @@ names
                    // handled by Variavel and the request parameters can be read.
                    throw new ErroSql(50000, "O substituto do SQL Server não suporta variáveis T-SQL.");
                case "USE":
                    string antiga = this.Base;
                    if (p1 == null || !this.Abrir(p1.Valor))
                    {
                        throw new ErroSql(911, "Database '" + p1?.Valor + "' does not exist. Make sure that the name is entered correctly.");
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
                        this.saida.Erro(5011, 14, "User does not have permission to alter database '" + s[2].Valor
                            + "', the database does not exist, or the database is not in a state that allows access checks.");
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
                Coluna[] colunas = r.Nomes == null ? null : this.Tipificar(r, lista);
                if (colunas != null)
                {
                    this.saida.Colunas(colunas);
                    r.Linhas.ForEach(l => this.saida.Linha(colunas, l));
                }
                this.saida.Feito(this.semContagem ? null : colunas != null ? r.Linhas.Count : r.Afectadas, colunas != null, false);
            }
        }

        /// BEGIN/COMMIT/ROLLBACK [TRAN], com o contador do SQL Server (@@TRANCOUNT).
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
                case "@@MICROSOFTVERSION": return this.servidor.MicrosoftVersion.ToString(CultureInfo.InvariantCulture);
                case "@@SERVERNAME": return Sql.Literal(Environment.MachineName);
                case "@@SPID": return this.Id.ToString(CultureInfo.InvariantCulture);
                // changes() counts the rows changed by the last INSERT, UPDATE or DELETE, so
                // unlike SQL Server a SELECT does not set @@ROWCOUNT.
                case "@@ROWCOUNT": return "changes()";
                case "@@IDENTITY": return "last_insert_rowid()";
                case "@@TRANCOUNT": return this.transacoes.ToString(CultureInfo.InvariantCulture);
                // @@ERROR is always 0 here, unlike SQL Server, where it holds the number of the
                // last statement's error.
                case "@@ERROR": return "0";
                case "@@LANGUAGE": return "'us_english'";
                default: return null;
            }
        }

        /// EXEC('lote') ou EXEC [dbo.]procedimento @nome = valor, ... (ou valores por posição).
        private void Exec(List<Simbolo> s)
        {
            if (s.Count > 2 && s[1].Op("(") && s[2].Tipo == TipoSimbolo.Texto)
            {
                // EXEC('...'): o texto corre como um lote dentro deste
                string fonte = this.fonte;
                this.fonte = s[2].Valor;
                Sql.Dividir(Sql.Analisar(s[2].Valor)).ForEach(this.Executar);
                this.fonte = fonte;
                return;
            }
            int j = s.Count > 2 && (s[1].Identificador("dbo") || s[1].Identificador("sys")) && s[2].Op(".") ? 3 : 1;
            string nome = j < s.Count ? s[j].Valor : "";
            var argumentos = new List<KeyValuePair<string, object>>();
            for (j++; j < s.Count; j++)
            {
                string chave = s[j].Tipo == TipoSimbolo.Variavel && j + 2 < s.Count && s[j + 1].Op("=") ? s[j].Valor : null;
                j += chave == null ? 0 : 2;
                Simbolo v = s[j];
                if (!v.Op(","))
                {
                    argumentos.Add(new KeyValuePair<string, object>(chave, v.Tipo == TipoSimbolo.Texto || v.Tipo == TipoSimbolo.Numero ? v.Valor
                        : v.Tipo == TipoSimbolo.Variavel && this.parametros.TryGetValue(v.Original, out object p) ? p : v.E("NULL") ? null : v.Original));
                }
            }
            this.Procedimento(nome, argumentos);
        }

        /// Procedimento chamado por EXEC ou por RPC com nome: sp_dbcmptlevel e sp_set_session_context
        /// (guarda o valor no contexto da sessão, que o reset da ligação limpa).
        public void Procedimento(string nome, List<KeyValuePair<string, object>> argumentos)
        {
            Func<string, int, object> argumento = (chave, posicao) => argumentos.Any(a => string.Equals(a.Key, chave, StringComparison.OrdinalIgnoreCase))
                ? argumentos.First(a => string.Equals(a.Key, chave, StringComparison.OrdinalIgnoreCase)).Value
                : posicao < argumentos.Count && argumentos[posicao].Key == null ? argumentos[posicao].Value : null;
            if (Regex.IsMatch(nome, @"^(sys\.)?sp_set_session_context$", RegexOptions.IgnoreCase))
            {
                this.contexto[Convert.ToString(argumento("@key", 0), CultureInfo.InvariantCulture)] = argumento("@value", 1);
                this.saida.Feito(null, false, false);
                return;
            }
            if (!Regex.IsMatch(nome, @"^(dbo\.)?sp_dbcmptlevel$", RegexOptions.IgnoreCase))
            {
                // Only sp_set_session_context and sp_dbcmptlevel exist; any other procedure,
                // system ones included, fails with 2812.
                throw new ErroSql(2812, "Could not find stored procedure '" + nome + "'.");
            }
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
            int maior = this.servidor.Versao.Major, minimo = maior <= 10 ? 80 : maior == 11 ? 90 : 100;
            var validos = Enumerable.Range(0, (this.servidor.NivelPorOmissao - minimo) / 10 + 1).Select(k => minimo + 10 * k).ToList();
            if (!int.TryParse(texto, out int nivel) || !validos.Contains(nivel))
            {
                throw new ErroSql(15048, "Valid values of the database compatibility level are " + string.Join(", ", validos.Take(validos.Count - 1)) + ", or " + validos.Last() + ".");
            }
            this.servidor.GravarNivel(bd, nivel);
            this.saida.Feito(null, false, false);
        }

        /// BACKUP DATABASE [x] TO DISK = 'ficheiro': cópia do ficheiro SQLite (API de backup do SQLite).
        private void Backup(List<Simbolo> s)
        {
            // Only this form is accepted. The result is a copy of the SQLite file, not a SQL
            // Server backup that RESTORE could read.
            if (s.Count < 7 || !s[1].E("DATABASE") || !s[3].E("TO") || !s[4].E("DISK") || !s[5].Op("=") || s[6].Tipo != TipoSimbolo.Texto)
            {
                throw new ErroSql(50000, "O substituto do SQL Server só suporta BACKUP DATABASE [x] TO DISK = 'ficheiro'.");
            }
            string bd = this.servidor.NomeReal(s[2].Valor);
            string destino = Path.IsPathRooted(s[6].Valor) ? s[6].Valor : Path.Combine(this.servidor.PastaBackup, s[6].Valor);
            if (bd == null || !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(destino))))
            {
                this.saida.Erro(bd == null ? 911 : 3201, 16, bd == null ? "Database '" + s[2].Valor + "' does not exist. Make sure that the name is entered correctly."
                    : "Cannot open backup device '" + destino + "'. Operating system error 3(The system cannot find the path specified.).");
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

        /// Preenche sys.* e INFORMATION_SCHEMA.* a partir da pasta de dados, dos ficheiros e do sqlite_master.
        private void AtualizarCatalogo()
        {
            using (var comando = this.ligacao.CreateCommand())
            {
                string ficheiro = this.servidor.Ficheiro(this.Base);
                comando.CommandText = Preencher;
                comando.Parameters.AddWithValue("$base", this.Base);
                comando.Parameters.AddWithValue("$ficheiro", ficheiro);
                comando.Parameters.AddWithValue("$paginas", (new FileInfo(ficheiro).Length + 8191) / 8192);
                comando.ExecuteNonQuery();
                comando.CommandText = "INSERT INTO sys.databases VALUES ($nome, $id, $data, $nivel, 'SQL_Latin1_General_CP1_CI_AS', 0, 'ONLINE', 'SIMPLE', 0)";
                // Only the databases of the data folder are listed, so tempdb, model and msdb,
                // which SQL Server has, are missing. Ids are 1 for master and 5 onward for the
                // rest.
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

        /// Corre SQL já reescrito no SQLite, instrução a instrução, e devolve os resultados.
        private List<Resultado> Correr(string sql)
        {
            if (Regex.IsMatch(sql, @"\b(sys|INFORMATION_SCHEMA)\b", RegexOptions.IgnoreCase))
            {
                this.AtualizarCatalogo();
            }
            var resultados = new List<Resultado>();
            sqlite3 bd = this.ligacao.Handle;
            for (string resto = sql; !string.IsNullOrWhiteSpace(resto);)
            {
                if (raw.sqlite3_prepare_v2(bd, resto, out sqlite3_stmt st, out resto) != raw.SQLITE_OK)
                {
                    throw ErroSqlite(bd);
                }
                using (st)
                {
                    if (!st.IsInvalid)
                    {
                        resultados.Add(this.Passos(bd, st));
                    }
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
                int rc = v == null ? raw.sqlite3_bind_null(st, k) : v is long || v is int || v is short || v is byte ? raw.sqlite3_bind_int64(st, k, Convert.ToInt64(v))
                    : v is double x ? raw.sqlite3_bind_double(st, k, x) : v is byte[] bytes ? raw.sqlite3_bind_blob(st, k, bytes)
                    : raw.sqlite3_bind_text(st, k, Convert.ToString(v, CultureInfo.InvariantCulture));
            }
            int n = raw.sqlite3_column_count(st);
            var r = new Resultado { Linhas = new List<object[]>() };
            if (n > 0)
            {
                r.Nomes = Enumerable.Range(0, n).Select(i => raw.sqlite3_column_name(st, i).utf8_to_string()).ToArray();
                r.Declarados = Enumerable.Range(0, n).Select(i => raw.sqlite3_column_decltype(st, i).utf8_to_string()).ToArray();
            }
            int passo;
            while ((passo = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                r.Linhas.Add(Enumerable.Range(0, n).Select(i =>
                {
                    switch (raw.sqlite3_column_type(st, i))
                    {
                        case raw.SQLITE_INTEGER: return raw.sqlite3_column_int64(st, i);
                        case raw.SQLITE_FLOAT: return raw.sqlite3_column_double(st, i);
                        case raw.SQLITE_TEXT: return raw.sqlite3_column_text(st, i).utf8_to_string();
                        case raw.SQLITE_BLOB: return raw.sqlite3_column_blob(st, i).ToArray();
                        default: return (object)null;
                    }
                }).ToArray());
            }
            if (passo != raw.SQLITE_DONE)
            {
                throw ErroSqlite(bd);
            }
            // Affected-row counts are reported only for statements that start with INSERT, UPDATE,
            // DELETE or REPLACE. A change that begins with a WITH clause reports no count, where
            // SQL Server would give one.
            if (n == 0 && Regex.IsMatch(raw.sqlite3_sql(st).utf8_to_string(), @"^\s*(INSERT|UPDATE|DELETE|REPLACE)\b", RegexOptions.IgnoreCase))
            {
                r.Afectadas = raw.sqlite3_changes(bd);
            }
            return r;
        }

        /// Erro do SQLite como erro do SQL Server (número e, nos casos comuns, a mensagem).
        private static ErroSql ErroSqlite(sqlite3 bd)
        {
            string m = raw.sqlite3_errmsg(bd).utf8_to_string();
            // Only missing tables, missing columns and duplicate objects get SQL Server's wording.
            // Other errors keep SQLite's message, with a number picked from how it starts, or
            // 50000.
            Match x = Regex.Match(m, @"^(?:no such table: (?:\w+\.)?(?<t>.+)|no such column: (?<c>.+)|(?:table|view|index|trigger) (?<o>\S+) already exists)$");
            return x.Groups["t"].Success ? new ErroSql(208, "Invalid object name '" + x.Groups["t"].Value + "'.")
                : x.Groups["c"].Success ? new ErroSql(207, "Invalid column name '" + x.Groups["c"].Value + "'.")
                : x.Groups["o"].Success ? new ErroSql(2714, "There is already an object named '" + x.Groups["o"].Value + "' in the database.")
                : m.Contains("syntax error") ? new ErroSql(102, m, 15)
                : new ErroSql(m.StartsWith("UNIQUE") ? 2627 : m.StartsWith("NOT NULL") ? 515 : m.StartsWith("FOREIGN KEY") ? 547 : 50000, m);
        }

        /// Tipo TDS de cada coluna: o do CAST/CONVERT ou @parâmetro da lista, senão o declarado, senão o dos valores.
        private Coluna[] Tipificar(Resultado r, List<KeyValuePair<string, bool>> lista)
        {
            int n = r.Nomes.Length;
            bool alinhada = lista != null && lista.Count == n;
            var colunas = new Coluna[n];
            for (int i = 0; i < n; i++)
            {
                var c = new Coluna { Nome = (alinhada ? lista[i].Value : Regex.IsMatch(r.Nomes[i], @"^[A-Za-z_]\w*$")) ? r.Nomes[i] : "" };
                string declarado = alinhada && lista[i].Key != null ? lista[i].Key : r.Declarados[i];
                if (!PorDeclaracao(declarado != null && declarado.StartsWith("@") ? this.TipoDeParametro(declarado) : declarado, c)
                    || !r.Linhas.All(l => Converter(l[i], c, out object _)))
                {
                    c = new Coluna { Nome = c.Nome, Tipo = PorValores(r.Linhas, i) };
                }
                r.Linhas.ForEach(l => Converter(l[i], c, out l[i]));
                // The type widens to nvarchar(max) or varbinary(max) only when some value in this
                // result passes 4000 characters or 8000 bytes. So the reported type can change
                // with the data, whereas in SQL Server it follows the declared column.
                c.Tipo = c.Tipo == TipoColuna.Texto && r.Linhas.Any(l => ((string)l[i])?.Length > 4000) ? TipoColuna.TextoMax
                    : c.Tipo == TipoColuna.Binario && r.Linhas.Any(l => ((byte[])l[i])?.Length > 8000) ? TipoColuna.BinarioMax : c.Tipo;
                colunas[i] = c;
            }
            return colunas;
        }

        /// Tipo SQL de um parâmetro, para "SELECT @p".
        private string TipoDeParametro(string nome)
        {
            object v = this.parametros.TryGetValue(nome, out v) ? v : null;
            return v is bool ? "BIT" : v is int || v is short || v is byte ? "INT" : v is long ? "BIGINT" : v is double || v is float ? "FLOAT"
                : v is decimal ? "DECIMAL(38," + ((decimal.GetBits((decimal)v)[3] >> 16) & 0xFF) + ")" : v is DateTime ? "DATETIME"
                : v is Guid ? "UNIQUEIDENTIFIER" : v is byte[] ? "VARBINARY" : v is string ? "NVARCHAR" : null;
        }

        private static bool PorDeclaracao(string declarado, Coluna c)
        {
            string d = (declarado ?? "").Replace("[", "").Replace("]", "").Trim().ToUpperInvariant();
            string b = d.Split('(')[0].Trim();
            int[] a = d.Contains("(") ? d.Substring(d.IndexOf('(') + 1).TrimEnd(')').Split(',').Select(x => int.TryParse(x.Trim(), out int v) ? v : 0).ToArray() : new int[0];
            if (Tipos.TryGetValue(b.Split(' ')[0], out TipoColuna tipo))
            {
                c.Tipo = tipo;
            }
            else if (b.Contains("CHAR") || b.Contains("TEXT") || b.Contains("CLOB") || b.Contains("BINARY") || b.Contains("BLOB"))
            {
                c.Tipo = b.Contains("BINARY") || b.Contains("BLOB") ? TipoColuna.Binario : TipoColuna.Texto;
            }
            else
            {
                return false;
            }
            c.Precisao = (byte)Math.Clamp(b.Contains("MONEY") ? 19 : a.Length > 0 ? a[0] : 18, 1, 38);
            c.Escala = (byte)Math.Clamp(b.Contains("MONEY") ? 4 : a.Length > 1 ? a[1] : 0, 0, c.Precisao);
            return true;
        }

        private static TipoColuna PorValores(List<object[]> linhas, int i)
        {
            var valores = linhas.Select(l => l[i]).Where(v => v != null).ToList();
            bool inteiro = valores.Any(v => v is long), real = valores.Any(v => v is double), binario = valores.Any(v => v is byte[]);
            return valores.Any(v => v is string) || (binario && (inteiro || real)) ? TipoColuna.Texto : binario ? TipoColuna.Binario : real ? TipoColuna.Float
                : valores.Any(v => v is long x && (x < int.MinValue || x > int.MaxValue)) ? TipoColuna.BigInt : TipoColuna.Int;
        }

        /// Converte um valor do SQLite para o tipo .NET da coluna; false se não for possível.
        private static bool Converter(object v, Coluna c, out object r)
        {
            var inv = CultureInfo.InvariantCulture;
            try
            {
                r = v == null ? null
                    : c.Tipo == TipoColuna.Bit ? (v is string t ? (object)(t == "1" ? true : t == "0" ? false : bool.Parse(t)) : Convert.ToDouble(v) != 0)
                    : c.Tipo == TipoColuna.Int ? (v is long ? checked((int)(long)v) : v)
                    : c.Tipo == TipoColuna.Float ? (v is long || v is double ? Convert.ToDouble(v) : v)
                    : c.Tipo == TipoColuna.Decimal ? Math.Round(v is string s ? decimal.Parse(s, NumberStyles.Float, inv) : Convert.ToDecimal(v, inv), c.Escala)
                    : c.Tipo == TipoColuna.DataHora && v is string h ? DateTime.Parse(h, inv)
                    : c.Tipo == TipoColuna.Guid && v is string g ? Guid.Parse(g)
                    : c.Tipo == TipoColuna.Guid && v is byte[] gb && gb.Length == 16 ? new Guid(gb)
                    : (c.Tipo == TipoColuna.Texto || c.Tipo == TipoColuna.TextoMax) ? (v is byte[] x ? "0x" + Convert.ToHexString(x) : Convert.ToString(v, inv))
                    : v;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                r = v;
                return false;
            }
            return r == null || r.GetType() == Clr[(int)c.Tipo];
        }

        public void Dispose()
        {
            this.ligacao?.Dispose();
        }

        private sealed class Resultado
        {
            public string[] Nomes, Declarados;
            public List<object[]> Linhas;
            public long? Afectadas;
        }
    }
}
