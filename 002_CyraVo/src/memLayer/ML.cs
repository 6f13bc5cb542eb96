using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using StackExchange.Redis;

namespace CyraVo.memLayer
{
    /// <summary>
    /// memory layer: settings (appSettings), sessione, cookie, cache (HttpRuntime o Redis)
    /// </summary>
    public static class ML
    {
        #region settings

        /// <summary>
        /// valore del setting; lancia ConfigurationErrorsException se la chiave manca
        /// </summary>
        public static string confReadString(string chiave)
        {
            string valore = ConfigurationManager.AppSettings[chiave];
            if (valore == null)
                throw new ConfigurationErrorsException($"Setting {chiave} mancante");
            return valore;
        }

        /// <summary>
        /// ConfReadString
        /// </summary>
        public static string CRS(string chiave)
        {
            return confReadString(chiave);
        }

        /// <summary>
        /// ConfReadBool: false se la chiave manca o non è un bool
        /// </summary>
        public static bool CRB(string chiave)
        {
            bool valore;
            return bool.TryParse(ConfigurationManager.AppSettings[chiave], out valore) && valore;
        }

        /// <summary>
        /// ConfReadInt: -1 se la chiave manca o non è un numero
        /// </summary>
        public static int CRI(string chiave)
        {
            int valore;
            return int.TryParse(ConfigurationManager.AppSettings[chiave], out valore) ? valore : -1;
        }

        /// <summary>
        /// le DataTable in sessione vanno serializzate (setting serializeSession)
        /// </summary>
        public static bool serializeSession => CRB("serializeSession");

        /// <summary>
        /// cache su Redis invece che su HttpRuntime.Cache (setting cacheOnRedis)
        /// </summary>
        public static bool cacheOnRedis => CRB("cacheOnRedis");

        #endregion settings

        #region sessione

        /// <summary>
        /// salva in sessione, sovrascrivendo il valore presente
        /// </summary>
        public static void setSessionVal(string chiave, object valore)
        {
            setSessionVal(chiave, valore, true);
        }

        /// <summary>
        /// salva in sessione; sovrascrivi = false lascia il valore già presente
        /// </summary>
        public static void setSessionVal(string chiave, object valore, bool sovrascrivi)
        {
            if (sovrascrivi || HttpContext.Current.Session[chiave] == null)
                HttpContext.Current.Session[chiave] = valore;
        }

        public static object objSessionObj(string chiave)
        {
            return HttpContext.Current.Session[chiave];
        }

        /// <summary>
        /// "" se manca
        /// </summary>
        public static string StringSessionObj(string chiave)
        {
            return objSessionObj(chiave)?.ToString() ?? "";
        }

        /// <summary>
        /// false se manca o non è un bool
        /// </summary>
        public static bool BoolSessionObj(string chiave)
        {
            bool valore;
            return bool.TryParse(StringSessionObj(chiave), out valore) && valore;
        }

        public static void emptySessionVal(string chiave)
        {
            HttpContext.Current.Session.Remove(chiave);
        }

        /// <summary>
        /// salva in sessione la tabella serializzata come testo XML (con lo schema)
        /// </summary>
        public static void setSessionDataTable(string chiave, DataTable tabella)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(tabella.Copy());
            using (StringWriter sw = new StringWriter())
            {
                ds.WriteXml(sw, XmlWriteMode.WriteSchema);
                setSessionVal(chiave, sw.ToString());
            }
        }

        /// <summary>
        /// la tabella salvata da setSessionDataTable, come DataSet
        /// </summary>
        public static DataSet dsSessionObj(string chiave)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader(StringSessionObj(chiave)), XmlReadMode.ReadSchema);
            return ds;
        }

        #endregion sessione

        #region cookie

        public static void setCookieVal(string nome, string valore, DateTime scadenza)
        {
            HttpContext.Current.Response.Cookies.Add(new HttpCookie(nome, valore) { Expires = scadenza });
        }

        /// <summary>
        /// "" se la richiesta non ha il cookie
        /// </summary>
        public static string getCookieVal(string nome)
        {
            return HttpContext.Current.Request.Cookies[nome]?.Value ?? "";
        }

        #endregion cookie

        #region cache

        public static bool isInCacheObject(string chiave)
        {
            if (cacheOnRedis)
                return redDb.KeyExists(redHash(chiave));
            return HttpRuntime.Cache[chiave] != null;
        }

        /// <summary>
        /// il valore in cache (su Redis come stringa), null se manca
        /// </summary>
        public static object objCacheObj(string chiave)
        {
            if (cacheOnRedis)
                return getRSV(chiave);
            return HttpRuntime.Cache[chiave];
        }

        /// <summary>
        /// salva in cache (su Redis come stringa); sovrascrivi = false lascia il valore già presente
        /// </summary>
        public static void setCacheVal(string chiave, object valore, bool sovrascrivi)
        {
            if (cacheOnRedis)
                redDb.StringSet(redHash(chiave), valore.ToString(), null, sovrascrivi ? When.Always : When.NotExists);
            else if (sovrascrivi || HttpRuntime.Cache[chiave] == null)
                HttpRuntime.Cache.Insert(chiave, valore);
        }

        public static void emptyCacheVal(string chiave)
        {
            if (cacheOnRedis)
                redDb.KeyDelete(redHash(chiave));
            else
                HttpRuntime.Cache.Remove(chiave);
        }

        #endregion cache

        #region redis

        /// <summary>
        /// connessione al server Redis del setting RedisServer
        /// </summary>
        private static readonly Lazy<ConnectionMultiplexer> redConn = new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect(CRS("RedisServer")));

        private static IDatabase redDb => redConn.Value.GetDatabase();

        /// <summary>
        /// chiave sotto il prefisso dell'applicazione (setting RedisPrefix); una chiave già prefissata resta com'è
        /// </summary>
        public static string redHash(string chiave)
        {
            string prefisso = CRS("RedisPrefix");
            return chiave.StartsWith(prefisso) ? chiave : prefisso + chiave;
        }

        public static int redCountKey(string pattern)
        {
            return redGetKeys(pattern).Length;
        }

        /// <summary>
        /// chiavi (con prefisso) che rispondono al pattern, su tutti i server
        /// </summary>
        public static RedisKey[] redGetKeys(string pattern)
        {
            return redServInfo().SelectMany(s => s.Keys(redDb.Database, redHash(pattern))).ToArray();
        }

        /// <summary>
        /// Redis String Value: null se la chiave manca
        /// </summary>
        public static string getRSV(string chiave)
        {
            return redDb.StringGet(redHash(chiave));
        }

        public static IServer[] redServInfo()
        {
            return redConn.Value.GetEndPoints().Select(ep => redConn.Value.GetServer(ep)).ToArray();
        }

        #endregion redis
    }
}
