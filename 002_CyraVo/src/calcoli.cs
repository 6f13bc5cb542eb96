/*
 * Converts integers to and from text in any base from 2 to 36. Digits come first, then uppercase
 * letters. The constructor is protected, so callers use the static instance obj.
 */
using System;

namespace CyraVo
{
    public class calcoli
    {
        protected string baseCharList = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        protected calcoli()
        {
        }

        /// <summary>
        /// Convert number to base between 2 and 36 max !!!
        /// </summary>
        /// <param name="num"></param>
        /// <param name="nBase"></param>
        /// <returns></returns>
        public string ConvertToBase(int num, int nBase)
        {
            // A base outside 2..36 returns an empty string rather than throwing.
            if (nBase < 2 || nBase > baseCharList.Length)
                return "";
            int r;
            string answ = "";
            // For example, 255 in base 16 gives 255%16=15, which is F. num then becomes 15 and the
            // loop stops, and the final F gives FF. A negative num skips the loop and then indexes
            // with a negative value, which throws.
            while (num >= nBase)
            {
                r = num % nBase;
                answ = baseCharList[r] + answ;
                num = num / nBase;
            }
            // done!
            answ = baseCharList[num] + answ;
            return answ;
        }

        public int ConvertFromBase(string valore, int nBase)
        {
            int answ = 0;
            int val;
            int cf;
            if (nBase < 2 || nBase > baseCharList.Length)
                return answ;
            // Reads digits from the right and weights each one by nBase^i, so "FF" in base 16
            // gives 15 + 15*16 = 255. An unlisted character gives IndexOf -1 and subtracts its
            // weight.
            for (int i = 0; i < valore.Length; i++)
            {
                // carico valore controllo
                val = baseCharList.IndexOf(valore[(valore.Length - i) - 1]);
                // calcolo base conversione
                cf = Convert.ToInt32(Math.Pow(nBase, i));
                // sommo
                answ = answ + (cf*val);
            }
            return answ;
        }

        /// <summary>
        /// istanza di classe
        /// </summary>
        public static calcoli obj = new calcoli();
    }
}
