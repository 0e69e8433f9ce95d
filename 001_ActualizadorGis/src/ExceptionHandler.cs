/*
 * Shows an exception to the user in an error message box whose text is the outer message followed
 * by each inner exception's message, one per line, innermost last.
 */
using System;
using System.Windows.Forms;

namespace ActualizadorGis
{
    public static class ExceptionHandler
    {
        /// <summary>
        /// Mostra a mensagem do erro e as das excepções internas.
        /// </summary>
        public static void Mostrar(Exception ex)
        {
            string mensagem = ex.Message;
            // An exception wrapping one inner exception gives two lines: the outer message, then
            // the inner one.
            for (Exception interna = ex.InnerException; interna != null; interna = interna.InnerException)
            {
                mensagem += Environment.NewLine + interna.Message;
            }
            MessageBox.Show(mensagem, Properties.Resources.TituloAplicacao, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
