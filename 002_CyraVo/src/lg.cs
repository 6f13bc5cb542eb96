using System;
using System.Configuration;
using System.IO;
using CyraVo;

namespace logger
{
    /// <summary>
    /// log su file: una riga per chiamata (ora, tipo, testo) nel file indicato dal setting LogFile
    /// </summary>
    public static class lg
    {
        /// <summary>
        /// scrive una riga di tipo INFO
        /// </summary>
        public static void scriviLog(string testo)
        {
            scriviLog(testo, tipoLog.INFO);
        }

        /// <summary>
        /// scrive una riga del tipo indicato; un errore di scrittura non arriva al chiamante
        /// </summary>
        public static void scriviLog(string testo, tipoLog tipo)
        {
            try
            {
                // un percorso relativo parte dalla cartella base dell'applicazione (la root del sito)
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["LogFile"]);
                lock (typeof(lg))
                {
                    File.AppendAllText(file, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {tipo} | {testo}{Environment.NewLine}");
                }
            }
            catch
            {
            }
        }
    }
}
