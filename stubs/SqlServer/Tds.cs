// Substituto do Microsoft SQL Server, usado só para correr e testar o ActualizadorGis em máquinas sem ele.
// Uma ligação TDS 7.4 sem encriptação: pacotes, PRELOGIN, LOGIN7, lotes SQL, RPC e os tokens de resposta.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SubstitutoSqlServer
{
    internal sealed class LigacaoTds : Saida
    {
        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] Colacao = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly byte[] Vazio = new byte[0];
        private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        private readonly TcpClient cliente;
        private readonly NetworkStream rede;
        private readonly Servidor servidor;
        private readonly MemoryStream r = new MemoryStream();
        private Sessao sessao;
        private string baseLogin;
        private int tamanhoPacote = 4096, novoTamanho;
        private bool emProc;
        private long ultimoDone = -1, transacao;

        public LigacaoTds(TcpClient cliente, Servidor servidor)
        {
            this.cliente = cliente;
            this.rede = cliente.GetStream();
            this.servidor = servidor;
        }

        public void Correr()
        {
            try
            {
                byte[] dados;
                while ((dados = this.LerMensagem(out byte tipo, out byte estado)) != null)
                {
                    try
                    {
                        this.Tratar(tipo, estado, dados);
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        this.r.SetLength(0);
                        this.Erro((e as ErroSql)?.Numero ?? 50000, (e as ErroSql)?.Classe ?? 16, e.Message);
                        this.Done(0xFD, 0x02, 0, 0);
                    }
                    this.Enviar();
                    this.tamanhoPacote = this.novoTamanho > 0 ? this.novoTamanho : this.tamanhoPacote;
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            finally
            {
                this.sessao?.Dispose();
                this.cliente.Close();
            }
        }

        private void Tratar(byte tipo, byte estado, byte[] d)
        {
            if ((estado & 0x18) != 0 && this.sessao != null)
            {
                this.sessao.Repor(this.baseLogin);
                this.EnvChange(18, Vazio, Vazio);
            }
            if (tipo != 18 && tipo != 16 && this.sessao == null)
            {
                throw new InvalidDataException("Pedido TDS antes do LOGIN7.");
            }
            this.emProc = tipo == 3;
            this.ultimoDone = -1;
            switch (tipo)
            {
                case 18:
                    // PRELOGIN: VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, MARS
                    Version v = this.servidor.Versao;
                    this.r.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                        (byte)v.Major, (byte)v.Minor, (byte)(v.Build >> 8), (byte)v.Build, 0, 0, 2, 0, 0 });
                    break;
                case 16:
                    this.Login(d);
                    break;
                case 1:
                    this.sessao.ExecutarLote(Encoding.Unicode.GetString(d, Cabecalhos(d), d.Length - Cabecalhos(d)), null);
                    // O lote acaba num DONE final: o último DONE se nada veio depois dele (um PRINT
                    // depois do último comando obriga a um DONE novo).
                    if (this.ultimoDone < 0 || this.r.Position != this.ultimoDone + 12)
                    {
                        this.Done(0xFD, 0, 0, 0);
                    }
                    else
                    {
                        this.r.GetBuffer()[this.ultimoDone] &= 0xFE;
                    }
                    break;
                case 3:
                    this.Rpc(d);
                    break;
                case 14:
                    this.PedidoTransacao(BitConverter.ToUInt16(d, Cabecalhos(d)));
                    break;
                case 6:
                    this.Done(0xFD, 0x20, 0, 0);
                    break;
                default:
                    throw new InvalidDataException("Tipo de pacote TDS não suportado: " + tipo);
            }
        }

        private void Login(byte[] d)
        {
            Func<int, string> texto = o => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, o), BitConverter.ToUInt16(d, o + 2) * 2);
            int pacote = BitConverter.ToInt32(d, 8);
            this.baseLogin = texto(68).Length == 0 ? "master" : texto(68);
            var nova = new Sessao(this.servidor, this);
            // No user name or password is checked. Login fails only when Abrir cannot open the
            // database, whereas SQL Server also rejects unknown logins and wrong passwords.
            if (!nova.Abrir(this.baseLogin))
            {
                nova.Dispose();
                this.Erro(4060, 11, "Cannot open database \"" + this.baseLogin + "\" requested by the login. The login failed.");
                this.Erro(18456, 14, "Login failed for user '" + texto(40) + "'.");
                this.Done(0xFD, 0x02, 0, 0);
                return;
            }
            this.sessao = nova;
            this.baseLogin = nova.Base;
            this.MudouBase("master", nova.Base);
            this.EnvChange(7, Colacao, Vazio);
            this.EnvChangeTexto(2, "us_english", "");
            this.Info(5703, "Changed language setting to us_english.");
            Version v = this.servidor.Versao;
            this.B(0xAD);
            long inicio = this.Abrir16();
            this.r.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            this.BVarChar("Microsoft SQL Server");
            this.r.Write(new byte[] { (byte)v.Major, (byte)v.Minor, (byte)(v.Build >> 8), (byte)v.Build });
            this.Fechar16(inicio);
            if (pacote >= 512 && pacote <= 32767)
            {
                this.EnvChangeTexto(4, pacote.ToString(), this.tamanhoPacote.ToString());
                this.novoTamanho = pacote;
            }
            this.Done(0xFD, 0, 0, 0);
        }

        /// RPC: sp_executesql (ProcID 10) com parâmetros, ou um procedimento pelo nome.
        private void Rpc(byte[] d)
        {
            int p = Cabecalhos(d) + 2, tamanho = BitConverter.ToUInt16(d, p - 2);
            // Only ProcID 10 is recognised by number. Any other ProcID becomes a "#n" name handed
            // to Procedimento, whereas SQL Server runs the corresponding system procedure.
            string proc = tamanho == 0xFFFF ? (BitConverter.ToUInt16(d, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(d, p)) : Encoding.Unicode.GetString(d, p, tamanho * 2);
            p += (tamanho == 0xFFFF ? 2 : tamanho * 2) + 2;
            var argumentos = new List<KeyValuePair<string, object>>();
            while (p < d.Length && d[p] != 0x80 && d[p] != 0xFF && d[p] != 0xFE)
            {
                string nome = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
                p += d[p] * 2 + 2;
                argumentos.Add(new KeyValuePair<string, object>(nome.Length == 0 ? null : nome, LerValor(d, ref p)));
            }
            bool ok = true;
            try
            {
                if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    // Only named arguments from the third one on reach the batch, and unnamed ones
                    // are dropped. SQL Server binds sp_executesql parameter values given by
                    // position as well.
                    ok = this.sessao.ExecutarLote(Convert.ToString(argumentos[0].Value),
                        argumentos.Skip(2).Where(a => a.Key != null).ToDictionary(a => a.Key, a => a.Value, StringComparer.OrdinalIgnoreCase));
                }
                else
                {
                    this.sessao.Procedimento(proc, argumentos);
                }
            }
            catch (ErroSql e)
            {
                this.Erro(e.Numero, e.Classe, e.Message);
                ok = false;
            }
            if (ok)
            {
                // The return status is always 0 here, whereas SQL Server reports the value of the
                // procedure's RETURN.
                this.B(0x79);
                this.I32(0);
            }
            this.Done(0xFE, ok ? 0 : 0x02, 0xE0, 0);
        }

        /// Pedidos do gestor de transacções (SqlConnection.BeginTransaction, Commit, Rollback).
        private void PedidoTransacao(int pedido)
        {
            byte[] antiga = BitConverter.GetBytes(this.transacao);
            if (pedido == 5)
            {
                this.sessao.Transacao("BEGIN", false);
                this.EnvChange(8, BitConverter.GetBytes(++this.transacao), Vazio);
            }
            else if (pedido == 7 || pedido == 8)
            {
                this.sessao.Transacao(pedido == 7 ? "COMMIT" : "ROLLBACK", false);
                this.EnvChange(pedido == 7 ? (byte)9 : (byte)10, Vazio, antiga);
            }
            else if (pedido != 0)
            {
                throw new InvalidDataException("Pedido de transacção TDS não suportado: " + pedido);
            }
            this.Done(0xFD, 0, 0, 0);
        }

        /// Tamanho de ALL_HEADERS no início de um pedido (0 se não houver).
        private static int Cabecalhos(byte[] d) => d.Length >= 4 && BitConverter.ToInt32(d, 0) >= 4 && BitConverter.ToInt32(d, 0) <= d.Length ? BitConverter.ToInt32(d, 0) : 0;

        /// TYPE_INFO e valor de um parâmetro RPC.
        private static object LerValor(byte[] d, ref int p)
        {
            byte tipo = d[p++];
            if (tipo == 0x26 || tipo == 0x68 || tipo == 0x6D || tipo == 0x6E || tipo == 0x6F || tipo == 0x24 || tipo == 0x6A || tipo == 0x6C)
            {
                // INTN, BITN, FLTN, MONEYN, DATETIMN, GUID, DECIMALN, NUMERICN: tamanho (e precisão, escala), valor com tamanho de 1 byte
                int escala = tipo == 0x6A || tipo == 0x6C ? d[p + 2] : 0, i = p + (tipo == 0x6A || tipo == 0x6C ? 4 : 2), n = d[i - 1];
                p = i + n;
                return n == 0 ? null
                    : tipo == 0x26 ? (n == 1 ? d[i] : n == 2 ? BitConverter.ToInt16(d, i) : n == 4 ? BitConverter.ToInt32(d, i) : (object)BitConverter.ToInt64(d, i))
                    : tipo == 0x68 ? d[i] != 0
                    : tipo == 0x6D ? (n == 4 ? BitConverter.ToSingle(d, i) : BitConverter.ToDouble(d, i))
                    : tipo == 0x6E ? (n == 4 ? BitConverter.ToInt32(d, i) : ((long)BitConverter.ToInt32(d, i) << 32) | BitConverter.ToUInt32(d, i + 4)) / 10000m
                    : tipo == 0x6F ? (n == 4 ? Base1900.AddDays(BitConverter.ToUInt16(d, i)).AddMinutes(BitConverter.ToUInt16(d, i + 2))
                        : Base1900.AddDays(BitConverter.ToInt32(d, i)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, i + 4) * 10 / 3.0)))
                    : tipo == 0x24 ? new Guid(d.AsSpan(i, 16))
                    : (object)((d[i] == 1 ? 1 : -1) * (decimal)new BigInteger(d.AsSpan(i + 1, n - 1), true) / (decimal)BigInteger.Pow(10, escala));
            }
            if (tipo >= 0x28 && tipo <= 0x2B)
            {
                // DATE, TIME, DATETIME2, DATETIMEOFFSET
                int escala = tipo == 0x28 ? 0 : d[p++], n = d[p++], i = p, bytesHora = tipo == 0x28 ? 0 : escala <= 2 ? 3 : escala <= 4 ? 4 : 5;
                p += n;
                long ticks = Enumerable.Range(0, bytesHora).Sum(k => (long)d[i + k] << (8 * k)) * (long)Math.Pow(10, 7 - escala);
                DateTime data = tipo == 0x29 || n == 0 ? DateTime.MinValue : new DateTime(1, 1, 1).AddDays(d[i + bytesHora] | (d[i + bytesHora + 1] << 8) | (d[i + bytesHora + 2] << 16)).AddTicks(ticks);
                int minutos = tipo == 0x2B && n > 0 ? BitConverter.ToInt16(d, i + bytesHora + 3) : 0;
                return n == 0 ? null : tipo == 0x29 ? new TimeSpan(ticks) : tipo == 0x2B ? new DateTimeOffset(data.AddMinutes(minutos), TimeSpan.FromMinutes(minutos)) : (object)data;
            }
            if (tipo == 0xE7 || tipo == 0xEF || tipo == 0xA7 || tipo == 0xAF || tipo == 0xA5 || tipo == 0xAD)
            {
                // (N)VARCHAR, (N)CHAR, (VAR)BINARY: tamanho máximo (0xFFFF = MAX, em PLP), colação nos de texto
                bool maximo = BitConverter.ToUInt16(d, p) == 0xFFFF, texto = tipo != 0xA5 && tipo != 0xAD;
                byte[] colacao = texto ? d.AsSpan(p + 2, 5).ToArray() : null;
                p += texto ? 7 : 2;
                byte[] bytes = maximo ? LerPlp(d, ref p) : LerBytes(d, ref p, BitConverter.ToUInt16(d, p), 2, 0xFFFF);
                return bytes == null || !texto ? (object)bytes : Codificacao(tipo, colacao).GetString(bytes);
            }
            if (tipo == 0x63 || tipo == 0x23 || tipo == 0x22)
            {
                // NTEXT, TEXT, IMAGE: tamanho de 4 bytes, colação nos de texto, valor com tamanho de 4 bytes
                byte[] colacao = d.AsSpan(p + 4, 5).ToArray();
                p += tipo == 0x22 ? 4 : 9;
                byte[] longo = LerBytes(d, ref p, BitConverter.ToInt32(d, p), 4, -1);
                return longo == null || tipo == 0x22 ? (object)longo : Codificacao(tipo == 0x63 ? (byte)0xE7 : (byte)0xA7, colacao).GetString(longo);
            }
            // Any type outside these groups, such as XML, table-valued or CLR types, throws here,
            // while SQL Server accepts them as RPC parameters.
            throw new InvalidDataException("Tipo de parâmetro TDS não suportado pelo substituto: 0x" + tipo.ToString("X2"));
        }

        private static byte[] LerBytes(byte[] d, ref int p, int n, int prefixo, int nulo)
        {
            p += prefixo + (n == nulo ? 0 : n);
            return n == nulo ? null : d.AsSpan(p - n, n).ToArray();
        }

        private static byte[] LerPlp(byte[] d, ref int p)
        {
            p += 8;
            if (BitConverter.ToUInt64(d, p - 8) == ulong.MaxValue)
            {
                return null;
            }
            var m = new MemoryStream();
            for (int n; (n = BitConverter.ToInt32(d, p)) > 0; p += 4 + n)
            {
                m.Write(d, p + 4, n);
            }
            p += 4;
            return m.ToArray();
        }

        /// <summary>
        /// Non-Unicode text whose collation is not UTF-8 is always decoded as code page 1252,
        /// whatever the collation's locale. SQL Server uses the code page of that collation.
        /// </summary>
        private static Encoding Codificacao(byte tipo, byte[] colacao) => tipo == 0xE7 || tipo == 0xEF ? Encoding.Unicode : (colacao[3] & 0x04) != 0 ? Encoding.UTF8 : Encoding.GetEncoding(1252);

        public override void Colunas(Coluna[] colunas)
        {
            this.B(0x81);
            this.U16(colunas.Length);
            foreach (Coluna c in colunas)
            {
                this.r.Write(new byte[] { 0, 0, 0, 0, 1, 0 });
                bool texto = c.Tipo == TipoColuna.Texto || c.Tipo == TipoColuna.TextoMax, maximo = c.Tipo == TipoColuna.TextoMax || c.Tipo == TipoColuna.BinarioMax;
                this.r.Write(c.Tipo == TipoColuna.Bit ? new byte[] { 0x68, 1 } : c.Tipo == TipoColuna.Int ? new byte[] { 0x26, 4 } : c.Tipo == TipoColuna.BigInt ? new byte[] { 0x26, 8 }
                    : c.Tipo == TipoColuna.Float ? new byte[] { 0x6D, 8 } : c.Tipo == TipoColuna.Decimal ? new byte[] { 0x6A, 17, c.Precisao, c.Escala }
                    : c.Tipo == TipoColuna.DataHora ? new byte[] { 0x6F, 8 } : c.Tipo == TipoColuna.Guid ? new byte[] { 0x24, 16 }
                    : new byte[] { texto ? (byte)0xE7 : (byte)0xA5, maximo ? (byte)0xFF : (byte)0x40, maximo ? (byte)0xFF : (byte)0x1F }.Concat(texto ? Colacao : Vazio).ToArray());
                this.BVarChar(c.Nome);
            }
        }

        public override void Linha(Coluna[] colunas, object[] valores)
        {
            this.B(0xD1);
            for (int i = 0; i < colunas.Length; i++)
            {
                object v = valores[i];
                TipoColuna tipo = colunas[i].Tipo;
                if (tipo >= TipoColuna.Texto)
                {
                    // NVARCHAR/VARBINARY: tamanho de 2 bytes (0xFFFF = NULL); os MAX em PLP com um só pedaço
                    byte[] dados = v == null ? null : v is string s ? Encoding.Unicode.GetBytes(s) : (byte[])v;
                    bool maximo = tipo == TipoColuna.TextoMax || tipo == TipoColuna.BinarioMax;
                    this.r.Write(maximo ? BitConverter.GetBytes(dados == null ? -1L : dados.Length) : BitConverter.GetBytes((ushort)(dados == null ? 0xFFFF : dados.Length)));
                    this.r.Write(maximo && dados != null && dados.Length > 0 ? BitConverter.GetBytes(dados.Length) : Vazio);
                    this.r.Write(dados ?? Vazio);
                    this.r.Write(maximo && dados != null ? BitConverter.GetBytes(0) : Vazio);
                    continue;
                }
                byte[] b = v == null ? Vazio : tipo == TipoColuna.Bit ? new[] { (bool)v ? (byte)1 : (byte)0 } : tipo == TipoColuna.Int ? BitConverter.GetBytes((int)v)
                    : tipo == TipoColuna.BigInt ? BitConverter.GetBytes((long)v) : tipo == TipoColuna.Float ? BitConverter.GetBytes((double)v)
                    : tipo == TipoColuna.Guid ? ((Guid)v).ToByteArray() : tipo == TipoColuna.DataHora ? DataHora((DateTime)v) : Decimal((decimal)v, colunas[i].Escala);
                this.B((byte)b.Length);
                this.r.Write(b);
            }
        }

        /// DATETIME: dias desde 1900-01-01 e trezentos avos de segundo.
        private static byte[] DataHora(DateTime data)
        {
            long t = (long)Math.Round(data.TimeOfDay.TotalMilliseconds * 0.3);
            return BitConverter.GetBytes((data.Date - Base1900).Days + (t >= 25920000 ? 1 : 0)).Concat(BitConverter.GetBytes(t >= 25920000 ? 0 : (int)t)).ToArray();
        }

        /// DECIMAL(38, escala): sinal e inteiro de 16 bytes.
        private static byte[] Decimal(decimal valor, int escala)
        {
            int[] partes = decimal.GetBits(valor);
            var mantissa = (((BigInteger)(uint)partes[2] << 64) | ((BigInteger)(uint)partes[1] << 32) | (uint)partes[0]) * BigInteger.Pow(10, escala - ((partes[3] >> 16) & 0xFF));
            var bytes = new byte[17];
            bytes[0] = partes[3] < 0 ? (byte)0 : (byte)1;
            mantissa.ToByteArray(true).CopyTo(bytes, 1);
            return bytes;
        }

        public override void Feito(long? linhas, bool consulta, bool erro)
        {
            this.ultimoDone = this.emProc ? -1 : this.r.Position + 1;
            this.Done(this.emProc ? (byte)0xFF : (byte)0xFD, 0x01 | (erro ? 0x02 : 0) | (linhas.HasValue ? 0x10 : 0), consulta ? 0xC1 : 0, linhas ?? 0);
        }

        public override void Erro(int numero, int classe, string mensagem) => this.Mensagem(0xAA, numero, classe, mensagem);

        public override void Info(int numero, string mensagem) => this.Mensagem(0xAB, numero, 0, mensagem);

        public override void MudouBase(string antiga, string nova)
        {
            this.EnvChangeTexto(1, nova, antiga);
            this.Info(5701, "Changed database context to '" + nova + "'.");
        }

        private void Mensagem(byte token, int numero, int classe, string texto)
        {
            this.B(token);
            long inicio = this.Abrir16();
            this.I32(numero);
            this.r.Write(new byte[] { 1, (byte)classe });
            this.U16(texto.Length);
            this.r.Write(Encoding.Unicode.GetBytes(texto));
            this.BVarChar(Environment.MachineName);
            this.BVarChar("");
            // Every error and info message carries line number 1, an empty procedure name and the
            // machine name as server. SQL Server reports the actual line and procedure where the
            // message arose.
            this.I32(1);
            this.Fechar16(inicio);
        }

        private void Done(byte token, int estado, int comando, long linhas)
        {
            this.B(token);
            this.U16(estado);
            this.U16(comando);
            this.r.Write(BitConverter.GetBytes(linhas));
        }

        private void EnvChange(byte tipo, byte[] novo, byte[] antigo)
        {
            this.B(0xE3);
            this.U16(3 + novo.Length + antigo.Length);
            this.r.Write(new[] { tipo, (byte)novo.Length }.Concat(novo).Concat(new[] { (byte)antigo.Length }).Concat(antigo).ToArray());
        }

        private void EnvChangeTexto(byte tipo, string novo, string antigo)
        {
            this.B(0xE3);
            long inicio = this.Abrir16();
            this.B(tipo);
            this.BVarChar(novo);
            this.BVarChar(antigo);
            this.Fechar16(inicio);
        }

        private void B(byte v) => this.r.WriteByte(v);

        private void U16(int v) => this.r.Write(BitConverter.GetBytes((ushort)v));

        private void I32(int v) => this.r.Write(BitConverter.GetBytes(v));

        private void BVarChar(string s)
        {
            this.B((byte)s.Length);
            this.r.Write(Encoding.Unicode.GetBytes(s));
        }

        private long Abrir16()
        {
            this.U16(0);
            return this.r.Position;
        }

        private void Fechar16(long inicio)
        {
            int tamanho = (int)(this.r.Position - inicio);
            this.r.GetBuffer()[inicio - 2] = (byte)tamanho;
            this.r.GetBuffer()[inicio - 1] = (byte)(tamanho >> 8);
        }

        /// Envia a resposta acumulada em pacotes do tamanho negociado.
        private void Enviar()
        {
            byte[] dados = this.r.ToArray();
            this.r.SetLength(0);
            int espaco = this.tamanhoPacote - 8, spid = this.sessao == null ? 0 : this.sessao.Id;
            for (int o = 0, numero = 1; o < dados.Length || o == 0; o += espaco, numero++)
            {
                int n = Math.Min(espaco, dados.Length - o);
                var cabecalho = new byte[] { 4, (byte)(o + n >= dados.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(spid >> 8), (byte)spid, (byte)numero, 0 };
                this.rede.Write(cabecalho.Concat(dados.Skip(o).Take(n)).ToArray(), 0, n + 8);
                if (dados.Length == 0)
                {
                    break;
                }
            }
        }

        private byte[] LerMensagem(out byte tipo, out byte estado)
        {
            var m = new MemoryStream();
            tipo = estado = 0;
            for (bool primeiro = true; ; primeiro = false)
            {
                byte[] cabecalho = this.LerExacto(8);
                byte[] corpo = cabecalho == null ? null : this.LerExacto(((cabecalho[2] << 8) | cabecalho[3]) - 8);
                if (corpo == null)
                {
                    return null;
                }
                tipo = primeiro ? cabecalho[0] : tipo;
                estado = primeiro ? cabecalho[1] : estado;
                m.Write(corpo, 0, corpo.Length);
                if ((cabecalho[1] & 0x01) != 0)
                {
                    return m.ToArray();
                }
            }
        }

        private byte[] LerExacto(int n)
        {
            var b = new byte[Math.Max(0, n)];
            for (int lidos = 0, k; lidos < b.Length; lidos += k)
            {
                if ((k = this.rede.Read(b, lidos, b.Length - lidos)) <= 0)
                {
                    return null;
                }
            }
            return b;
        }
    }
}
