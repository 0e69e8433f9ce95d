/*
 * Appends log lines for one run to a file and echoes each written line to a progress window when
 * FormProgresso is set. Header, both Log overloads and the timestamped lines all pass through
 * Escrever, so the file and the window always receive the same text.
 */
using System;
using System.IO;
using ActualizadorGis;

namespace CommonNET
{
    /// <summary>
    /// Log de uma execução num ficheiro ("%COMPUTADOR%" no nome dá o nome da máquina); cada linha
    /// vai também para a janela de progresso, se houver.
    /// </summary>
    public class Logger
    {
        private string _ficheiro;

        public Logger(string pasta, string nomeFicheiro)
        {
            Directory.CreateDirectory(pasta);
            // Only the file name goes through the "%COMPUTADOR%" replacement, so the same token
            // inside pasta is left as it is.
            _ficheiro = Path.Combine(pasta, nomeFicheiro.Replace("%COMPUTADOR%", Environment.MachineName));
        }

        public string Ficheiro
        {
            get { return _ficheiro; }
        }

        public MostraProgressoForm FormProgresso { get; set; }

        public void Header(string titulo)
        {
            this.Escrever(new string('=', 80));
            this.Escrever(string.Format("{0} - {1:yyyy-MM-dd HH:mm:ss} - {2}", titulo, DateTime.Now, Environment.MachineName));
            this.Escrever(new string('=', 80));
        }

        public void Log(string texto)
        {
            this.Escrever(string.Format("{0:HH:mm:ss} {1}", DateTime.Now, texto));
        }

        public void Log(string formato, params object[] args)
        {
            this.Log(string.Format(formato, args));
        }

        private void Escrever(string linha)
        {
            // AppendAllText creates the file if it is missing and opens and closes it again for
            // every line.
            File.AppendAllText(_ficheiro, linha + Environment.NewLine);
            if (this.FormProgresso != null)
            {
                this.FormProgresso.AppendMensagem(linha);
            }
        }
    }
}
