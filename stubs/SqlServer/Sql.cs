// Substituto do Microsoft SQL Server, usado só para correr e testar o ActualizadorGis em máquinas sem ele.
// Análise do T-SQL: símbolos, divisão do lote em instruções e reescrita para o SQLite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SubstitutoSqlServer
{
    internal enum TipoSimbolo
    {
        Palavra, Variavel, Numero, Texto, Nome, Operador
    }

    internal sealed class Simbolo
    {
        public TipoSimbolo Tipo;
        public string Original, Valor;
        public int Inicio, Fim;

        public bool Nomeavel => this.Tipo == TipoSimbolo.Palavra || this.Tipo == TipoSimbolo.Nome;

        public bool E(string palavra) => this.Tipo == TipoSimbolo.Palavra && this.Valor == palavra;

        public bool Op(string op) => this.Tipo == TipoSimbolo.Operador && this.Original == op;

        /// Palavra ou [nome] com este valor, sem distinguir maiúsculas.
        public bool Identificador(string nome) => this.Nomeavel && string.Equals(this.Valor, nome, StringComparison.OrdinalIgnoreCase);
    }

    /// Erro a devolver ao cliente como token ERROR.
    internal sealed class ErroSql : Exception
    {
        public readonly int Numero, Classe;

        public ErroSql(int numero, string mensagem, int classe = 16) : base(mensagem)
        {
            this.Numero = numero;
            this.Classe = classe;
        }
    }

    /// Uma instrução do lote: simples (Simbolos), IF (Simbolos = condição) ou bloco BEGIN ... END.
    internal sealed class Instrucao
    {
        public List<Simbolo> Simbolos;
        public bool Se;
        public Instrucao Entao, Senao;
        public List<Instrucao> Bloco;
    }

    internal static class Sql
    {
        private static readonly Regex Lexico = new Regex(@"\s+|--[^\n]*|/\*.*?(?:\*/|$)|(?<t>[Nn]?'(?:[^']|'')*')|(?<n>\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*"")"
            + @"|(?<d>0[xX][0-9A-Fa-f]*|(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?)|(?<p>@?[\p{L}_@#][\p{L}\p{N}_@#$]*)|(?<o><=|>=|<>|!=|!<|!>|\|\||==|.)", RegexOptions.Singleline);

        private static readonly HashSet<string> Inicios = new HashSet<string>
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "PRINT", "EXEC", "EXECUTE", "USE", "BACKUP",
            "IF", "BEGIN", "DECLARE", "TRUNCATE", "COMMIT", "ROLLBACK", "SET", "RETURN", "ELSE", "END", "WHILE", "GRANT", "RAISERROR"
        };

        /// <summary>
        /// These replacements return text built by SQLite's strftime, not a datetime value as in
        /// SQL Server. SCOPE_IDENTITY becomes last_insert_rowid(), the connection's last inserted
        /// rowid, which is not limited to the current scope as SQL Server's is.
        /// </summary>
        private const string Agora = "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))";

        /// Funções sem argumentos que o SQLite não tem.
        private static readonly Dictionary<string, string> Funcoes = new Dictionary<string, string>
        {
            { "GETDATE", Agora }, { "SYSDATETIME", Agora }, { "GETUTCDATE", Agora.Replace(",'localtime'", "") },
            { "SYSUTCDATETIME", Agora.Replace(",'localtime'", "") }, { "SCOPE_IDENTITY", "last_insert_rowid()" }
        };

        public static List<Simbolo> Analisar(string sql)
        {
            var lista = new List<Simbolo>();
            foreach (Match m in Lexico.Matches(sql))
            {
                string v = m.Value;
                var s = new Simbolo { Original = v, Valor = v.ToUpperInvariant(), Inicio = m.Index, Fim = m.Index + m.Length };
                if (m.Groups["t"].Success)
                {
                    s.Tipo = TipoSimbolo.Texto;
                    s.Valor = v.Substring(v.IndexOf('\'') + 1, v.Length - v.IndexOf('\'') - 2).Replace("''", "'");
                }
                else if (m.Groups["n"].Success)
                {
                    s.Tipo = TipoSimbolo.Nome;
                    s.Valor = v.Substring(1, v.Length - 2).Replace(v[0] == '[' ? "]]" : "\"\"", v[0] == '[' ? "]" : "\"");
                }
                else if (m.Groups["o"].Success && "'[\"".Contains(v))
                {
                    throw new ErroSql(105, "Unclosed quotation mark after the character string '" + sql.Substring(m.Index + 1) + "'.", 15);
                }
                else if (m.Groups["d"].Success || m.Groups["p"].Success || m.Groups["o"].Success)
                {
                    s.Tipo = m.Groups["d"].Success ? TipoSimbolo.Numero : m.Groups["o"].Success ? TipoSimbolo.Operador : v[0] == '@' ? TipoSimbolo.Variavel : TipoSimbolo.Palavra;
                }
                else
                {
                    continue;
                }
                lista.Add(s);
            }
            return lista;
        }

        private static Simbolo Em(List<Simbolo> s, int j) => j >= 0 && j < s.Count ? s[j] : null;

        public static List<Instrucao> Dividir(List<Simbolo> s)
        {
            int i = 0;
            return LerLista(s, ref i, false);
        }

        private static List<Instrucao> LerLista(List<Simbolo> s, ref int i, bool ateEnd)
        {
            var lista = new List<Instrucao>();
            for (; i < s.Count; i++)
            {
                if (ateEnd && s[i].E("END"))
                {
                    i++;
                    return lista;
                }
                if (!s[i].Op(";"))
                {
                    lista.Add(LerInstrucao(s, ref i));
                    i--;
                }
            }
            if (ateEnd)
            {
                throw new ErroSql(102, "Incorrect syntax: BEGIN sem END.", 15);
            }
            return lista;
        }

        private static Instrucao LerInstrucao(List<Simbolo> s, ref int i)
        {
            var ins = new Instrucao { Se = s[i].E("IF") };
            if (ins.Se)
            {
                i++;
                ins.Simbolos = LerAte(s, ref i, null);
                if (i >= s.Count || ins.Simbolos.Count == 0)
                {
                    throw new ErroSql(156, "Incorrect syntax near the keyword 'IF'.", 15);
                }
                ins.Entao = LerInstrucao(s, ref i);
                int j = i;
                while (j < s.Count && s[j].Op(";"))
                {
                    j++;
                }
                if (j < s.Count && s[j].E("ELSE"))
                {
                    i = j + 1;
                    ins.Senao = LerInstrucao(s, ref i);
                }
            }
            else if (s[i].E("BEGIN") && !(Em(s, i + 1) != null && (s[i + 1].E("TRAN") || s[i + 1].E("TRANSACTION"))))
            {
                i++;
                ins.Bloco = LerLista(s, ref i, true);
            }
            else
            {
                ins.Simbolos = LerAte(s, ref i, s[i]);
            }
            return ins;
        }

        /// Lê uma instrução simples (ou a condição de um IF, com primeiro nulo) até ';' ou até à palavra
        /// que começa a instrução seguinte fora de parênteses (o T-SQL não obriga a ';').
        private static List<Simbolo> LerAte(List<Simbolo> s, ref int i, Simbolo primeiro)
        {
            var r = new List<Simbolo>();
            string k = primeiro == null ? "" : primeiro.Valor;
            int prof = 0, casos = 0;
            bool viuSelect = false, viuSet = false, viuValues = false;
            for (; i < s.Count && !(prof == 0 && s[i].Op(";")); i++)
            {
                Simbolo t = s[i], a = r.LastOrDefault();
                if (a != null && prof == 0 && casos == 0 && t.Tipo == TipoSimbolo.Palavra && Inicios.Contains(t.Valor) && !(primeiro != null && (t.Valor == "SELECT"
                        ? a.E("UNION") || a.E("ALL") || a.E("EXCEPT") || a.E("INTERSECT") || a.E("AS") || ((k == "INSERT" || k == "WITH") && !viuSelect && !viuValues)
                        : t.Valor == "SET" ? (k == "UPDATE" || k == "ALTER") && !viuSet
                        : t.Valor == "UPDATE" || t.Valor == "DELETE" ? a.E("ON")
                        : t.Valor == "DROP" ? k == "ALTER"
                        : t.Valor == "IF" && (k == "DROP" || k == "CREATE"))))
                {
                    break;
                }
                prof += t.Op("(") ? 1 : t.Op(")") ? -1 : 0;
                casos += t.E("CASE") ? 1 : t.E("END") && casos > 0 ? -1 : 0;
                viuSelect |= prof == 0 && t.E("SELECT");
                viuSet |= prof == 0 && t.E("SET");
                viuValues |= prof == 0 && t.E("VALUES");
                r.Add(t);
            }
            return r;
        }

        /// Reescreve uma instrução T-SQL para o SQLite; variaveis dá o valor de @@NOME (null se não existir).
        public static string Reescrever(string fonte, List<Simbolo> s, int de, Func<string, string> variaveis)
        {
            var sb = new StringBuilder();
            int anterior = -1, prof = 0;
            var limites = new Dictionary<int, string>();
            Action<int, string> emitir = (j, texto) =>
            {
                sb.Append(sb.Length == 0 ? "" : anterior == j - 1 ? fonte.Substring(s[j - 1].Fim, s[j].Inicio - s[j - 1].Fim) : " ").Append(texto);
                anterior = j;
            };
            for (int j = de; j < s.Count; j++)
            {
                Simbolo t = s[j], a = j > de ? s[j - 1] : null, n1 = Em(s, j + 1), n2 = Em(s, j + 2), n3 = Em(s, j + 3);
                bool semArgumentos = n2 != null && n1.Op("(") && n2.Op(")");
                if (t.Tipo == TipoSimbolo.Texto)
                {
                    emitir(j, "'" + t.Valor.Replace("'", "''") + "'");
                }
                else if (t.Identificador("dbo") && n1 != null && n1.Op("."))
                {
                    j++;
                }
                else if (t.Nomeavel && n2 != null && n1.Op(".") && (n2.Op(".") || (n2.Identificador("dbo") && n3 != null && n3.Op("."))))
                {
                    // For `db..x` and `db.dbo.x` only the object name is kept, so the database
                    // prefix is dropped. SQL Server would resolve the object in that other
                    // database.
                    j += n2.Op(".") ? 2 : 3;
                }
                else if (t.E("TOP") && a != null && (a.E("SELECT") || a.E("DISTINCT") || a.E("ALL")))
                {
                    // TOP takes only a numeric literal, bare or in parentheses, and becomes a
                    // trailing LIMIT. `TOP (@n)` and other expressions raise error 102 here, while
                    // SQL Server accepts them, and PERCENT or WITH TIES are not translated.
                    Simbolo numero = n1 != null && n1.Op("(") ? n2 : n1;
                    if (numero == null || numero.Tipo != TipoSimbolo.Numero)
                    {
                        throw new ErroSql(102, "Incorrect syntax near 'TOP'.", 15);
                    }
                    limites[prof] = numero.Original;
                    j += numero == n2 ? 3 : 1;
                }
                else if (t.Op("+") && ((a != null && a.Tipo == TipoSimbolo.Texto) || (n1 != null && n1.Tipo == TipoSimbolo.Texto)))
                {
                    emitir(j, "||");
                }
                else if (t.E("ISNULL") && n1 != null && n1.Op("("))
                {
                    emitir(j, "IFNULL");
                }
                else if (t.Tipo == TipoSimbolo.Palavra && semArgumentos && Funcoes.ContainsKey(t.Valor))
                {
                    emitir(j, Funcoes[t.Valor]);
                    j += 2;
                }
                else if ((t.E("COLLATE") && n1 != null && !(n1.E("NOCASE") || n1.E("BINARY") || n1.E("RTRIM")))
                    || ((t.E("ON") || t.E("TEXTIMAGE_ON")) && n1 != null && n1.Tipo == TipoSimbolo.Nome && n1.Identificador("PRIMARY")))
                {
                    j++;
                }
                else if (t.E("WITH") && n1 != null && n1.Op("("))
                {
                    j = Fecho(s, j + 1);
                }
                else if ((t.Identificador("INT") || t.Identificador("BIGINT") || t.Identificador("SMALLINT")) && n1 != null && n1.E("IDENTITY"))
                {
                    emitir(j, "INTEGER");
                }
                else if (t.E("IDENTITY") || t.E("CLUSTERED") || t.E("NONCLUSTERED"))
                {
                    j = t.E("IDENTITY") && n1 != null && n1.Op("(") ? Fecho(s, j + 1) : j;
                }
                else if (t.Op("(") && n2 != null && n1.E("MAX") && n2.Op(")"))
                {
                    j += 2;
                }
                else if (t.Tipo == TipoSimbolo.Variavel && t.Valor.StartsWith("@@", StringComparison.Ordinal))
                {
                    emitir(j, variaveis(t.Valor) ?? throw new ErroSql(137, "Must declare the scalar variable \"" + t.Original + "\".", 15));
                }
                else
                {
                    if (t.Op(")") && limites.TryGetValue(prof, out string limite))
                    {
                        sb.Append(" LIMIT " + limite);
                        limites.Remove(prof);
                    }
                    prof += t.Op("(") ? 1 : t.Op(")") ? -1 : 0;
                    emitir(j, t.Original);
                }
            }
            return sb.Append(limites.ContainsKey(0) ? " LIMIT " + limites[0] : "").ToString();
        }

        /// Índice do ')' que fecha o '(' em abre.
        private static int Fecho(List<Simbolo> s, int abre)
        {
            for (int j = abre, prof = 0; j < s.Count; j++)
            {
                prof += s[j].Op("(") ? 1 : s[j].Op(")") ? -1 : 0;
                if (prof == 0)
                {
                    return j;
                }
            }
            return s.Count - 1;
        }

        /// A lista do primeiro SELECT: por coluna, o tipo do CAST(... AS tipo) / CONVERT(tipo, ...) ou o @parâmetro,
        /// e se a coluna tem nome (alias ou coluna), como no SQL Server. null se não houver SELECT ou houver '*'.
        public static List<KeyValuePair<string, bool>> ListaSelect(List<Simbolo> s)
        {
            int prof = 0, j = 0;
            for (; j < s.Count && !(prof == 0 && s[j].E("SELECT")); j++)
            {
                prof += s[j].Op("(") ? 1 : s[j].Op(")") ? -1 : 0;
            }
            for (j++; j < s.Count && (s[j].E("DISTINCT") || s[j].E("ALL")); j++)
            {
            }
            j += Em(s, j) != null && s[j].E("TOP") ? (Em(s, j + 1) != null && s[j + 1].Op("(") ? 4 : 2) : 0;
            var itens = new List<KeyValuePair<string, bool>>();
            for (int inicio = j, p = 0; j <= s.Count; j++)
            {
                bool fim = j == s.Count || (p == 0 && (s[j].Op(";") || new[] { "FROM", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "INTO" }.Any(s[j].E)));
                if (fim || (p == 0 && s[j].Op(",")))
                {
                    if (j == inicio || s[j - 1].Op("*"))
                    {
                        return null;
                    }
                    itens.Add(Item(s, inicio, j));
                    inicio = j + 1;
                    if (fim)
                    {
                        return itens;
                    }
                }
                p += j < s.Count && s[j].Op("(") ? 1 : j < s.Count && s[j].Op(")") ? -1 : 0;
            }
            return null;
        }

        private static KeyValuePair<string, bool> Item(List<Simbolo> s, int b, int e)
        {
            string tipo = null;
            int n = e - b;
            if (n >= 4 && (s[b].E("CAST") || s[b].E("CONVERT")) && s[b + 1].Op("("))
            {
                int fecho = Fecho(s, b + 1), de = -1, ate = -1;
                for (int q = b + 2, prof = 0; q < fecho; q++)
                {
                    prof += s[q].Op("(") ? 1 : s[q].Op(")") ? -1 : 0;
                    if (prof == 0 && s[b].E("CAST") && s[q].E("AS"))
                    {
                        de = q + 1;
                        ate = fecho;
                    }
                    else if (prof == 0 && s[b].E("CONVERT") && s[q].Op(",") && de < 0)
                    {
                        de = b + 2;
                        ate = q;
                    }
                }
                tipo = de < 0 ? null : string.Concat(s.Skip(de).Take(ate - de).Select(x => x.Tipo == TipoSimbolo.Nome ? x.Valor : x.Original));
            }
            else if (s[b].Tipo == TipoSimbolo.Variavel && !s[b].Valor.StartsWith("@@") && (n == 1 || (n == 2 && s[b + 1].Nomeavel) || (n == 3 && s[b + 1].E("AS"))))
            {
                tipo = s[b].Original;
            }
            Simbolo ultimo = s[e - 1], penultimo = n > 1 ? s[e - 2] : null;
            bool nomeado = n == 1 ? ultimo.Nomeavel && !ultimo.E("NULL")
                : n == 3 && ultimo.Nomeavel && penultimo.Op(".") ? true
                : (ultimo.Nomeavel || ultimo.Tipo == TipoSimbolo.Texto) && !ultimo.E("END") && !ultimo.E("NULL")
                    && (penultimo.E("AS") || penultimo.Op(")") || penultimo.Tipo == TipoSimbolo.Nome || penultimo.Tipo == TipoSimbolo.Numero
                        || penultimo.Tipo == TipoSimbolo.Texto || (penultimo.Tipo == TipoSimbolo.Palavra && !Inicios.Contains(penultimo.Valor) && !penultimo.E("NOT")));
            return new KeyValuePair<string, bool>(tipo, nomeado);
        }

        public static string Literal(string texto) => texto == null ? "NULL" : "'" + texto.Replace("'", "''") + "'";
    }
}
