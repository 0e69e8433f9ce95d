// Substituto do System.ServiceProcess do .NET Framework (ServiceController, ServiceControllerStatus e
// TimeoutException), usado só para correr e testar o ActualizadorGis em máquinas sem Windows: o
// ServiceController do Mono lança NotImplementedException.
// Cada serviço registado é um ficheiro <estado>/servicos/<Nome>.txt: a primeira linha é o estado
// (Stopped, Running, Paused, ...), a segunda, quando existe, os argumentos do último Start.
// <estado> é a variável de ambiente ACTGIS_STANDINS ou, sem ela, %TEMP%/ActualizadorGisStandIns.
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    /// <summary>
    /// Lançada por WaitForStatus quando o serviço não chega ao estado pedido no tempo dado.
    /// </summary>
    public class TimeoutException : SystemException
    {
        public TimeoutException()
            : base()
        {
        }

        public TimeoutException(string message)
            : base(message)
        {
        }

        public TimeoutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Como o real: o construtor não verifica o serviço; ler Status (ou DisplayName) de um serviço não
    /// registado lança InvalidOperationException. Status fica em cache até Refresh().
    /// </summary>
    public class ServiceController : Component
    {
        private readonly string nome;
        private ServiceControllerStatus estado;
        private bool estadoLido;

        public ServiceController(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("O nome do serviço não pode ser vazio.", "name");
            }
            this.nome = name;
        }

        public string ServiceName
        {
            get
            {
                return this.nome;
            }
        }

        public string DisplayName
        {
            get
            {
                RegistoServicos.LerEstado(this.nome);
                return this.nome;
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!this.estadoLido)
                {
                    this.estado = RegistoServicos.LerEstado(this.nome);
                    this.estadoLido = true;
                }
                return this.estado;
            }
        }

        /// <summary>
        /// Um serviço parado não aceita pedidos, como no Windows.
        /// </summary>
        public bool CanStop
        {
            get
            {
                return this.Status != ServiceControllerStatus.Stopped && this.Status != ServiceControllerStatus.StopPending;
            }
        }

        public bool CanPauseAndContinue
        {
            get
            {
                return this.CanStop;
            }
        }

        public void Refresh()
        {
            this.estadoLido = false;
        }

        public void Start()
        {
            this.Start(new string[0]);
        }

        public void Start(string[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }
            this.Mudar("iniciar", ServiceControllerStatus.Running, string.Join(" ", args), ServiceControllerStatus.Stopped);
        }

        public void Stop()
        {
            this.Mudar("parar", ServiceControllerStatus.Stopped, null
                , ServiceControllerStatus.Running, ServiceControllerStatus.Paused, ServiceControllerStatus.PausePending
                , ServiceControllerStatus.StartPending, ServiceControllerStatus.ContinuePending);
        }

        public void Pause()
        {
            this.Mudar("pausar", ServiceControllerStatus.Paused, null, ServiceControllerStatus.Running);
        }

        public void Continue()
        {
            this.Mudar("retomar", ServiceControllerStatus.Running, null, ServiceControllerStatus.Paused);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            this.WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        /// <summary>
        /// Relê o ficheiro do serviço a cada 250 ms até ver o estado pedido.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime inicio = DateTime.UtcNow;
            this.Refresh();
            while (this.Status != desiredStatus)
            {
                if (DateTime.UtcNow - inicio >= timeout)
                {
                    throw new TimeoutException(string.Format("O serviço «{0}» não chegou ao estado {1} no tempo indicado (está em {2}).", this.nome, desiredStatus, this.Status));
                }
                Thread.Sleep(250);
                this.Refresh();
            }
        }

        public void Close()
        {
            this.estadoLido = false;
        }

        protected override void Dispose(bool disposing)
        {
            this.Close();
            base.Dispose(disposing);
        }

        private void Mudar(string accao, ServiceControllerStatus novo, string argumentos, params ServiceControllerStatus[] estadosAceites)
        {
            ServiceControllerStatus actual = RegistoServicos.LerEstado(this.nome);
            if (Array.IndexOf(estadosAceites, actual) < 0)
            {
                throw new InvalidOperationException(string.Format("Não é possível {0} o serviço «{1}» no computador '.': o serviço está em {2}.", accao, this.nome, actual));
            }
            RegistoServicos.Escrever(this.nome, novo, argumentos);
        }
    }

    /// <summary>
    /// O registo de serviços do substituto, para os outros substitutos (ex.: GWServicoEventos -service)
    /// e para os testes.
    /// </summary>
    public static class RegistoServicos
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

        public static string PastaServicos
        {
            get
            {
                return Directory.CreateDirectory(Path.Combine(PastaEstado, "servicos")).FullName;
            }
        }

        public static bool Existe(string nome)
        {
            return File.Exists(Ficheiro(nome));
        }

        /// <summary>
        /// Regista o serviço parado; um serviço já registado fica como está.
        /// </summary>
        public static void Registar(string nome)
        {
            if (!Existe(nome))
            {
                Escrever(nome, ServiceControllerStatus.Stopped, null);
            }
        }

        public static void Desregistar(string nome)
        {
            if (Existe(nome))
            {
                File.Delete(Ficheiro(nome));
            }
        }

        internal static ServiceControllerStatus LerEstado(string nome)
        {
            string ficheiro = Ficheiro(nome);
            if (!File.Exists(ficheiro))
            {
                throw new InvalidOperationException(string.Format("Não é possível abrir o serviço «{0}» no computador '.': o serviço não está instalado.", nome));
            }
            string[] linhas = File.ReadAllLines(ficheiro);
            ServiceControllerStatus estado;
            if (linhas.Length == 0 || !Enum.TryParse(linhas[0].Trim(), true, out estado))
            {
                throw new InvalidOperationException(string.Format("Estado inválido no ficheiro do serviço «{0}»: {1}", nome, ficheiro));
            }
            return estado;
        }

        /// <summary>
        /// Escreve para um ficheiro temporário e troca-o, para que quem espera pelo estado nunca leia
        /// um ficheiro a meio. Sem argumentos novos, mantém os do último Start.
        /// </summary>
        internal static void Escrever(string nome, ServiceControllerStatus estado, string argumentos)
        {
            string ficheiro = Ficheiro(nome);
            if (argumentos == null && File.Exists(ficheiro))
            {
                string[] linhas = File.ReadAllLines(ficheiro);
                argumentos = linhas.Length > 1 ? linhas[1] : "";
            }
            string temporario = ficheiro + ".tmp";
            File.WriteAllText(temporario, estado + Environment.NewLine + (argumentos ?? "") + Environment.NewLine);
            if (File.Exists(ficheiro))
            {
                File.Replace(temporario, ficheiro, null);
            }
            else
            {
                File.Move(temporario, ficheiro);
            }
        }

        /// <summary>
        /// Os nomes de serviço do Windows não distinguem maiúsculas: procura o ficheiro assim.
        /// </summary>
        private static string Ficheiro(string nome)
        {
            string pasta = PastaServicos;
            foreach (string existente in Directory.GetFiles(pasta, "*.txt"))
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(existente), nome, StringComparison.OrdinalIgnoreCase))
                {
                    return existente;
                }
            }
            return Path.Combine(pasta, nome + ".txt");
        }
    }
}
