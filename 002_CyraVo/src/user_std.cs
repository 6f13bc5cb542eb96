using System.Collections.Generic;

namespace CyraVo
{
    /// <summary>
    /// funzioni standard dell'utente di sessione
    /// </summary>
    public class user_std
    {
        /// <summary>
        /// singleton
        /// </summary>
        public static user_std UtSn = new user_std();

        /// <summary>
        /// traduzione del lemma nella lingua di sessione ("Lingua") dal vocabolario; il lemma stesso se manca
        /// </summary>
        public string Traduci(string lemma)
        {
            string traduzione;
            string chiave = $"{memLayer.ML.StringSessionObj("Lingua")}#{lemma}".ToUpper();
            Dictionary<string, string> voc = DataWrap.DW.dictVocabolario;
            return voc != null && voc.TryGetValue(chiave, out traduzione) ? traduzione : lemma;
        }
    }
}
