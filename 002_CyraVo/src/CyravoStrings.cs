using System;

namespace CyraVo
{
    public class CyravoStrings
    {
        /// <summary>
        /// testo seguito da fine riga
        /// </summary>
        public static string addLine(string testo)
        {
            return testo + Environment.NewLine;
        }
    }
}
