using System;
using System.IO;
using System.Web.Hosting;

namespace CyraVo
{
    /// <summary>
    /// gestione file di una cartella (lettura dei file di testo)
    /// </summary>
    public class fileMover
    {
        protected string _directory = "";

        /// <summary>
        /// istanza di classe
        /// </summary>
        public static fileMover obj = new fileMover();

        /// <summary>
        /// percorso completo di una cartella relativa al sito ("~/...") o alla cartella base
        /// dell'applicazione; lancia un'eccezione se non si può risolvere
        /// </summary>
        public static string getFilePath(string dir)
        {
            if (dir.StartsWith("~"))
            {
                return HostingEnvironment.MapPath(dir) ?? throw new InvalidOperationException($"Percorso {dir} non risolvibile fuori da ASP.NET");
            }
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir));
        }

        /// <summary>
        /// imposta la cartella dei file
        /// </summary>
        public void setDirectory(string dir)
        {
            _directory = dir;
        }

        /// <summary>
        /// testo del file nella cartella impostata; se manca lancia FileNotFoundException
        /// </summary>
        public string scaricaFileString(string fileName)
        {
            return File.ReadAllText(Path.Combine(_directory, fileName));
        }
    }
}
