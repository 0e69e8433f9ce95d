using System;
using System.Windows.Forms;

namespace ActualizadorGis
{
    static class Program
    {
        /// <summary>
        /// Se o programa corre num cliente (e não na MIROVAN).
        /// </summary>
        public static bool Cliente
        {
            get { return HardCodedInfo.Definicao("Cliente", "true").Trim().ToLower() == "true"; }
        }

        /// <summary>
        /// O manual do programa.
        /// </summary>
        public static string HelpPath
        {
            get { return HardCodedInfo.Definicao("HelpPath", ""); }
        }

        /// <summary>
        /// O endereço da assistência, a que se junta a query string com os dados da instalação.
        /// </summary>
        public static string AppAssistenciaPath
        {
            get { return HardCodedInfo.Definicao("AppAssistenciaPath", ""); }
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            InstalacaoInfo info;
            try
            {
                info = new InstalacaoInfo();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Mostrar(ex);
                return;
            }
            Application.Run(new FormPrincipal(info));
        }
    }
}
