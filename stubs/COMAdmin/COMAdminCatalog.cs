// Substituto dos tipos do interop COMAdmin (COM+ 1.0 Admin Type Library) que o ActualizadorGis chama:
// COMAdminCatalog, COMAdminCatalogCollection, COMAdminCatalogObject e ICatalogObject, usado só para
// correr e testar o ActualizadorGis em máquinas sem Windows/COM+. Trabalham sobre o ficheiro do
// catálogo (ver Catalogo.cs); os erros são COMException com os HRESULT do COM+.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace COMAdmin
{
    public interface ICatalogObject
    {
        object Key { get; }

        object Name { get; }

        object get_Value(string bstrPropName);

        void set_Value(string bstrPropName, object val);
    }

    public class COMAdminCatalogObject : ICatalogObject
    {
        private readonly TipoColeccao tipo;
        private readonly Dictionary<string, object> valores;

        internal COMAdminCatalogObject(TipoColeccao tipo, Dictionary<string, object> valores)
        {
            this.tipo = tipo;
            this.valores = new Dictionary<string, object>(valores, StringComparer.OrdinalIgnoreCase);
        }

        public object Key
        {
            get
            {
                return this.get_Value(this.tipo.Chave);
            }
        }

        public object Name
        {
            get
            {
                return this.get_Value(this.tipo.ValorNome);
            }
        }

        internal bool Alterado { get; set; }

        internal Dictionary<string, object> Valores
        {
            get
            {
                return this.valores;
            }
        }

        public object get_Value(string bstrPropName)
        {
            object valor;
            if (!this.valores.TryGetValue(bstrPropName, out valor))
            {
                throw Catalogo.Erro(Catalogo.E_INVALIDARG, "A propriedade «{0}» não existe neste objecto de {1}.", bstrPropName, this.tipo.Nome);
            }
            return valor;
        }

        public void set_Value(string bstrPropName, object val)
        {
            this.valores[bstrPropName] = val;
            this.Alterado = true;
        }
    }

    /// <summary>
    /// Como a real: Populate() lê o catálogo; Add() e Remove() só mudam a cópia em memória até
    /// SaveChanges(), que escreve no ficheiro os objectos alterados, novos e removidos.
    /// </summary>
    public class COMAdminCatalogCollection : IEnumerable
    {
        private readonly TipoColeccao tipo;
        private readonly string chaveMae;
        private readonly List<COMAdminCatalogObject> objectos = new List<COMAdminCatalogObject>();
        private readonly List<string> removidos = new List<string>();

        internal COMAdminCatalogCollection(TipoColeccao tipo, string chaveMae)
        {
            this.tipo = tipo;
            this.chaveMae = chaveMae;
        }

        public IEnumerator GetEnumerator()
        {
            return this.objectos.ToList().GetEnumerator();
        }

        public void Populate()
        {
            this.objectos.Clear();
            this.removidos.Clear();
            foreach (XElement elemento in this.Elementos(Catalogo.Ler()))
            {
                this.objectos.Add(new COMAdminCatalogObject(this.tipo, Catalogo.LerValores(elemento)));
            }
        }

        /// <summary>
        /// A colecção de um objecto desta colecção (ex.: os "Components" de uma aplicação, pela Key).
        /// </summary>
        public object GetCollection(string bstrCollName, object varObjectKey)
        {
            TipoColeccao filha = TipoColeccao.Obter(bstrCollName, this.tipo);
            string chave = Convert.ToString(varObjectKey);
            if (!this.objectos.Any(o => Catalogo.Igual(Convert.ToString(o.Key), chave)))
            {
                throw Catalogo.Erro(Catalogo.COMADMIN_E_OBJECT_DOES_NOT_EXIST, "O objecto «{0}» não existe em {1}.", chave, this.tipo.Nome);
            }
            return new COMAdminCatalogCollection(filha, chave);
        }

        public object Add()
        {
            var objecto = new COMAdminCatalogObject(this.tipo, this.tipo.ValoresIniciais);
            objecto.set_Value(this.tipo.Chave, Catalogo.NovaChave());
            this.objectos.Add(objecto);
            return objecto;
        }

        public void Remove(int lIndex)
        {
            if (lIndex < 0 || lIndex >= this.objectos.Count)
            {
                throw Catalogo.Erro(Catalogo.E_INVALIDARG, "Índice {0} fora da colecção {1} ({2} objectos).", lIndex, this.tipo.Nome, this.objectos.Count);
            }
            this.removidos.Add(Convert.ToString(this.objectos[lIndex].Key));
            this.objectos.RemoveAt(lIndex);
        }

        public int SaveChanges()
        {
            XDocument doc = Catalogo.Ler();
            XElement contentor = this.Contentor(doc);
            int alterados = 0;
            foreach (string chave in this.removidos)
            {
                XElement elemento = this.Procurar(contentor, chave);
                if (elemento != null)
                {
                    if (this.tipo == TipoColeccao.Aplicacoes)
                    {
                        Catalogo.RemoverInstancias(doc, chave);
                    }
                    elemento.Remove();
                    alterados++;
                }
            }
            foreach (COMAdminCatalogObject objecto in this.objectos.Where(o => o.Alterado))
            {
                XElement elemento = this.Procurar(contentor, Convert.ToString(objecto.Key));
                if (elemento == null)
                {
                    elemento = new XElement(this.tipo.Elemento);
                    contentor.Add(elemento);
                }
                Catalogo.EscreverValores(elemento, objecto.Valores);
                objecto.Alterado = false;
                alterados++;
            }
            Catalogo.Gravar(doc);
            this.removidos.Clear();
            return alterados;
        }

        private XElement Contentor(XDocument doc)
        {
            return this.chaveMae == null ? doc.Root : Catalogo.ObterAplicacao(doc, this.chaveMae);
        }

        private IEnumerable<XElement> Elementos(XDocument doc)
        {
            return this.Contentor(doc).Elements(this.tipo.Elemento);
        }

        private XElement Procurar(XElement contentor, string chave)
        {
            return contentor.Elements(this.tipo.Elemento).FirstOrDefault(e => Catalogo.Igual(Catalogo.Valor(e, this.tipo.Chave), chave));
        }
    }

    public class COMAdminCatalog
    {
        public object GetCollection(string bstrCollName)
        {
            return new COMAdminCatalogCollection(TipoColeccao.Obter(bstrCollName, null), null);
        }

        /// <summary>
        /// Move os componentes (CLSID ou ProgID, um ou uma lista) de uma aplicação para outra (ID ou nome).
        /// </summary>
        public void MoveComponents(string bstrSourceApplicationIDOrName, ref object pVarCLSIDOrProgID, string bstrDestinationApplicationIDOrName)
        {
            XDocument doc = Catalogo.Ler();
            XElement origem = Catalogo.ObterAplicacao(doc, bstrSourceApplicationIDOrName);
            XElement destino = Catalogo.ObterAplicacao(doc, bstrDestinationApplicationIDOrName);
            foreach (string id in Catalogo.Lista(pVarCLSIDOrProgID))
            {
                XElement componente = origem.Elements("componente").FirstOrDefault(c =>
                    Catalogo.Igual(Catalogo.Valor(c, "CLSID"), id) || Catalogo.Igual(Catalogo.Valor(c, "ProgID"), id));
                if (componente == null)
                {
                    throw Catalogo.Erro(Catalogo.COMADMIN_E_OBJECT_DOES_NOT_EXIST, "O componente «{0}» não existe na aplicação «{1}».", id, bstrSourceApplicationIDOrName);
                }
                componente.Remove();
                destino.Add(componente);
            }
            Catalogo.Gravar(doc);
        }

        /// <summary>
        /// Retira as instâncias do catálogo (não mata processos). A de um processo que já não existe
        /// também sai, mas dá RPC_S_SERVER_UNAVAILABLE, como a de um dllhost morto.
        /// </summary>
        public void ShutdownApplicationInstances(ref object pVarApplicationInstanceID)
        {
            XDocument doc = Catalogo.Ler();
            var mortas = new List<string>();
            foreach (string id in Catalogo.Lista(pVarApplicationInstanceID))
            {
                XElement instancia = doc.Root.Elements("instancia").FirstOrDefault(i => Catalogo.Igual(Catalogo.Valor(i, "InstanceID"), id));
                if (instancia == null)
                {
                    throw Catalogo.Erro(Catalogo.COMADMIN_E_OBJECT_DOES_NOT_EXIST, "A instância «{0}» não existe.", id);
                }
                if (!Catalogo.ProcessoExiste(Catalogo.Valor(instancia, "ProcessID")))
                {
                    mortas.Add(id);
                }
                instancia.Remove();
            }
            Catalogo.Gravar(doc);
            if (mortas.Count > 0)
            {
                throw Catalogo.Erro(Catalogo.RPC_S_SERVER_UNAVAILABLE, "O servidor RPC não está disponível (instância {0}).", string.Join(", ", mortas));
            }
        }

        /// <summary>
        /// Pára a aplicação (ID ou nome): as suas instâncias saem do catálogo.
        /// </summary>
        public void ShutdownApplication(string bstrApplicationIDOrName)
        {
            // Here only the instance entries are removed from the catalog file and no process is
            // stopped, unlike COM+, where shutting down an application ends its server processes.
            XDocument doc = Catalogo.Ler();
            XElement aplicacao = Catalogo.ObterAplicacao(doc, bstrApplicationIDOrName);
            Catalogo.RemoverInstancias(doc, Catalogo.Valor(aplicacao, "ID"));
            Catalogo.Gravar(doc);
        }
    }
}
