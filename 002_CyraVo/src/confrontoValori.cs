/*
 * Builds a list of fixed-date and Easter-based holidays for a year, and turns two string
 * dictionaries into paired, "<br>"-joined text of their differing entries. calendarMan computes
 * Easter Sunday arithmetically and uses it for two movable entries. confrontoValori keeps its
 * parameters and output strings as shared state on one static instance: setting paramOld or
 * paramNew clears the matching output string, after which doDiff or calcOldVal fills it.
 */
using System;
using System.Collections.Generic;

namespace CyraVo
{
    public class EventDetail
    {
        public DateTime when { get; set; }
        public string what { get; set; } = "";
    }
    public class calendarMan
    {
        /// <summary>
        /// Integer-only Easter computation for Gregorian years. For example, 2024 gives e=10, n=20,
        /// s=4, x=4, then iA=4-(2521%7)+28=31, so the result is March 31.
        /// </summary>
        public static DateTime GetEasterSunday(int year)
        {
            int iA = 0;
            int iM = 0;
            int e = year % 19;
            int n = year / 100;
            int s = (n - n / 4 - (8 * n + 13) / 25 + 19 * e + 15) % 30;
            // Changes s only when s is 28 or 29. An s of 29 becomes 28, and an s of 28 becomes 27
            // when e exceeds 10.
            int x = s - s / 28 * (1 - s / 28 * (29 / (s + 1)) * ((21 - e) / 11));
            iA = x - (year + year / 4 + x + 2 - n + n / 4) % 7 + 28;
            iM = 3;
            // Days counted past March 31 roll over into April.
            if (iA > 31)
            {
                iM++;
                iA -= 31;
            }
            return new DateTime(year, iM, iA);
        }

        public static List<EventDetail> elencoFestAnno(int anno)
        {
            List<EventDetail> dList = new List<EventDetail>();
            dList.Add(new EventDetail() { what = "Capodanno", when = new DateTime(anno, 1, 1) });
            dList.Add(new EventDetail() { what = "Epifania", when = new DateTime(anno, 1, 6) });
            dList.Add(new EventDetail() { what = "Lavoro", when = new DateTime(anno, 5, 1) });
            dList.Add(new EventDetail() { what = "Ferragosto", when = new DateTime(anno, 8, 15) });
            dList.Add(new EventDetail() { what = "Ognissanti", when = new DateTime(anno, 11, 1) });
            dList.Add(new EventDetail() { what = "Immacolata", when = new DateTime(anno, 12, 8) });
            dList.Add(new EventDetail() { what = "Natale", when = new DateTime(anno, 12, 25) });
            dList.Add(new EventDetail() { what = "S.Stefano", when = new DateTime(anno, 12, 26) });
            dList.Add(new EventDetail() { what = "Pasqua", when = GetEasterSunday(anno) });
            // The second entry is the day after the computed Easter Sunday.
            dList.Add(new EventDetail() { what = "Pasquetta", when = GetEasterSunday(anno).AddDays(1) });
            dList.Add(new EventDetail() { what = "Liberazione", when = new DateTime(anno, 4, 25) });
            dList.Add(new EventDetail() { what = "Repubblica", when = new DateTime(anno, 6, 2) });
            return dList;
        }
    }
    public class confrontoValori
    {
        protected confrontoValori(){}
        /// <summary>
        /// Every caller that uses obj shares the same parameters and accumulated strings.
        /// </summary>
        public static confrontoValori obj = new confrontoValori();
        protected string _valOld;
        protected string _valNew;
        protected Dictionary<string, string> _paramOld;
        protected Dictionary<string, string> _paramNew;
        public string valOld { get => _valOld; set => _valOld = value; }
        public string valNew { get => _valNew; set => _valNew = value; }
        public void doDiff()
        {
            // Only keys present in both dictionaries with unequal values are reported. Keys found
            // in just one of them are ignored.
            foreach (string keyO in paramOld.Keys)
            {
                if (paramNew.ContainsKey(keyO))
                {
                    if (paramNew[keyO] != paramOld[keyO])
                    {
                        this.valOld += $"{keyO}: {paramOld[keyO]}<br>";
                        this.valNew += $"{keyO}: {paramNew[keyO]}<br>";
                    }
                }
            }
            // Both strings grow together, so when valOld has content both end with "<br>". Its
            // four characters are stripped from each.
            if (this.valOld.Length > 4)
            {
                this.valOld = this.valOld.Substring(0, this.valOld.Length - 4);
                this.valNew = this.valNew.Substring(0, this.valNew.Length - 4);
            }
        }
        public void calcOldVal()
        {
            foreach (string keyO in paramOld.Keys)
            {
                // Every old entry is listed, whether or not it changed.
                this.valOld += $"{keyO}: {paramOld[keyO]}<br>";
            }
            if (this.valOld.Length > 4)
            {
                this.valOld = this.valOld.Substring(0, this.valOld.Length - 4);
            }
        }
        /// <summary>
        /// Assigning parameters resets the output text. This way, a following doDiff or calcOldVal
        /// appends to an empty string rather than to earlier results.
        /// </summary>
        public Dictionary<string, string> paramOld { get => _paramOld; set{
                _valOld = "";
                _paramOld = value;
            } }
        public Dictionary<string, string> paramNew { get => _paramNew; set{
                _valNew = "";
                _paramNew = value;
            } }

    }
}
