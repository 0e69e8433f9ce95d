/*
 * Gives each test its own directory under the system temp folder, named with a GUID so that
 * concurrent tests don't share one. Dispose removes the directory together with its contents.
 */
using System;
using System.IO;

namespace ActualizadorGis.Tests
{
    /// <summary>
    /// Uma pasta temporária nova para cada teste, apagada no fim.
    /// </summary>
    public sealed class PastaTemporaria : IDisposable
    {
        public PastaTemporaria()
        {
            this.Caminho = Path.Combine(Path.GetTempPath(), "actgis-teste-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Caminho);
        }

        public string Caminho { get; private set; }

        public string Ficheiro(string nome, string conteudo)
        {
            string caminho = Path.Combine(this.Caminho, nome);
            // Creates intermediate folders so that nested names like origem/a.dll work; an
            // existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(caminho));
            File.WriteAllText(caminho, conteudo);
            return caminho;
        }

        public void Dispose()
        {
            try
            {
                // An IOException is swallowed so cleanup never fails a test; other exceptions
                // still propagate.
                Directory.Delete(this.Caminho, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
