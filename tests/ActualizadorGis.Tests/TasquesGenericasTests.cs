/*
 * Exercises single tasks against files, a registered service and a local HTTP server that each
 * test builds itself. Most tests run a task first in Testar mode, checking that it reports the
 * right outcome without changing the destination. They then run it in Executar mode and check the
 * effect. The service test registers a GUID-named service through RegistoServicos and reads its
 * state and arguments back from a text file in RegistoServicos.PastaServicos. The download test
 * serves one path from an HttpListener on a free loopback port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace ActualizadorGis.Tests
{
    /// <summary>
    /// As tasques genéricas do 003, em teste (não mexem em nada) e a executar, sobre ficheiros que
    /// o teste cria.
    /// </summary>
    public class TasquesGenericasTests
    {
        [Fact]
        public void CopyFileTasqueTestaECopiaParaUmaPasta()
        {
            using (PastaTemporaria pasta = new PastaTemporaria())
            {
                string origem = pasta.Ficheiro("origem/a.dll", "novo");
                string destino = Path.Combine(pasta.Caminho, "destino");
                Directory.CreateDirectory(destino);
                pasta.Ficheiro("destino/a.dll", "velho");

                CopyFileTasque semOverwrite = new CopyFileTasque(origem, destino, false);
                // Without overwrite, an existing destination file already fails in test mode.
                Assert.Equal(TasqueResultEnum.Falhou, semOverwrite.Executar(null, TasqueExecutionModeEnum.Testar));
                Assert.Contains("já existe no destino", semOverwrite.ExecutionResultInfo.Log);

                CopyFileTasque copia = new CopyFileTasque(origem, destino, true);
                Assert.Equal(TasqueResultEnum.Sucesso, copia.Executar(null, TasqueExecutionModeEnum.Testar));
                // Test mode leaves the old content in place.
                Assert.Equal("velho", File.ReadAllText(Path.Combine(destino, "a.dll")));

                Assert.Equal(TasqueResultEnum.Sucesso, copia.Executar(null, TasqueExecutionModeEnum.Executar));
                Assert.Equal("novo", File.ReadAllText(Path.Combine(destino, "a.dll")));
            }
        }

        [Fact]
        public void CopyFolderTasqueTestaECopiaTudo()
        {
            using (PastaTemporaria pasta = new PastaTemporaria())
            {
                pasta.Ficheiro("origem/a.txt", "a");
                pasta.Ficheiro("origem/sub/b.txt", "b");
                string origem = Path.Combine(pasta.Caminho, "origem");
                string destino = Path.Combine(pasta.Caminho, "destino");

                // A missing source folder fails in test mode.
                Assert.Equal(TasqueResultEnum.Falhou, new CopyFolderTasque(Path.Combine(pasta.Caminho, "nada"), destino).Executar(null, TasqueExecutionModeEnum.Testar));

                CopyFolderTasque copia = new CopyFolderTasque(origem, destino);
                Assert.Equal(TasqueResultEnum.Sucesso, copia.Executar(null, TasqueExecutionModeEnum.Testar));
                // Test mode leaves the destination empty. The folder must exist after the call,
                // since GetFileSystemEntries throws on a missing one.
                Assert.Empty(Directory.GetFileSystemEntries(destino));

                Assert.Equal(TasqueResultEnum.Sucesso, copia.Executar(null, TasqueExecutionModeEnum.Executar));
                // Execute copies recursively and keeps the sub subfolder.
                Assert.Equal("b", File.ReadAllText(Path.Combine(destino, "sub", "b.txt")));
                Assert.True(File.Exists(Path.Combine(destino, "a.txt")));
            }
        }

        [Fact]
        public void UnzipFileTasqueExtraiEGuardaAListaNaPropriedade()
        {
            using (PastaTemporaria pasta = new PastaTemporaria())
            {
                string zip = Path.Combine(pasta.Caminho, "MANUAIS_12.0.0.1.ZIP");
                // Builds a zip with one entry under a MANUAIS folder, so extraction has to
                // recreate the subfolder. Disposing the stream finishes the archive before it is
                // read.
                using (ZipOutputStream saida = new ZipOutputStream(File.Create(zip)))
                {
                    byte[] dados = System.Text.Encoding.ASCII.GetBytes("manual");
                    saida.PutNextEntry(new ZipEntry("MANUAIS/manual.txt"));
                    saida.Write(dados, 0, dados.Length);
                }
                string destino = Path.Combine(pasta.Caminho, "destino");
                Directory.CreateDirectory(destino);
                ExecucaoInfo info = new ExecucaoInfo(null, false);
                // The list is stored under the name Extraidos before any run; the task is given
                // that name and the paths it extracts are read back from the list.
                info.PutPropertyValue("Extraidos", new List<string>());

                // Naming a property that is absent from info fails in test mode.
                Assert.Equal(TasqueResultEnum.Falhou, new UnzipFileTasque(zip, destino, "NaoExiste").Executar(info, TasqueExecutionModeEnum.Testar));
                // Sem propriedade indicada, o teste passa como a execução.
                Assert.Equal(TasqueResultEnum.Sucesso, new UnzipFileTasque(zip, destino).Executar(info, TasqueExecutionModeEnum.Testar));
                UnzipFileTasque unzip = new UnzipFileTasque(zip, destino, "Extraidos", true);
                Assert.Equal(TasqueResultEnum.Sucesso, unzip.Executar(info, TasqueExecutionModeEnum.Testar));
                // Test mode extracts nothing.
                Assert.Empty(Directory.GetFileSystemEntries(destino));

                Assert.Equal(TasqueResultEnum.Sucesso, unzip.Executar(info, TasqueExecutionModeEnum.Executar));
                string extraido = Path.Combine(destino, "MANUAIS", "manual.txt");
                Assert.Equal("manual", File.ReadAllText(extraido));
                // Only the one extracted file is recorded, with its full path.
                Assert.Equal(new[] { extraido }, ((List<string>)info.GetPropertyValue("Extraidos")).ToArray());
                // O .sfv ao lado tem o CRC32 do ficheiro.
                Assert.Equal("manual.txt 10DBBEC4", File.ReadAllText(extraido + ".sfv"));
            }
        }

        [Fact]
        public void StartStopWin32ServiceTasqueIniciaComOsArgumentosSemAspas()
        {
            // A GUID-based name keeps the registered service unique per run.
            string nome = "Teste" + Guid.NewGuid().ToString("N");
            RegistoServicos.Registar(nome);
            try
            {
                // The argument string holds a quoted path that contains a space.
                StartStopWin32ServiceTasque iniciar = new StartStopWin32ServiceTasque(nome, true, false, "-porta 1 \"C:\\Programas GIS\\x\"");
                Assert.Equal(TasqueResultEnum.Sucesso, iniciar.Executar(null, TasqueExecutionModeEnum.Executar));
                string[] linhas = File.ReadAllLines(Path.Combine(RegistoServicos.PastaServicos, nome + ".txt"));
                // The service reports Running and receives the arguments with the quotes removed
                // but the path kept whole.
                Assert.Equal(new[] { "Running", "-porta 1 C:\\Programas GIS\\x" }, linhas);
            }
            finally
            {
                // The service is unregistered in finally, so a failed assertion leaves no service
                // registered.
                RegistoServicos.Desregistar(nome);
            }
        }

        [Fact]
        public void DownloadFileTasqueTestaEDescarregaDe127001()
        {
            // Binding to port 0 lets the system pick a free port, which is released at once and
            // then used for the HttpListener prefix.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            HttpListener servidor = new HttpListener();
            servidor.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", porta));
            servidor.Start();
            // Answers every request with the same body, with status 200 only for the BIN path and
            // 404 for any other. HEAD gets headers without a body. The empty catch ends the loop
            // quietly when the listener stops while GetContext is waiting.
            Thread atende = new Thread(() =>
            {
                try
                {
                    while (servidor.IsListening)
                    {
                        HttpListenerContext ctx = servidor.GetContext();
                        byte[] corpo = System.Text.Encoding.ASCII.GetBytes("conteudo do zip");
                        ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/BIN_12.0.0.1.ZIP" ? 200 : 404;
                        ctx.Response.ContentLength64 = corpo.Length;
                        if (ctx.Request.HttpMethod != "HEAD")
                        {
                            ctx.Response.OutputStream.Write(corpo, 0, corpo.Length);
                        }
                        ctx.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            });
            // A background thread blocked in GetContext cannot keep the test process alive.
            atende.IsBackground = true;
            atende.Start();
            try
            {
                using (PastaTemporaria pasta = new PastaTemporaria())
                {
                    string destino = Path.Combine(pasta.Caminho, "download", "BIN_12.0.0.1.ZIP");
                    string url = string.Format("http://127.0.0.1:{0}/BIN_12.0.0.1.ZIP", porta);

                    // The RPT_ URL is answered with 404, so the task already fails in test mode.
                    DownloadFileTasque falta = new DownloadFileTasque(url.Replace("BIN_", "RPT_"), destino);
                    Assert.Equal(TasqueResultEnum.Falhou, falta.Executar(null, TasqueExecutionModeEnum.Testar));

                    DownloadFileTasque download = new DownloadFileTasque(url, destino);
                    Assert.Equal(TasqueResultEnum.Sucesso, download.Executar(null, TasqueExecutionModeEnum.Testar));
                    // Test mode succeeds without writing the file.
                    Assert.False(File.Exists(destino));

                    // Execute creates the missing download folder and writes the served body.
                    Assert.Equal(TasqueResultEnum.Sucesso, download.Executar(null, TasqueExecutionModeEnum.Executar));
                    Assert.Equal("conteudo do zip", File.ReadAllText(destino));
                }
            }
            finally
            {
                // Stopping the listener releases the thread waiting in GetContext, which ends the
                // serving loop.
                servidor.Stop();
            }
        }
    }
}
