// Substituto do catálogo COM+ (comadmin.dll), usado só para correr e testar o ActualizadorGis em
// máquinas sem Windows/COM+. O catálogo é o ficheiro <estado>/comadmin.xml, onde <estado> é a
// variável de ambiente ACTGIS_STANDINS ou, sem ela, %TEMP%/ActualizadorGisStandIns:
//   <catalogo>
//     <aplicacao> <valor nome="ID" tipo="String">{...}</valor> <valor nome="Name" ...>GISMed</valor> ...
//       <componente> <valor nome="CLSID" ...>{...}</valor> <valor nome="ProgID" ...>...</valor> </componente>
//     </aplicacao>
//     <instancia> InstanceID, Application (o ID da aplicação), ProcessID </instancia>
//   </catalogo>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace COMAdmin
{
    /// <summary>
    /// Uma colecção do catálogo: o elemento XML dos seus objectos, o valor que é a chave (Key), o que é
    /// o nome (Name), a colecção-mãe e os valores de um objecto novo (Add).
    /// </summary>
    internal sealed class TipoColeccao
    {
        public static readonly TipoColeccao Aplicacoes = new TipoColeccao("Applications", "aplicacao", "ID", "Name", null
            , new Dictionary<string, object>
            {
                { "Name", "" },
                { "Activation", 1 },
                { "Identity", "Interactive User" },
                { "ApplicationAccessChecksEnabled", true },
                { "ShutdownAfter", 3 },
            });

        public static readonly TipoColeccao Componentes = new TipoColeccao("Components", "componente", "CLSID", "ProgID", Aplicacoes
            , new Dictionary<string, object> { { "ProgID", "" } });

        public static readonly TipoColeccao Instancias = new TipoColeccao("ApplicationInstances", "instancia", "InstanceID", "InstanceID", null
            , new Dictionary<string, object>());

        private TipoColeccao(string nome, string elemento, string chave, string valorNome, TipoColeccao mae, Dictionary<string, object> valoresIniciais)
        {
            this.Nome = nome;
            this.Elemento = elemento;
            this.Chave = chave;
            this.ValorNome = valorNome;
            this.Mae = mae;
            this.ValoresIniciais = valoresIniciais;
        }

        public string Nome { get; private set; }
        public string Elemento { get; private set; }
        public string Chave { get; private set; }
        public string ValorNome { get; private set; }
        public TipoColeccao Mae { get; private set; }
        public Dictionary<string, object> ValoresIniciais { get; private set; }

        public static TipoColeccao Obter(string nome, TipoColeccao mae)
        {
            foreach (TipoColeccao tipo in new[] { Aplicacoes, Componentes, Instancias })
            {
                if (string.Equals(tipo.Nome, nome, StringComparison.OrdinalIgnoreCase) && tipo.Mae == mae)
                {
                    return tipo;
                }
            }
            throw Catalogo.Erro(Catalogo.E_INVALIDARG, "A colecção «{0}» não existe {1}.", nome
                , mae == null ? "no catálogo" : "em " + mae.Nome);
        }
    }

    /// <summary>
    /// Leitura e escrita do ficheiro do catálogo.
    /// </summary>
    internal static class Catalogo
    {
        public const int COMADMIN_E_OBJECT_DOES_NOT_EXIST = unchecked((int)0x80110809);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int RPC_S_SERVER_UNAVAILABLE = unchecked((int)0x800706BA);

        public static string Ficheiro
        {
            get
            {
                return Path.Combine(CatalogoStandIn.PastaEstado, "comadmin.xml");
            }
        }

        public static XDocument Ler()
        {
            return File.Exists(Ficheiro) ? XDocument.Load(Ficheiro) : new XDocument(new XElement("catalogo"));
        }

        /// <summary>
        /// Escreve para um temporário e troca-o, para que outro processo nunca leia meio catálogo.
        /// </summary>
        public static void Gravar(XDocument doc)
        {
            string temporario = Ficheiro + ".tmp";
            doc.Save(temporario);
            if (File.Exists(Ficheiro))
            {
                File.Replace(temporario, Ficheiro, null);
            }
            else
            {
                File.Move(temporario, Ficheiro);
            }
        }

        public static COMException Erro(int hresult, string formato, params object[] args)
        {
            return new COMException(string.Format(formato, args), hresult);
        }

        public static string NovaChave()
        {
            return Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        public static Dictionary<string, object> LerValores(XElement elemento)
        {
            var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement valor in elemento.Elements("valor"))
            {
                TypeCode tipo = (TypeCode)Enum.Parse(typeof(TypeCode), (string)valor.Attribute("tipo"));
                valores[(string)valor.Attribute("nome")] = Convert.ChangeType(valor.Value, tipo, CultureInfo.InvariantCulture);
            }
            return valores;
        }

        /// <summary>
        /// Substitui os valores do elemento; os elementos filhos (componentes) ficam.
        /// </summary>
        public static void EscreverValores(XElement elemento, IDictionary<string, object> valores)
        {
            elemento.Elements("valor").Remove();
            foreach (KeyValuePair<string, object> valor in valores.Where(v => v.Value != null).Reverse())
            {
                elemento.AddFirst(new XElement("valor"
                    , new XAttribute("nome", valor.Key)
                    , new XAttribute("tipo", Type.GetTypeCode(valor.Value.GetType())),
                    Convert.ToString(valor.Value, CultureInfo.InvariantCulture)));
            }
        }

        public static string Valor(XElement elemento, string nome)
        {
            object valor;
            return LerValores(elemento).TryGetValue(nome, out valor) ? Convert.ToString(valor, CultureInfo.InvariantCulture) : null;
        }

        public static bool Igual(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Como o catálogo real, aceita o ID ou o nome da aplicação.
        /// </summary>
        public static XElement ProcurarAplicacao(XDocument doc, string idOuNome)
        {
            return doc.Root.Elements("aplicacao").FirstOrDefault(a => Igual(Valor(a, "ID"), idOuNome))
                ?? doc.Root.Elements("aplicacao").FirstOrDefault(a => Igual(Valor(a, "Name"), idOuNome));
        }

        public static XElement ObterAplicacao(XDocument doc, string idOuNome)
        {
            XElement aplicacao = ProcurarAplicacao(doc, idOuNome);
            if (aplicacao == null)
            {
                throw Erro(COMADMIN_E_OBJECT_DOES_NOT_EXIST, "A aplicação COM+ «{0}» não existe.", idOuNome);
            }
            return aplicacao;
        }

        public static void RemoverInstancias(XDocument doc, string idAplicacao)
        {
            doc.Root.Elements("instancia").Where(i => Igual(Valor(i, "Application"), idAplicacao)).Remove();
        }

        /// <summary>
        /// Os métodos do catálogo recebem um identificador ou uma lista deles num object.
        /// </summary>
        public static IEnumerable<string> Lista(object identificadores)
        {
            IEnumerable lista = identificadores as IEnumerable;
            if (identificadores is string || lista == null)
            {
                return new[] { Convert.ToString(identificadores, CultureInfo.InvariantCulture) };
            }
            return lista.Cast<object>().Select(i => Convert.ToString(i, CultureInfo.InvariantCulture)).ToList();
        }

        public static bool ProcessoExiste(string pid)
        {
            int id;
            if (!int.TryParse(pid, out id))
            {
                return false;
            }
            try
            {
                Process.GetProcessById(id).Dispose();
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Para os outros substitutos (SetupGWServer) e os testes: instala e remove aplicações, componentes
    /// e instâncias no catálogo, como fariam um instalador e o próprio COM+.
    /// </summary>
    public static class CatalogoStandIn
    {
        public static string PastaEstado
        {
            get
            {
                string pasta = Environment.GetEnvironmentVariable("ACTGIS_STANDINS");
                if (string.IsNullOrEmpty(pasta))
                {
                    pasta = Path.Combine(Path.GetTempPath(), "ActualizadorGisStandIns");
                }
                Directory.CreateDirectory(pasta);
                return pasta;
            }
        }

        public static string FicheiroCatalogo
        {
            get
            {
                return Catalogo.Ficheiro;
            }
        }

        /// <summary>
        /// Cria a aplicação (ou actualiza a que já tem esse nome) e devolve o seu ID.
        /// </summary>
        public static string AdicionarAplicacao(string nome, IDictionary<string, object> valores)
        {
            XDocument doc = Catalogo.Ler();
            XElement aplicacao = Catalogo.ProcurarAplicacao(doc, nome);
            Dictionary<string, object> actuais;
            if (aplicacao == null)
            {
                aplicacao = new XElement("aplicacao");
                doc.Root.Add(aplicacao);
                actuais = new Dictionary<string, object>(TipoColeccao.Aplicacoes.ValoresIniciais, StringComparer.OrdinalIgnoreCase);
                actuais["ID"] = Catalogo.NovaChave();
                actuais["Name"] = nome;
            }
            else
            {
                actuais = Catalogo.LerValores(aplicacao);
            }
            foreach (KeyValuePair<string, object> valor in valores ?? new Dictionary<string, object>())
            {
                actuais[valor.Key] = valor.Value;
            }
            Catalogo.EscreverValores(aplicacao, actuais);
            Catalogo.Gravar(doc);
            return Convert.ToString(actuais["ID"]);
        }

        /// <summary>
        /// Instala o componente na aplicação. Um CLSID só pode estar numa aplicação: se já estiver no
        /// catálogo, fica onde está e devolve false.
        /// </summary>
        public static bool AdicionarComponente(string nomeAplicacao, string clsid, string progId, IDictionary<string, object> valores)
        {
            XDocument doc = Catalogo.Ler();
            XElement aplicacao = Catalogo.ObterAplicacao(doc, nomeAplicacao);
            if (doc.Root.Descendants("componente").Any(c => Catalogo.Igual(Catalogo.Valor(c, "CLSID"), clsid)))
            {
                return false;
            }
            var actuais = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "CLSID", clsid }, { "ProgID", progId } };
            foreach (KeyValuePair<string, object> valor in valores ?? new Dictionary<string, object>())
            {
                actuais[valor.Key] = valor.Value;
            }
            XElement componente = new XElement("componente");
            Catalogo.EscreverValores(componente, actuais);
            aplicacao.Add(componente);
            Catalogo.Gravar(doc);
            return true;
        }

        /// <summary>
        /// Remove as aplicações com esse nome, os seus componentes e instâncias.
        /// </summary>
        public static bool RemoverAplicacao(string nome)
        {
            XDocument doc = Catalogo.Ler();
            List<XElement> aplicacoes = doc.Root.Elements("aplicacao").Where(a => Catalogo.Igual(Catalogo.Valor(a, "Name"), nome)).ToList();
            foreach (XElement aplicacao in aplicacoes)
            {
                Catalogo.RemoverInstancias(doc, Catalogo.Valor(aplicacao, "ID"));
                aplicacao.Remove();
            }
            Catalogo.Gravar(doc);
            return aplicacoes.Count > 0;
        }

        /// <summary>
        /// Regista uma instância em execução da aplicação (o processo que a aloja) e devolve o InstanceID.
        /// </summary>
        public static string AdicionarInstancia(string nomeAplicacao, int processId)
        {
            XDocument doc = Catalogo.Ler();
            XElement aplicacao = Catalogo.ObterAplicacao(doc, nomeAplicacao);
            string id = Catalogo.NovaChave();
            XElement instancia = new XElement("instancia");
            Catalogo.EscreverValores(instancia, new Dictionary<string, object>
            {
                { "InstanceID", id },
                { "Application", Catalogo.Valor(aplicacao, "ID") },
                { "ProcessID", processId },
            });
            doc.Root.Add(instancia);
            Catalogo.Gravar(doc);
            return id;
        }
    }
}
