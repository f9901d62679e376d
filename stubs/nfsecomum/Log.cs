// Stand-in of the host's library nfsecomum: the Integrador's log.
using System;
using System.IO;

namespace nfsecomum
{
    /// <summary>
    /// Log do Integrador, gravado no arquivo integrador_nfse.log da pasta de trabalho
    /// </summary>
    public static class Log
    {
        private const string ARQUIVO = "integrador_nfse.log";
        private static readonly object trava = new object();

        public static void WriteLine(string texto)
        {
            lock (trava)
            {
                File.AppendAllText(ARQUIVO, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + texto + Environment.NewLine);
            }
        }
    }
}
