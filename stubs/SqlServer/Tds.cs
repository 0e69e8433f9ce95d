// Substituto do Microsoft SQL Server, usado só para correr e testar o ActualizadorGis em máquinas sem ele.
// Uma ligação TDS 7.4 (sem encriptação): pacotes, PRELOGIN, LOGIN7, lotes SQL, RPC e tokens de resposta.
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
        private int tamanhoPacote = 4096;
        private int novoTamanho;
        private bool emProc;
        private long ultimoDone = -1;
        private long transacao;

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
                        var erro = e as ErroSql;
                        this.Erro(erro == null ? 50000 : erro.Numero, erro == null ? 16 : erro.Classe, e.Message);
                        this.Done(0xFD, 0x02, 0, 0);
                    }
                    this.Enviar();
                    if (this.novoTamanho > 0)
                    {
                        this.tamanhoPacote = this.novoTamanho;
                        this.novoTamanho = 0;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            finally
            {
                if (this.sessao != null)
                {
                    this.sessao.Dispose();
                }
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
            switch (tipo)
            {
                case 18:
                    this.PreLogin();
                    break;
                case 16:
                    this.Login(d);
                    break;
                case 1:
                    int h = Cabecalhos(d);
                    this.emProc = false;
                    this.ultimoDone = -1;
                    this.sessao.ExecutarLote(Encoding.Unicode.GetString(d, h, d.Length - h), null);
                    if (this.ultimoDone < 0)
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
                    this.PedidoTransacao(d);
                    break;
                case 6:
                    this.Done(0xFD, 0x20, 0, 0);
                    break;
                default:
                    throw new InvalidDataException("Tipo de pacote TDS não suportado: " + tipo);
            }
        }

        private void PreLogin()
        {
            // VERSION, ENCRYPTION (ENCRYPT_NOT_SUP), INSTOPT, MARS
            byte[] opcoes = { 0, 1, 2, 4 };
            byte[] tamanhos = { 6, 1, 1, 1 };
            int deslocamento = opcoes.Length * 5 + 1;
            for (int i = 0; i < opcoes.Length; i++)
            {
                this.B(opcoes[i]);
                this.B((byte)(deslocamento >> 8));
                this.B((byte)deslocamento);
                this.B(0);
                this.B(tamanhos[i]);
                deslocamento += tamanhos[i];
            }
            this.B(0xFF);
            Version v = this.servidor.Versao;
            this.r.Write(new byte[] { (byte)v.Major, (byte)v.Minor, (byte)(v.Build >> 8), (byte)v.Build, 0, 0, 2, 0, 0 });
        }

        private void Login(byte[] d)
        {
            int pacote = BitConverter.ToInt32(d, 8);
            Func<int, string> texto = o => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, o), BitConverter.ToUInt16(d, o + 2) * 2);
            string utilizador = texto(40);
            string bd = texto(68);
            this.baseLogin = bd.Length == 0 ? "master" : bd;
            var nova = new Sessao(this.servidor, this);
            if (!nova.Abrir(this.baseLogin))
            {
                nova.Dispose();
                this.Erro(4060, 11, "Cannot open database \"" + this.baseLogin + "\" requested by the login. The login failed.");
                this.Erro(18456, 14, "Login failed for user '" + utilizador + "'.");
                this.Done(0xFD, 0x02, 0, 0);
                return;
            }
            this.sessao = nova;
            this.baseLogin = nova.Base;
            this.MudouBase("master", nova.Base);
            this.EnvChange(7, Colacao, Vazio);
            this.EnvChangeTexto(2, "us_english", "");
            this.Info(5703, "Changed language setting to us_english.");
            this.B(0xAD);
            long inicio = this.Abrir16();
            Version v = this.servidor.Versao;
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

        private void Rpc(byte[] d)
        {
            int p = Cabecalhos(d);
            int tamanho = BitConverter.ToUInt16(d, p);
            p += 2;
            string proc;
            if (tamanho == 0xFFFF)
            {
                int id = BitConverter.ToUInt16(d, p);
                proc = id == 10 ? "sp_executesql" : "#" + id;
                p += 2;
            }
            else
            {
                proc = Encoding.Unicode.GetString(d, p, tamanho * 2);
                p += tamanho * 2;
            }
            p += 2;
            var argumentos = new List<KeyValuePair<string, object>>();
            while (p < d.Length && d[p] != 0x80 && d[p] != 0xFF && d[p] != 0xFE)
            {
                int n = d[p++];
                string nome = Encoding.Unicode.GetString(d, p, n * 2);
                p += n * 2 + 1;
                argumentos.Add(new KeyValuePair<string, object>(nome.Length == 0 ? null : nome, LerValor(d, ref p)));
            }
            this.emProc = true;
            bool ok = true;
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var parametros = argumentos.Skip(2).Where(a => a.Key != null).ToDictionary(a => a.Key, a => a.Value, StringComparer.OrdinalIgnoreCase);
                ok = this.sessao.ExecutarLote(Convert.ToString(argumentos[0].Value), parametros);
            }
            else
            {
                try
                {
                    this.sessao.Procedimento(proc, argumentos);
                }
                catch (ErroSql e)
                {
                    this.Erro(e.Numero, e.Classe, e.Message);
                    ok = false;
                }
            }
            if (ok)
            {
                this.B(0x79);
                this.I32(0);
            }
            this.Done(0xFE, ok ? 0 : 0x02, 0xE0, 0);
        }

        /// Pedidos do gestor de transacções (SqlConnection.BeginTransaction, Commit, Rollback).
        private void PedidoTransacao(byte[] d)
        {
            int pedido = BitConverter.ToUInt16(d, Cabecalhos(d));
            byte[] antiga = BitConverter.GetBytes(this.transacao);
            switch (pedido)
            {
                case 5:
                    this.sessao.Transacao("BEGIN", false);
                    this.EnvChange(8, BitConverter.GetBytes(++this.transacao), Vazio);
                    break;
                case 7:
                case 8:
                    this.sessao.Transacao(pedido == 7 ? "COMMIT" : "ROLLBACK", false);
                    this.EnvChange(pedido == 7 ? (byte)9 : (byte)10, Vazio, antiga);
                    break;
                case 0:
                    break;
                default:
                    throw new InvalidDataException("Pedido de transacção TDS não suportado: " + pedido);
            }
            this.Done(0xFD, 0, 0, 0);
        }

        private static int Cabecalhos(byte[] d)
        {
            int total = d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;
            return total >= 4 && total <= d.Length ? total : 0;
        }

        /// TYPE_INFO e valor de um parâmetro RPC.
        private static object LerValor(byte[] d, ref int p)
        {
            byte tipo = d[p++];
            int n;
            switch (tipo)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    p++;
                    n = d[p++];
                    int i = p;
                    p += n;
                    if (n == 0)
                    {
                        return null;
                    }
                    switch (tipo)
                    {
                        case 0x26: return n == 1 ? d[i] : n == 2 ? BitConverter.ToInt16(d, i) : n == 4 ? BitConverter.ToInt32(d, i) : (object)BitConverter.ToInt64(d, i);
                        case 0x68: return d[i] != 0;
                        case 0x6D: return n == 4 ? BitConverter.ToSingle(d, i) : BitConverter.ToDouble(d, i);
                        case 0x6E: return (n == 4 ? BitConverter.ToInt32(d, i) : ((long)BitConverter.ToInt32(d, i) << 32) | BitConverter.ToUInt32(d, i + 4)) / 10000m;
                        case 0x6F:
                            return n == 4 ? Base1900.AddDays(BitConverter.ToUInt16(d, i)).AddMinutes(BitConverter.ToUInt16(d, i + 2))
                                : Base1900.AddDays(BitConverter.ToInt32(d, i)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, i + 4) * 10 / 3.0));
                        default: return new Guid(d.AsSpan(i, 16));
                    }
                case 0x6A: case 0x6C:
                    int escala = d[p + 2];
                    p += 3;
                    n = d[p++];
                    p += n;
                    if (n == 0)
                    {
                        return null;
                    }
                    decimal valor = (decimal)new BigInteger(d.AsSpan(p - n + 1, n - 1), true);
                    for (int k = 0; k < escala; k++)
                    {
                        valor /= 10;
                    }
                    return d[p - n] == 1 ? valor : -valor;
                case 0x28: case 0x29: case 0x2A: case 0x2B:
                    int escalaT = tipo == 0x28 ? 0 : d[p++];
                    n = d[p++];
                    p += n;
                    if (n == 0)
                    {
                        return null;
                    }
                    int bytesT = tipo == 0x28 ? 0 : escalaT <= 2 ? 3 : escalaT <= 4 ? 4 : 5;
                    long ticks = 0;
                    for (int k = bytesT - 1; k >= 0; k--)
                    {
                        ticks = (ticks << 8) | d[p - n + k];
                    }
                    ticks *= (long)Math.Pow(10, 7 - escalaT);
                    if (tipo == 0x29)
                    {
                        return new TimeSpan(ticks);
                    }
                    int dia = p - n + bytesT;
                    DateTime data = new DateTime(1, 1, 1).AddDays(d[dia] | (d[dia + 1] << 8) | (d[dia + 2] << 16)).AddTicks(ticks);
                    if (tipo == 0x2B)
                    {
                        int minutos = BitConverter.ToInt16(d, dia + 3);
                        return new DateTimeOffset(data.AddMinutes(minutos), TimeSpan.FromMinutes(minutos));
                    }
                    return data;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    bool maximo = BitConverter.ToUInt16(d, p) == 0xFFFF;
                    bool texto = tipo != 0xA5 && tipo != 0xAD;
                    byte[] colacao = texto ? d.AsSpan(p + 2, 5).ToArray() : null;
                    p += texto ? 7 : 2;
                    byte[] bytes = maximo ? LerPlp(d, ref p) : LerBytes(d, ref p, BitConverter.ToUInt16(d, p), 2, 0xFFFF);
                    return bytes == null || !texto ? (object)bytes : Codificacao(tipo, colacao).GetString(bytes);
                case 0x63: case 0x23: case 0x22:
                    p += tipo == 0x22 ? 4 : 9;
                    byte[] longo = LerBytes(d, ref p, BitConverter.ToInt32(d, p), 4, -1);
                    return longo == null || tipo == 0x22 ? (object)longo : Codificacao(tipo == 0x63 ? (byte)0xE7 : (byte)0xA7, d.AsSpan(p - longo.Length - 9, 5).ToArray()).GetString(longo);
                default:
                    throw new InvalidDataException("Tipo de parâmetro TDS não suportado pelo substituto: 0x" + tipo.ToString("X2"));
            }
        }

        private static byte[] LerBytes(byte[] d, ref int p, int n, int prefixo, int nulo)
        {
            p += prefixo;
            if (n == nulo)
            {
                return null;
            }
            p += n;
            return d.AsSpan(p - n, n).ToArray();
        }

        private static byte[] LerPlp(byte[] d, ref int p)
        {
            ulong total = BitConverter.ToUInt64(d, p);
            p += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var m = new MemoryStream();
            int n;
            while ((n = BitConverter.ToInt32(d, p)) > 0)
            {
                m.Write(d, p + 4, n);
                p += 4 + n;
            }
            p += 4;
            return m.ToArray();
        }

        private static Encoding Codificacao(byte tipo, byte[] colacao)
        {
            return tipo == 0xE7 || tipo == 0xEF ? Encoding.Unicode : (colacao[3] & 0x04) != 0 ? Encoding.UTF8 : Encoding.GetEncoding(1252);
        }

        public override void Colunas(Coluna[] colunas)
        {
            this.B(0x81);
            this.U16(colunas.Length);
            foreach (Coluna c in colunas)
            {
                this.I32(0);
                this.U16(0x0001);
                switch (c.Tipo)
                {
                    case TipoColuna.Bit: this.r.Write(new byte[] { 0x68, 1 }); break;
                    case TipoColuna.Int: this.r.Write(new byte[] { 0x26, 4 }); break;
                    case TipoColuna.BigInt: this.r.Write(new byte[] { 0x26, 8 }); break;
                    case TipoColuna.Float: this.r.Write(new byte[] { 0x6D, 8 }); break;
                    case TipoColuna.Decimal: this.r.Write(new byte[] { 0x6A, 17, c.Precisao, c.Escala }); break;
                    case TipoColuna.DataHora: this.r.Write(new byte[] { 0x6F, 8 }); break;
                    case TipoColuna.Guid: this.r.Write(new byte[] { 0x24, 16 }); break;
                    default:
                        bool texto = c.Tipo == TipoColuna.Texto || c.Tipo == TipoColuna.TextoMax;
                        this.B(texto ? (byte)0xE7 : (byte)0xA5);
                        this.U16(c.Tipo == TipoColuna.TextoMax || c.Tipo == TipoColuna.BinarioMax ? 0xFFFF : 8000);
                        this.r.Write(texto ? Colacao : Vazio);
                        break;
                }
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
                if (v == null && tipo != TipoColuna.Texto && tipo != TipoColuna.Binario && tipo != TipoColuna.TextoMax && tipo != TipoColuna.BinarioMax)
                {
                    this.B(0);
                    continue;
                }
                switch (tipo)
                {
                    case TipoColuna.Bit: this.r.Write(new byte[] { 1, (bool)v ? (byte)1 : (byte)0 }); break;
                    case TipoColuna.Int: this.B(4); this.I32((int)v); break;
                    case TipoColuna.BigInt: this.B(8); this.I64((long)v); break;
                    case TipoColuna.Float: this.B(8); this.r.Write(BitConverter.GetBytes((double)v)); break;
                    case TipoColuna.Guid: this.B(16); this.r.Write(((Guid)v).ToByteArray()); break;
                    case TipoColuna.DataHora:
                        var data = (DateTime)v;
                        long ticks = (long)Math.Round(data.TimeOfDay.TotalMilliseconds * 0.3);
                        this.B(8);
                        this.I32((data.Date - Base1900).Days + (ticks >= 25920000 ? 1 : 0));
                        this.I32(ticks >= 25920000 ? 0 : (int)ticks);
                        break;
                    case TipoColuna.Decimal:
                        int[] partes = decimal.GetBits((decimal)v);
                        var mantissa = ((BigInteger)(uint)partes[2] << 64) | ((BigInteger)(uint)partes[1] << 32) | (uint)partes[0];
                        mantissa *= BigInteger.Pow(10, colunas[i].Escala - ((partes[3] >> 16) & 0xFF));
                        var bytes = new byte[16];
                        mantissa.ToByteArray(true).CopyTo(bytes, 0);
                        this.B(17);
                        this.B(partes[3] < 0 ? (byte)0 : (byte)1);
                        this.r.Write(bytes);
                        break;
                    default:
                        byte[] dados = v == null ? null : v is string s ? Encoding.Unicode.GetBytes(s) : (byte[])v;
                        if (tipo == TipoColuna.Texto || tipo == TipoColuna.Binario)
                        {
                            this.U16(dados == null ? 0xFFFF : dados.Length);
                        }
                        else
                        {
                            this.I64(dados == null ? -1 : dados.Length);
                            if (dados != null && dados.Length > 0)
                            {
                                this.I32(dados.Length);
                            }
                        }
                        this.r.Write(dados ?? Vazio);
                        if (dados != null && (tipo == TipoColuna.TextoMax || tipo == TipoColuna.BinarioMax))
                        {
                            this.I32(0);
                        }
                        break;
                }
            }
        }

        public override void Feito(long? linhas, bool consulta, bool erro)
        {
            if (!this.emProc)
            {
                this.ultimoDone = this.r.Position + 1;
            }
            this.Done(this.emProc ? (byte)0xFF : (byte)0xFD, 0x01 | (erro ? 0x02 : 0) | (linhas.HasValue ? 0x10 : 0), consulta ? 0xC1 : 0, linhas ?? 0);
        }

        public override void Erro(int numero, int classe, string mensagem)
        {
            this.Mensagem(0xAA, numero, classe, mensagem);
        }

        public override void Info(int numero, string mensagem)
        {
            this.Mensagem(0xAB, numero, 0, mensagem);
        }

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
            this.B(1);
            this.B((byte)classe);
            this.U16(texto.Length);
            this.r.Write(Encoding.Unicode.GetBytes(texto));
            this.BVarChar(Environment.MachineName);
            this.BVarChar("");
            this.I32(1);
            this.Fechar16(inicio);
        }

        private void Done(byte token, int estado, int comando, long linhas)
        {
            this.B(token);
            this.U16(estado);
            this.U16(comando);
            this.I64(linhas);
        }

        private void EnvChange(byte tipo, byte[] novo, byte[] antigo)
        {
            this.B(0xE3);
            this.U16(3 + novo.Length + antigo.Length);
            this.B(tipo);
            this.B((byte)novo.Length);
            this.r.Write(novo);
            this.B((byte)antigo.Length);
            this.r.Write(antigo);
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

        private void B(byte v)
        {
            this.r.WriteByte(v);
        }

        private void U16(int v)
        {
            this.r.Write(BitConverter.GetBytes((ushort)v));
        }

        private void I32(int v)
        {
            this.r.Write(BitConverter.GetBytes(v));
        }

        private void I64(long v)
        {
            this.r.Write(BitConverter.GetBytes(v));
        }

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

        private void Enviar()
        {
            byte[] dados = this.r.ToArray();
            this.r.SetLength(0);
            int espaco = this.tamanhoPacote - 8;
            byte numero = 1;
            int spid = this.sessao == null ? 0 : this.sessao.Id;
            for (int o = 0; o < dados.Length || o == 0; o += espaco)
            {
                int n = Math.Min(espaco, dados.Length - o);
                var pacote = new byte[n + 8];
                pacote[0] = 4;
                pacote[1] = (byte)(o + n >= dados.Length ? 1 : 0);
                pacote[2] = (byte)((n + 8) >> 8);
                pacote[3] = (byte)(n + 8);
                pacote[4] = (byte)(spid >> 8);
                pacote[5] = (byte)spid;
                pacote[6] = numero++;
                Array.Copy(dados, o, pacote, 8, n);
                this.rede.Write(pacote, 0, pacote.Length);
                if (dados.Length == 0)
                {
                    break;
                }
            }
        }

        private byte[] LerMensagem(out byte tipo, out byte estado)
        {
            var m = new MemoryStream();
            tipo = 0;
            estado = 0;
            for (bool primeiro = true; ; primeiro = false)
            {
                byte[] cabecalho = this.LerExacto(8);
                byte[] corpo = cabecalho == null ? null : this.LerExacto(((cabecalho[2] << 8) | cabecalho[3]) - 8);
                if (corpo == null)
                {
                    return null;
                }
                if (primeiro)
                {
                    tipo = cabecalho[0];
                    estado = cabecalho[1];
                }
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
            for (int lidos = 0; lidos < b.Length;)
            {
                int k = this.rede.Read(b, lidos, b.Length - lidos);
                if (k <= 0)
                {
                    return null;
                }
                lidos += k;
            }
            return b;
        }
    }
}
