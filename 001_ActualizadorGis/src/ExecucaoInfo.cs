/*
 * Holds the state shared by the steps of one update run: the installation, whether it is offline
 * and from which folder, the version chosen and the lists of zips and scripts to apply. Steps read
 * values through GetPropertyValue, which answers some enum ids from its own fields and passes the
 * rest to InstalacaoInfo.Definicao. Names that are not enum members go to a dictionary that
 * PutPropertyValue fills. The lists are created once and handed out by reference, so items added
 * through a property or through GetPropertyValue end up in the same list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ActualizadorGisInterop;

namespace ActualizadorGis
{
    /// <summary>
    /// O que uma actualização precisa: a instalação, a versão escolhida e as listas de zips e
    /// scripts a aplicar. Responde às tasques por id (ordinal de ExecucaoInfoPropertyEnum), pelo
    /// próprio enum ou pelo nome; guarda também as propriedades que as tasques lhe põem por nome.
    /// </summary>
    public class ExecucaoInfo : ITasqueExecutionInfo
    {
        private InstalacaoInfo _instInfo;
        private bool _instalacaoOffline;
        /// <summary>
        /// Empty when the two-argument constructor is used; GetPropertyValue returns it as
        /// InstalacaoOfflineBasePath.
        /// </summary>
        private string _pastaOffline;
        /// <summary>
        /// Null until the VersaoAInstalar setter runs; GetPropertyValue and ToString both accept
        /// null here.
        /// </summary>
        private ComponentesZip _versaoAInstalar;
        /// <summary>
        /// These four lists are created here and never replaced, so every reference handed out
        /// stays the same list for the object's lifetime.
        /// </summary>
        private List<ComponentesZip> _listaZipsRpts = new List<ComponentesZip>();
        private List<ScriptBD> _listaScriptsBD = new List<ScriptBD>();
        private List<ComponentesZip> _listaZipsPermissoes = new List<ComponentesZip>();
        private List<ComponentesZip> _listaZipsManuais = new List<ComponentesZip>();
        /// <summary>
        /// Values put by steps under names that do not parse as ExecucaoInfoPropertyEnum members;
        /// keys use the default case-sensitive string comparison.
        /// </summary>
        private Dictionary<string, object> _propriedades = new Dictionary<string, object>();

        /// <summary>
        /// Passes an empty string as the offline folder.
        /// </summary>
        public ExecucaoInfo(InstalacaoInfo instInfo, bool instalacaoOffline)
            : this(instInfo, instalacaoOffline, "")
        {
        }

        public ExecucaoInfo(InstalacaoInfo instInfo, bool instalacaoOffline, string pasta)
        {
            _instInfo = instInfo;
            _instalacaoOffline = instalacaoOffline;
            _pastaOffline = pasta;
        }

        public ComponentesZip VersaoAInstalar
        {
            get { return _versaoAInstalar; }
            set { _versaoAInstalar = value; }
        }

        public List<ComponentesZip> ListaZipsRpts { get { return _listaZipsRpts; } }
        public List<ScriptBD> ListaScriptsBD { get { return _listaScriptsBD; } }
        public List<ComponentesZip> ListaZipsPermissoes { get { return _listaZipsPermissoes; } }
        public List<ComponentesZip> ListaZipsManuais { get { return _listaZipsManuais; } }

        public bool ModoFechoAnual
        {
            get { return _instInfo.ModoFechoAnual; }
        }

        public VersaoGIS VersaoGWApp
        {
            get { return _instInfo.VersaoGWApp; }
        }

        /// <summary>
        /// Se alguma carteira é PC ou se já existe o ficheiro DAT da base de dados principal.
        /// </summary>
        public bool IsAnyCarteiraPCOrDATFileExists
        {
            get
            {
                // The path is computed on every read, but the file check below runs only when no
                // carteira is PC, because || stops at the first true operand; a null or empty path
                // counts as no file.
                string ficheiroDAT = GISPCHelper.GetDBLitePath(HardCodedInfo.CS, (string)_instInfo.Definicao(ExecucaoInfoPropertyEnum.ConnectionNSP));
                return _instInfo.IsAnyCarteiraPC || (!string.IsNullOrEmpty(ficheiroDAT) && File.Exists(ficheiroDAT));
            }
        }

        /// <summary>
        /// Resolves an id in three ways: a string that parses as an ExecucaoInfoPropertyEnum member
        /// becomes that member, any other string is looked up in the dictionary, and an enum or int
        /// id is switched on by ordinal. For example, "VersaoBD" parses and returns the
        /// installation's VersaoBD, while a name never put returns null.
        /// </summary>
        public object GetPropertyValue(object id)
        {
            string nome = id as string;
            if (nome != null)
            {
                ExecucaoInfoPropertyEnum idNome;
                // Enum.TryParse also accepts numeric strings, so "3" resolves to the member with
                // ordinal 3 and not to a stored property named "3".
                if (!Enum.TryParse(nome, out idNome))
                {
                    object valor;
                    _propriedades.TryGetValue(nome, out valor);
                    return valor;
                }
                id = idNome;
            }
            // Convert.ToInt32 handles both a boxed int and a boxed enum; a null id converts to 0.
            switch ((ExecucaoInfoPropertyEnum)Convert.ToInt32(id))
            {
                case ExecucaoInfoPropertyEnum.Carteiras:
                    return _instInfo.Carteiras;
                case ExecucaoInfoPropertyEnum.VersaoBD:
                    return _instInfo.VersaoBD;
                case ExecucaoInfoPropertyEnum.VersaoAInstalar:
                    return _versaoAInstalar;
                case ExecucaoInfoPropertyEnum.VersaoAInstalarEmVersaoGIS:
                    // Returns null instead of throwing when no version has been chosen yet.
                    return _versaoAInstalar == null ? null : _versaoAInstalar.Versao;
                case ExecucaoInfoPropertyEnum.ListaScriptsBD:
                    return _listaScriptsBD;
                case ExecucaoInfoPropertyEnum.ListaZipsRpts:
                    return _listaZipsRpts;
                case ExecucaoInfoPropertyEnum.ListaZipsPermissoes:
                    return _listaZipsPermissoes;
                case ExecucaoInfoPropertyEnum.ListaZipsManuais:
                    return _listaZipsManuais;
                case ExecucaoInfoPropertyEnum.InstalacaoOffline:
                    return _instalacaoOffline;
                case ExecucaoInfoPropertyEnum.InstalacaoOfflineBasePath:
                    return _pastaOffline;
                // Members not handled above are answered by the installation's own settings.
                default:
                    return _instInfo.Definicao((ExecucaoInfoPropertyEnum)Convert.ToInt32(id));
            }
        }

        /// <summary>
        /// The cast unboxes, so T must match the stored type exactly; a null result throws when T
        /// is a non-nullable value type.
        /// </summary>
        public T GetPropertyValue<T>(int id)
        {
            return (T)this.GetPropertyValue((object)id);
        }

        /// <summary>
        /// A string key takes the name route and an enum or int key the ordinal route of the object
        /// overload.
        /// </summary>
        public TValue GetPropertyValue<TKey, TValue>(TKey id)
        {
            return (TValue)this.GetPropertyValue((object)id);
        }

        /// <summary>
        /// Overwrites any earlier value under the same name. A name that is also an enum member is
        /// stored, but GetPropertyValue resolves that name through the enum first.
        /// </summary>
        public void PutPropertyValue(string nome, object valor)
        {
            _propriedades[nome] = valor;
        }

        /// <summary>
        /// True for any name that parses as an enum member, even if its value is null, and for any
        /// name already put.
        /// </summary>
        public bool IsProperty(string nome)
        {
            ExecucaoInfoPropertyEnum id;
            return Enum.TryParse(nome, out id) || _propriedades.ContainsKey(nome);
        }

        /// <summary>
        /// string.Join calls ToString on each list element, and a null VersaoAInstalar prints as
        /// empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Servidor: {0}{1}", _instInfo.Servidor, Environment.NewLine);
            sb.AppendFormat("Versão da BD: {0}; versão da aplicação: {1}{2}", _instInfo.VersaoBD, _instInfo.VersaoGWApp, Environment.NewLine);
            sb.AppendFormat("Versão a instalar: {0} ({1}){2}", _versaoAInstalar, _instalacaoOffline ? "pasta " + _pastaOffline : "online", Environment.NewLine);
            sb.AppendFormat("Modo de fecho anual: {0}{1}", _instInfo.ModoFechoAnual ? "sim" : "não", Environment.NewLine);
            sb.AppendFormat("Relatórios: {0}{1}", string.Join(", ", _listaZipsRpts), Environment.NewLine);
            sb.AppendFormat("Scripts: {0}{1}", string.Join(", ", _listaScriptsBD), Environment.NewLine);
            sb.AppendFormat("Permissões: {0}{1}", string.Join(", ", _listaZipsPermissoes), Environment.NewLine);
            sb.AppendFormat("Manuais: {0}", string.Join(", ", _listaZipsManuais));
            return sb.ToString();
        }
    }
}
