using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using CyraVo.memLayer;

namespace CyraVo
{
    /// <summary>
    /// classe per gestire endpoint del modulo Devices-Auth
    /// </summary>
    public class devicesAuthProxy
    {
        #region Table Adapter...
        /// <summary>
        /// table adapter per metodi del modulo Device-Auth
        /// </summary>
        public DS_AuthTableAdapters.AnagDevicesTableAdapter taAnagDev;
        /// <summary>
        /// table adapter per metodi del modulo Device-Auth
        /// </summary>
        public DS_AuthTableAdapters.UtentiTableAdapter taUtenti;
        /// <summary>
        /// table adapter per metodi del modulo Device-Auth
        /// </summary>
        public DS_AuthTableAdapters.DIRITTITableAdapter taDiritti;
        /// <summary>
        /// table adapter per metodi del modulo Device-Auth
        /// </summary>
        public DS_AuthTableAdapters.PermessiTableAdapter taPermessi;
        /// <summary>
        /// table adapter per metodi del modulo Device-Auth
        /// </summary>
        public DS_AuthTableAdapters.FUNZIONETableAdapter taFunzione;
        /// <summary>
        /// table adapter per metodi del modulo Device-Auth
        /// </summary>
        public DS_AuthTableAdapters.Permessi2FunzioneTableAdapter taPermessi2Funzione;


        /// <summary>
        /// inizializza table adapter per metodi di questa classe
        /// </summary>
        protected void initTA()
        {
            // Must run before setupConnectionStringBase, which dereferences every adapter created
            // here. A new adapter needs a line in both methods.
            taAnagDev = new DS_AuthTableAdapters.AnagDevicesTableAdapter();
            taUtenti = new DS_AuthTableAdapters.UtentiTableAdapter();
            taDiritti = new DS_AuthTableAdapters.DIRITTITableAdapter();
            taPermessi = new DS_AuthTableAdapters.PermessiTableAdapter();
            taFunzione = new DS_AuthTableAdapters.FUNZIONETableAdapter();
            taPermessi2Funzione = new DS_AuthTableAdapters.Permessi2FunzioneTableAdapter();
        }
        /// <summary>
        /// imposta stringa di connessione su tutti i table adapter box
        /// </summary>
        protected virtual void setupConnectionStringBase()
        {
            // All six adapters share the one "DevicesAuthConnectionString" value. An override of
            // this method replaces the assignment for every adapter.
            string conn = ML.confReadString("DevicesAuthConnectionString");
            taAnagDev.Connection.ConnectionString = conn;
            taUtenti.Connection.ConnectionString = conn;
            taDiritti.Connection.ConnectionString = conn;
            taPermessi.Connection.ConnectionString = conn;
            taFunzione.Connection.ConnectionString = conn;
            taPermessi2Funzione.Connection.ConnectionString = conn;
        }
        /// <summary>
        /// Costruttore della classe devicesAuthProxy
        /// </summary>
        protected devicesAuthProxy()
        {
            // The adapters have to exist before their connection strings are set. The constructor
            // is protected, so instances come only from subclasses or the per-thread stObj
            // accessor.
            initTA();
            setupConnectionStringBase();
        }
        #endregion Table Adapter...


        /// <summary>
        /// encode secret string based on device id and current machine name
        /// </summary>
        /// <param name="chiaro"></param>
        /// <returns></returns>
        public static string encodeKey(string chiaro)
        {
            string rit = chiaro;
            try
            {
                // The key is the "CodModulo" setting. On any exception the clear text is returned
                // unchanged and only logged, so callers cannot tell an encoded result from a
                // failure.
                rit = SteamCrypto.EncryptString(chiaro, ML.CRS("CodModulo"));
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
            }

            return rit;
        }
        /// <summary>
        /// decode encoded string based on device id and current machin name
        /// </summary>
        /// <param name="cifrato"></param>
        /// <returns></returns>
        public static string decodeKey(string cifrato)
        {
            string rit = cifrato;
            try
            {
                // Mirror of encodeKey with the same key. A value that fails to decrypt comes back
                // exactly as passed in.
                rit = SteamCrypto.DecryptString(cifrato, ML.CRS("CodModulo"));
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
            }

            return rit;
        }

        /// <summary>
        /// verify whether username exists as an user in middleware
        /// </summary>
        /// <param name="email"></param>
        /// <returns>true if exists, false otherwise</returns>
        public bool checkUserEmail(string email)
        {
            bool retVal = false;
            try
            {
                // False covers both "no row" and a failed query; the exception is only logged.
                retVal = (taUtenti.getByEmail(email).Rows.Count > 0);
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog($"Errore check user email: {exc}", tipoLog.EXCEPTION);
            }

            return retVal;
        }

        /// <summary>
        /// used to verify whether username exists AND has a AuthKey assigned to it
        /// </summary>
        /// <param name="email">username of user</param>
        /// <param name="AuthKey">AuthKey string used to verify user credentials</param>
        /// <returns>true if everything OK</returns>
        public bool checkUserEmailAK(string email, string AuthKey)
        {
            bool retVal = false;
            int num = 0;
            // Only empty strings short-circuit to false here; null is not screened.
            if (email != "" && AuthKey != "")
            {
                // Stored AuthKeys are compared in encoded form, so the clear key is encoded before
                // the lookup.
                string ak = encodeKey(AuthKey);
                try
                {
                    num += taUtenti.getByEmailAK(email, ak).Rows.Count;
                    // DEBUG check possibilità di testare con AuthKey in chiaro
                    if (ML.CRB("enablePlain")) // devo abilitare verifica in chiaro DEBUG
                    {
                        // With "enablePlain" on, a row holding the key in clear text also counts.
                        // The two counts are summed, so either match is enough.
                        num += taUtenti.getByEmailAK(email, AuthKey).Rows.Count;
                    }
                }
                catch (Exception exc)
                {
                    logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
                }

                retVal = (num > 0);
            }

            return retVal;
        }


        /// <summary>
        /// chiede al sistema di generare una nuova AuthKey per l'utente indicato (che però rimane impostata come "da approvazione")
        /// e nel caso email dell'admin non sia vuota, manda anche mail di notifica ad admin
        /// </summary>
        /// <param name="email"></param>
        /// <param name="adminEmail"></param>
        public void reqResetAuthKey(string email, string adminEmail)
        {
            // The reset request is stored before any mail goes out, so it stands even if the
            // notification fails.
            taUtenti.reqAuthKeyReset(email);
            if (adminEmail != "")
            {
                // mando mail di notifica ad admin
                string body = $"L'utente {email} ha richiesto il reset della sua AuthKey.<br/><br/>Seguire il <a href=\"{ML.CRS("baseUrl")}/{ML.CRS("urlGestUtenti")}\">link seguente</a> per approvare o rifiutare la richiesta";
                // The user's address is passed as sender and the admin's as recipient, the reverse
                // of the other mails in this class.
                gestEmail.geAuth.mandaEmail(email, adminEmail, "Richiesta reset AuthKey utente", body);
            }
        }

        /// <summary>
        /// spedisce email di reset password all'utente
        /// </summary>
        /// <param name="email"></param>
        /// <param name="hashPasswd"></param>
        public void sendEmailResetHashPassword(string email, string hashPasswd, string webAppName)
        {
            if (email != "")
            {
                // The link carries encodeKey(hashPasswd), URL-encoded, not the hash itself. The
                // mail subject is webAppName.
                string r = encodeKey(hashPasswd);
                string body = $"Hi,<br/><br/>This is an automatic message generated by {webAppName} platform on behalf of platform admin.<br/><br/><a href=\"{ML.CRS("baseUrl")}/resetPassword?hash={HttpUtility.UrlEncode(r)}&email={HttpUtility.UrlEncode(email)}\">Please click on following link (or cut/paste to your preferred browser)</a> to reset your password to {webAppName} login.<br/><br/>Regards.";
                gestEmail.geAuth.mandaEmail(ML.CRS("_fromEmail"), email, webAppName, body);
            }
        }

        /// <summary>
        /// spedisce email con AuthKey all'utente
        /// </summary>
        /// <param name="email">utente</param>
        /// <param name="AuthKey">AuthKey</param>
        /// <param name="SiteName">Nome del sito</param>
        public void sendEmailAuthKey(string email, string AuthKey, string SiteName)
        {
            // Slots filled by the overload below: {0} baseUrl, {1} encoded and URL-encoded
            // AuthKey, {2} URL-encoded email, {3} SiteName.
            string body = "Hi,<br/><br/>This is an automatic message generated by {3} platform on behalf of platform admin.<br/><br/><a href=\"{0}/jumper?UserAuthkey={1}&USER_NAME={2}\">Please click on following link (or cut/paste to your preferred browser)</a> to enable current device to {3} login.<br/><br/>Regards.";
            string subject = $"AUTH access to {SiteName}";
            sendEmailAuthKey(email, AuthKey, SiteName, subject, body);
        }
        /// <summary>
        /// spedisce email con AuthKey all'utente
        /// </summary>
        /// <param name="email">utente</param>
        /// <param name="AuthKey">AuthKey</param>
        /// <param name="SiteName">Nome del sito</param>
        /// <param name="subject">Soggetto mail</param>
        /// <param name="body">Corpo mail (template)</param>
        public void sendEmailAuthKey(string email, string AuthKey, string SiteName, string subject, string body)
        {
            if (email != "")
            {
                string r = encodeKey(AuthKey);
                // string.Format throws on stray braces, so a custom body must double any literal
                // "{" or "}". There is no catch here, so that exception reaches the caller. Unused
                // slots are ignored.
                var updBody = string.Format(body, ML.CRS("baseUrl"), HttpUtility.UrlEncode(r), HttpUtility.UrlEncode(email), SiteName);
                gestEmail.geAuth.mandaEmail(ML.CRS("_fromEmail"), email, subject, updBody);
            }
        }


        /// <summary>
        /// Legge numero max di autenticazioni dal web.config
        /// </summary>
        /// <returns></returns>
        protected int maxAuth
        {
            get
            {
                int maxAut = ML.CRI("maxAuth");
                if (maxAut < 0)
                {
                    // Only negative values fall back to 1000; for example, -1 gives 1000, while a
                    // configured 0 stays 0.
                    maxAut = 1000;
                }

                return maxAut;
            }
        }
        /// <summary>
        /// inroola il device e restituisce l'organization a cui la userKey/email va associata
        /// </summary>
        /// <param name="UserAuthKey"></param>
        /// <param name="IPv4"></param>
        /// <param name="DeviceName"></param>
        /// <param name="Description"></param>
        /// <param name="email"></param>
        /// <returns></returns>
        public bool enrollDevice(string UserAuthKey, string IPv4, string DeviceName, string Description, string email)
        {
            // The numAuth check looks the key up exactly as passed, with no encodeKey step as in
            // checkUserEmailAK. An unknown user/key pair also gives 0, so nothing is written.
            bool fatto = false;
            // verifico autorizzazione ad emettere nuova chiave...
            if (numAuth(UserAuthKey, email) > 0)
            {
                // One timestamp serves the secret's clear text, both dates on the device row, and
                // the log. Its text form follows the current culture. The resulting secret is both
                // the cookie value and the AnagDevices key that checkAuthCookie looks up.
                DateTime adesso = DateTime.Now;
                // emettiamo nuova chiave del device...
                string clear = $"{email}|{DeviceName}|{adesso}";
                // Because the clear text includes the timestamp, the same device enrolled at
                // another time gets a different secret. This call is outside the try, so its
                // exception leaves the method instead of returning false.
                string devSecret = SteamCrypto.EncryptString(clear, passphrase(ML.confReadString("CodModulo"), UserAuthKey));
                try
                {
                    // salvo in anag auth
                    taAnagDev.Insert(devSecret, email, DeviceName, Description, adesso, adesso, IPv4);
                    // solo se numAuth <= di numMaxAUth incremento numAutu
                    if (numAuth(UserAuthKey, email) <= maxAuth)
                    {
                        // The count is re-read after the insert. The device row is kept even above
                        // maxAuth; only recordAuthKeyUse is skipped. The cookie written next lasts
                        // two years.
                        taUtenti.recordAuthKeyUse(email);
                    }

                    // scrivo cookie con nuovo val
                    ML.setCookieVal(AuthCookieName, devSecret, DateTime.Now.AddYears(2));
                    // segnalo successo...
                    fatto = true;
                }
                catch (Exception exc)
                {
                    // Key and secret are masked in the log. False is returned even when the insert
                    // had already succeeded before the failure.
                    logger.lg.scriviLog($"Eccezione in fase di enroll devices: parametri" +
                        $"{Environment.NewLine}UserAuthKey: ***" +
                        $"{Environment.NewLine}IPv4: {IPv4}" +
                        $"{Environment.NewLine}DeviceName: {DeviceName}" +
                        $"{Environment.NewLine}devSecret: ***" +
                        $"{Environment.NewLine}email: {email}" +
                        $"{Environment.NewLine}Description: {Description}" +
                        $"{Environment.NewLine}adesso: {adesso}" +
                        $"{Environment.NewLine}eccezione: {exc}" +
                        $"{Environment.NewLine}"
                        , tipoLog.EXCEPTION);
                }
            }

            return fatto;
        }

        public static string AuthCookieName
        {
            get
            {
                // Used only when reading "AuthCookieName" throws; any value returned, even an
                // empty one, is used as is. The name is recomputed on every access.
                string authCookieName = "AuthDevice";
                try
                {
                    authCookieName = ML.CRS("AuthCookieName");
                }
                catch (Exception exc)
                {
                    logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
                }
                return authCookieName;
            }
        }

        /// <summary>
        /// decripta pass per nuovo device
        /// </summary>
        /// <param name="CodMod"></param>
        /// <param name="userKey"></param>
        /// <returns></returns>
        public string passphrase(string CodMod, string userKey)
        {
            // For example, CodMod "MOD" and userKey "K1" give "MOD#K1", which enrollDevice uses as
            // the passphrase for the device secret.
            return $"{CodMod}#{userKey}";
        }

        /// <summary>
        /// verifica numero di autenticazioni rimasto per questo utente
        /// </summary>
        /// <returns></returns>
        public int numAuth(string UserAuthKey, string email)
        {
            int rit = 0;
            try
            {
                // Index [0] throws when no row matches; that is logged and 0 returned. So 0 means
                // either no authorisations left or no such user/key pair.
                DS_Auth.UtentiRow urw = taUtenti.getByEmailAK(email, UserAuthKey)[0];
                rit = urw.numAuth;
            }
            catch (Exception e)
            {
                logger.lg.scriviLog(e.ToString(), tipoLog.EXCEPTION);
            }

            return rit;
        }
        /// <summary>
        /// verifica numero di autenticazioni rimasto per questo utente
        /// </summary>
        /// <returns></returns>
        public int numAuth(string email)
        {
            int rit = 0;
            try
            {
                // When several rows share the email, the first one returned is used.
                DS_Auth.UtentiRow urw = taUtenti.getByEmail(email)[0];
                rit = urw.numAuth;
            }
            catch (Exception e)
            {
                logger.lg.scriviLog(e.ToString(), tipoLog.EXCEPTION);
            }

            return rit;
        }

        /// <summary>
        /// genera una stringa casuale di dimensione definita
        /// </summary>
        /// <param name="size">size della stringa</param>
        /// <param name="lowerCase">booleano per definire se deve rendere tutto lowecase o no</param>
        /// <returns>stringa generata</returns>
        public static string RandomString(int size, bool lowerCase)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                char ch;
                for (int i = 0; i < size; i++)
                {
                    random.GetBytes(buffer);
                    // Four random bytes read as an unsigned int, reduced modulo 26 and added to
                    // 'A', so every character is A–Z. For example, 27 gives 'B'. A size of zero or
                    // less yields an empty string.
                    ch = (char)('A' + (BitConverter.ToUInt32(buffer, 0) % 26));
                    builder.Append(ch);
                }
            }
            if (lowerCase)
                return builder.ToString().ToLower();
            return builder.ToString();
        }



        /// <summary>
        /// verifica l'esistenza e la validità del cookie di auth. Se ok aggiorna IP e DateTime e restituisce true
        /// </summary>
        /// <returns></returns>
        public bool checkAuthCookie()
        {
            bool rit = false;
            try
            {
                // intercetto da richiesta se esiste il cookie
                HttpCookie cookie = HttpContext.Current.Request.Cookies[AuthCookieName];
                if (cookie != null && cookie.Value != "")
                {
                    string UserAgent = "";
                    string IP = "";
                    string encStr = cookie.Value;

                    // va verificata la presenza corretta in ANAG DEVICES...
                    string email = "";
                    // A cookie value with no AnagDevices row makes the index below throw. The
                    // empty catch leaves email "", so the method returns false without logging.
                    DS_Auth.AnagDevicesRow pc = null;
                    try
                    {
                        // row AnagDevice relativa a questo cookie
                        pc = taAnagDev.getByDeviceSecret(encStr)[0];
                        // email corrispondente
                        email = pc.USER_NAME;
                    }
                    catch // se non lo trovo 
                    {
                    }

                    // ok = valorizzo utente e riscrivo cookie...
                    if (email != "")
                    {
                        UserAgent = HttpContext.Current.Request.UserAgent; // HTTP_USER_AGENT
                        IP = HttpContext.Current.Request.UserHostAddress; // REMOTE_ADDR

                        // aggiorno IP e DateTime, se del caso
                        if (pc.lastIPv4 != IP || pc.Description != UserAgent)
                        {
                            // Description is compared with the user agent and overwritten by it,
                            // so the text given at enrollment lasts only until a request with a
                            // different agent.
                            taAnagDev.updateIP(pc.IdxDevice, DateTime.Now, IP, UserAgent);
                        }

                        // startUpUtente clears this and sets it again from its argument.
                        ML.setSessionVal("email", email);

                        // startup utente e verifica autorizzazioni...
                        startUpUtente(email);
                        // ok se utente & device autorizzati x il modulo
                        if (isAuth)
                        {
                            // startUpUtente's result is ignored; success rests on isAuth and on
                            // this read. Any exception from the read leaves rit false.
                            ML.setSessionVal("Gruppo", rigaUtente.CodGruppo);
                            rit = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog($"Errore in checkAuthCookie:{Environment.NewLine}{exc}", tipoLog.EXCEPTION);
            }

            return rit;
        }

        /// <summary>
        /// clear all session vars related to user information (used for logout)
        /// </summary>
        public void clearAllUserData()
        {
            // Lingua, mappaSito, Gruppo and the device cookie are not touched here. The keys must
            // match those used by the accessors below.
            ML.emptySessionVal("USER_NAME");
            ML.emptySessionVal("email");
            ML.emptySessionVal("dirittiUtente");
            ML.emptySessionVal("permessiUtente");
            ML.emptySessionVal("permessiUtenteWrite");
            ML.emptySessionVal("rigaUtente");
        }

        /// <summary>
        /// risolve i diritti dell'utente a seconda che siano in oggetto od in dataset-serializzato
        /// </summary>
        public DS_Auth.DIRITTIDataTable diritti
        {
            get
            {
                // Getter and setter branch on ML.serializeSession on each call, so its value must
                // be the same when the table is written and when it is read.
                if (ML.serializeSession)
                {
                    return DataSetAdapter<DS_Auth.DIRITTIDataTable>.convert(ML.dsSessionObj("dirittiUtente"));
                }
                else
                {
                    return (DS_Auth.DIRITTIDataTable)ML.objSessionObj("dirittiUtente");
                }
            }
            set
            {
                if (ML.serializeSession)
                {
                    ML.setSessionDataTable("dirittiUtente", value);
                }
                else
                {
                    ML.setSessionVal("dirittiUtente", value);
                }
            }
        }
        /// <summary>
        /// risolve i permessi dell'utente a seconda che siano in oggetto od in dataset-serializzato
        /// </summary>
        public DS_Auth.PermessiDataTable permessi
        {
            get
            {
                DS_Auth.PermessiDataTable rit = null;
                // Only this getter catches, returning null on failure; diritti and permessiWrite
                // let exceptions through.
                try
                {
                    if (ML.serializeSession)
                    {
                        rit = DataSetAdapter<DS_Auth.PermessiDataTable>.convert(ML.dsSessionObj("permessiUtente"));
                    }
                    else
                    {
                        rit = (DS_Auth.PermessiDataTable)ML.objSessionObj("permessiUtente");
                    }
                }
                catch (Exception exc)
                {
                    logger.lg.scriviLog($"Errore recupero permessi!{Environment.NewLine}{exc}", tipoLog.EXCEPTION);
                }

                return rit;
            }
            set
            {
                if (ML.serializeSession)
                {
                    ML.setSessionDataTable("permessiUtente", value);
                }
                else
                {
                    ML.setSessionVal("permessiUtente", value);
                }
            }
        }
        /// <summary>
        /// risolve i permessi di scrittura dell'utente a seconda che siano in oggetto od in dataset-serializzato
        /// </summary>
        public DS_Auth.PermessiDataTable permessiWrite
        {
            get
            {
                if (ML.serializeSession)
                {
                    return DataSetAdapter<DS_Auth.PermessiDataTable>.convert(ML.dsSessionObj("permessiUtenteWrite"));
                }
                else
                {
                    return (DS_Auth.PermessiDataTable)ML.objSessionObj("permessiUtenteWrite");
                }
            }
            set
            {
                if (ML.serializeSession)
                {
                    ML.setSessionDataTable("permessiUtenteWrite", value);
                }
                else
                {
                    ML.setSessionVal("permessiUtenteWrite", value);
                }
            }
        }
        /// <summary>
        /// risolve nome utente a seconda che sia in oggetto od in dataset-serializzato
        /// </summary>
        public string utente
        {
            get
            {
                return ML.StringSessionObj("USER_NAME");
            }
            set
            {
                ML.setSessionVal("USER_NAME", value, true);
            }
        }
        /// <summary>
        /// email dell'utente
        /// </summary>
        public string email
        {
            get
            {
                return ML.StringSessionObj("email");
            }
            set
            {
                ML.setSessionVal("email", value, true);
            }
        }

        /// <summary>
        /// devoceSecret dell'utente
        /// </summary>
        public string DeviceSecret
        {
            get
            {
                return ML.getCookieVal(AuthCookieName);
            }
        }

        /// <summary>
        /// modulo interrogato...
        /// </summary>
        public string modulo
        {
            get
            {
                return ML.CRS("CodModulo");
            }
        }
        /// <summary>
        /// risolve la rigaUtente a seconda che sia in oggetto od in dataset-serializzato
        /// </summary>
        public DS_Auth.UtentiRow rigaUtente
        {
            get
            {
                if (ML.serializeSession)
                {
                    // Serialized mode stores the row's whole table and reads back its first row.
                    // This holds because setupRiga assigns Rows[0] of its query. A null value
                    // throws in the setter in this mode.
                    return DataSetAdapter<DS_Auth.UtentiDataTable>.convert(ML.dsSessionObj("rigaUtente"))[0];
                }
                else
                {
                    return (DS_Auth.UtentiRow)ML.objSessionObj("rigaUtente");
                }
            }
            set
            {
                if (ML.serializeSession)
                {
                    ML.setSessionDataTable("rigaUtente", value.Table);
                }
                else
                {
                    ML.setSessionVal("rigaUtente", value);
                }
            }
        }

        public string CognomeNome
        {
            get
            {
                // Empty unless isAuth; the surname comes first.
                string rit = "";
                if (isAuth)
                {
                    rit = $"{rigaUtente.cognome} {rigaUtente.nome}";
                }

                return rit;
            }
        }

        /// <summary>
        /// Verifica se utente  & device (via cookie ok)
        /// </summary>
        /// <returns></returns>
        public bool isAuth
        {
            // Checks only that a user name or email is in session and that the cookie is
            // non-empty. Matching the cookie against AnagDevices is left to checkAuthCookie.
            get
            {
                // utente diverso da vuoto
                return ((this.utente != "") || (this.email != "")) && (DeviceSecret != "");
            }
        }


        /// <summary>
        /// restituisce bool per determinare se una pagina è abilitata x quell'utente
        /// </summary>
        /// <param name="pagina"></param>
        /// <returns></returns>
        public bool isPageEnabled(string pagina)
        {
            bool rit = false;

            try
            {
                if (permessi != null)
                {
                    // Quotes are doubled for the Select literal. A page matches with or without
                    // ".aspx", e.g. "users" finds "users.aspx" or "users". A null permessi gives
                    // false.
                    string pag = pagina?.Replace("'", "''");
                    DataRow[] drs = permessi.Select($"URL = '{pag}.aspx' OR URL = '{pag}'");
                    rit = (drs.Length >= 1);
                }
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
            }

            return rit;
        }

        /// <summary>
        /// verifica presena username
        /// </summary>
        /// <param name="_username"></param>
        /// <returns></returns>
        public bool userIsKnown(string _username)
        {
            bool rit = false;
            try
            {
                // Same lookup as checkUserEmail, but failures are swallowed without logging.
                rit = (taUtenti.getByEmail(_username).Rows.Count > 0);
            }
            catch { }

            return rit;
        }

        /// <summary>
        /// restituisce true se la pagina è una di quelle sempre disponibili (lista separata da ";")...
        /// </summary>
        /// <param name="pagina"></param>
        /// <returns></returns>
        public bool isPageSafe(string pagina)
        {
            bool rit = false;
            try
            {
                string safePages = ML.CRS("_safePages");
                // Exact, case-sensitive match against the ";"-separated list, with empty entries
                // dropped. No ".aspx" variant is tried.
                rit = safePages.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Contains(pagina);
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
            }

            return rit;
        }

        /// <summary>
        /// restituisce bool per determinare se una pagina è abilitata x quell'utente in scrittura
        /// </summary>
        /// <param name="pagina"></param>
        /// <returns></returns>
        public bool isPageWriteEnabled(string pagina)
        {
            bool rit = false;

            try
            {
                if (permessiWrite != null)
                {
                    // Matches like isPageEnabled, against a set holding only READWRITE = "S"
                    // links.
                    string pag = pagina?.Replace("'", "''");
                    DataRow[] drs = permessiWrite.Select($"URL = '{pag}.aspx' OR URL = '{pag}'");
                    rit = (drs.Length >= 1);
                }
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
            }

            return rit;
        }
        /// <summary>
        /// analizza l'utente loggato e determina tutte le proprietà necessarie ad inizializzare il sistema
        /// </summary>
        /// <param name="_username"></param>
        public bool startUpUtente(string _username)
        {
            // Earlier user data is cleared first, so an empty username leaves the session cleared
            // and returns false. Each setup step catches its own errors, so true does not mean
            // every step succeeded.
            bool fatto = false;

            try
            {
                // cancello tutti i dati memorizzati...
                clearAllUserData();

                // carico tutti i dati a DB...
                if (_username != "")
                {
                    utente = _username;
                    email = _username;

                    // setupLingua reads rigaUtente, and setupMappaSito reads the permessi set by
                    // setupDirittiPermessi, so this order must hold.
                    setupRiga();
                    setupDirittiPermessi();
                    setupMappaSito();
                    setupLingua();
                    fatto = true;
                }
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog($"Errore in fase di startUpUtente:{Environment.NewLine}{exc}", tipoLog.EXCEPTION);
            }

            return fatto;
        }
        /// <summary>
        /// costruisce mappa sito corretta
        /// </summary>
        protected virtual void setupMappaSito()
        {
            string mSito = "";

            mSito += "<mainMenu>";
            // Top menus are rows with NUMERO 0, ordered by GRUPPO. Each holds its GRUPPO's rows
            // with NUMERO > 0, ordered by NUMERO, e.g. <mainMenu><menu ...><voce
            // .../></menu></mainMenu>. On an exception the text built so far is kept and closed
            // with </mainMenu>.
            try
            {
                // trasformo in righe
                DS_Auth.PermessiRow[] ra = (DS_Auth.PermessiRow[])permessi.Select($"NUMERO ='0'", "GRUPPO");
                // x ogni row...
                foreach (DS_Auth.PermessiRow ri in ra)
                {
                    // aggiungo
                    mSito += formattaNodo(ri.NOME, ri.DESCRIZIONE, ri.URL, siteNodeType.startContainer);
                    // estraggo tutti quelli figli di questo cod_gruppo...
                    DS_Auth.PermessiRow[] rb = (DS_Auth.PermessiRow[])permessi.Select($"GRUPPO ='{ri.GRUPPO}' AND NUMERO > 0", "NUMERO");
                    // accodo sitenode legati a gruppo
                    foreach (DS_Auth.PermessiRow rj in rb)
                    {
                        mSito += formattaNodo(rj.NOME, rj.DESCRIZIONE, rj.URL, siteNodeType.leaf);
                    }
                    // chiudo
                    mSito += formattaNodo(ri.NOME, ri.DESCRIZIONE, ri.URL, siteNodeType.endContainer);
                }


            }
            catch (Exception exc)
            {
                logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
            }
            mSito += "</mainMenu>";

            mappaSito = mSito;
        }

        /// <summary>
        /// wrapper per costruire stringa sitenode relativa a questo record
        /// </summary>
        /// <param name="titolo"></param>
        /// <param name="descrizione"></param>
        /// <param name="url"></param>
        /// <param name="tipoNodo"></param>
        /// <returns></returns>
        protected string formattaNodo(string titolo, string descrizione, string url, siteNodeType tipoNodo)
        {
            string rit = "";

            // Titles and descriptions pass through traduci, and URLs get a "~/" prefix.
            // endContainer ignores its arguments; any other node type yields "".
            switch (tipoNodo)
            {
                case siteNodeType.startContainer:
                    {
                        rit = $"<menu title=\"{traduci(titolo)}\" description=\"{traduci(descrizione)}\" url=\"~/{url}\">";
                    }
                    break;
                case siteNodeType.endContainer:
                    {
                        rit = $"</menu>";
                    }
                    break;
                case siteNodeType.leaf:
                    {
                        rit = $"<voce title=\"{traduci(titolo)}\" description=\"{traduci(descrizione)}\" url=\"~/{url}\" />";
                    }
                    break;
            }

            return rit;
        }
        /// <summary>
        /// ricostruisce mappa sito e permessi in base all'utente già attivo...
        /// </summary>
        public void ricaricaMappaSito()
        {
            // Clearing first matters: with no rights, setupDirittiPermessi assigns nothing, and
            // the old permissions would otherwise survive. The user row and language are kept.
            ML.emptySessionVal("dirittiUtente");
            ML.emptySessionVal("permessiUtente");
            ML.emptySessionVal("permessiUtenteWrite");
            setupDirittiPermessi();
            setupMappaSito();
        }


        /// <summary>
        /// traduce il testo inserito e lo restituisce nella giusta lingua
        /// </summary>
        /// <param name="lemma"></param>
        public string traduci(object lemma)
        {
            string rit = "";
            if (lemma != null)
            {
                // Null gives "--", an empty string gives "" untranslated, and anything else goes
                // through Traduci.
                if (lemma.ToString() != "")
                {
                    rit = user_std.UtSn.Traduci(lemma.ToString());
                }
            }
            else
            {
                rit = "--";
            }
            return rit;
        }
        /// <summary>
        /// risolve riga utente e lingua...
        /// </summary>
        protected virtual void setupRiga()
        {
            try
            {

                // With no row for the email, Rows[0] throws and rigaUtente is not assigned.
                rigaUtente = (DS_Auth.UtentiRow)taUtenti.getByEmail(email).Rows[0];
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
            }
        }

        /// <summary>
        /// verifica diritti e permessi
        /// </summary>
        protected virtual void setupDirittiPermessi()
        {
            // restituisce solo i permessi autorizzati...
            try
            {
                // Keyed by utente, which startUpUtente sets equal to the email, and by the
                // "CodModulo" setting.
                diritti = taDiritti.getByUserModulo(utente, modulo);
                // With no rights, permessi and permessiWrite stay unset rather than being set to
                // empty tables.
                if (diritti.Count > 0)
                {
                    setPermessiDaDiritti();
                }
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog($"Errore in fase di setupDirittiPermessi:{Environment.NewLine}{exc}", tipoLog.EXCEPTION);
            }
        }

        /// <summary>
        /// estrae permessi a seconda dei diritti. ereditata da servs :(
        /// </summary>
        protected virtual void setPermessiDaDiritti()
        {
            // riempimento dati di Permessi e Permessi2Funzione
            DS_Auth.PermessiDataTable dPermessi = taPermessi.GetData();
            DS_Auth.Permessi2FunzioneDataTable dPermessi2Funzione = taPermessi2Funzione.GetData();
            // svuoto contenitore permessi utente
            DS_Auth.PermessiDataTable miniPermessi = new DS_Auth.PermessiDataTable();
            DS_Auth.PermessiDataTable writeMiniPermessi = new DS_Auth.PermessiDataTable();


            string q;
            string QRY_PMS = " COD_PERMESSO IN  (";
            string QRY_PMS_W = " COD_PERMESSO IN  (";
            // Dictionary per eliminare duplicati
            Dictionary<string, string> codFuncDictio = new Dictionary<string, string>();
            DS_Auth.PermessiRow[] pRow;
            // x ogni diritto...
            foreach (DS_Auth.DIRITTIRow drt in diritti)
            {
                // Add throws on a repeated COD_FUNZIONE, and the catch both dedupes and logs it.
                // For example, rights F1, F1, F2 keep F1 and F2 and log one exception.
                try { codFuncDictio.Add(drt.COD_FUNZIONE, drt.COD_FUNZIONE); }
                catch (Exception e) { logger.lg.scriviLog(e.ToString(), tipoLog.EXCEPTION); }
            }

            foreach (KeyValuePair<string, string> pair in codFuncDictio)
            {

                // A permission reached from several functions is listed more than once; IN accepts
                // duplicates.
                q = $"COD_FUNZIONE='{pair.Value}'";
                DS_Auth.Permessi2FunzioneRow[] pmxfnz = (DS_Auth.Permessi2FunzioneRow[])dPermessi2Funzione.Select(q);

                // x ogni permesso abilitato da questo diritto..
                foreach (DS_Auth.Permessi2FunzioneRow permCorr in pmxfnz)
                {
                    // creo member della query
                    QRY_PMS += $"'{permCorr.COD_PERMESSO}', ";
                    try
                    {
                        // The typed READWRITE accessor throws on DBNull, and the catch then leaves
                        // that permission read-only. Only "S" grants write.
                        if (permCorr.READWRITE == "S")
                        {
                            // creo member della query di scrittura
                            QRY_PMS_W += $"'{permCorr.COD_PERMESSO}', ";
                        }
                    }
                    catch (Exception e) { logger.lg.scriviLog(e.ToString(), tipoLog.EXCEPTION); }
                }// chiusura foreach permesso abilitato
            }// chiusura foreach diritto

            // se ho aggiunto roba elimino le ultime 2...
            if (QRY_PMS == " COD_PERMESSO IN  (")
            {
                QRY_PMS += "'PermessiNonTrovati' ";
            }
            // Drops the trailing ", ", e.g. "('P1', 'P2', " becomes "('P1', 'P2'".
            QRY_PMS = QRY_PMS.Remove(QRY_PMS.Length - 2);
            QRY_PMS += ") ";

            // estraggo tutti i permessi letti nel DS Permessi e li trasferisco in Struttura
            pRow = (DS_Auth.PermessiRow[])dPermessi.Select(QRY_PMS, "GRUPPO, NUMERO");


            // Rows are copied into a fresh table, so the session holds only this user's
            // permissions, ordered by GRUPPO then NUMERO.
            foreach (DS_Auth.PermessiRow rpms in pRow)
            {
                // li importo nella struttura dati permessi...
                miniPermessi.ImportRow(rpms);
            }

            permessi = miniPermessi; // serializza meglio quel che importa loro...


            if (QRY_PMS_W != " COD_PERMESSO IN  (")
            {
                QRY_PMS_W = QRY_PMS_W.Remove(QRY_PMS_W.Length - 2);
                QRY_PMS_W += ") ";

                // estraggo tutti i permessi letti nel DS Permessi e li trasferisco in Struttura di scrittura
                DS_Auth.PermessiRow[] pWRow = (DS_Auth.PermessiRow[])dPermessi.Select(QRY_PMS_W, "GRUPPO, NUMERO");
                foreach (DS_Auth.PermessiRow rpms in pWRow)
                {
                    // li importo nella struttura dati permessi...
                    writeMiniPermessi.ImportRow(rpms);
                }
            }

            // With no write links this is an empty table, never null.
            permessiWrite = writeMiniPermessi; // serializza meglio quel che importa loro...
        }
        /// <summary>
        /// verifica diritto
        /// </summary>
        /// <param name="diritto"></param>
        /// <returns></returns>
        public bool userHasRight(string diritto)
        {
            bool rit = false;
            // verifica
            try
            {
                if (diritti != null)
                {
                    // Quotes are doubled for the Select literal. A null diritti gives false.
                    if (diritti.Select($"COD_FUNZIONE ='{diritto?.Replace("'", "''")}'").Length != 0)
                    {
                        rit = true;
                    }
                }
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog("userHasRight " + exc.ToString(), tipoLog.EXCEPTION);
            }
            return rit;

        }
        /// <summary>
        /// risolve lingua...
        /// </summary>
        protected virtual void setupLingua()
        {
            string lang = "";
            try
            {
                // The group code may carry the language before a "#", e.g. "IT#ADMIN" gives "IT";
                // without "#" the whole code is used. checkAuthCookie stores the unsplit code as
                // "Gruppo".
                lang = rigaUtente.CodGruppo;
                // vedo se in codice gruppo ho lingua separata da "#"
                if (lang.IndexOf("#") >= 0)
                {
                    // splitto
                    string[] tmp = lang.Split('#');
                    lang = tmp[0];
                }
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
            }
            if (string.IsNullOrEmpty(lang))
            {
                // Also reached when rigaUtente cannot be read, since lang is still "" then.
                lang = "EN"; // default...
            }

            lingua = lang;
        }

        /// <summary>
        /// lingua attiva sessione corrente
        /// </summary>
        public string lingua
        {
            get
            {
                // Stored as given and returned upper-cased, so "it" reads back as "IT".
                return ML.StringSessionObj("Lingua").ToUpper();
            }
            set
            {
                ML.setSessionVal("Lingua", value);
            }
        }
        /// <summary>
        /// serializzazione mappa sito
        /// </summary>
        public string mappaSito
        {
            get
            {
                return ML.StringSessionObj("mappaSito");
            }
            set
            {
                ML.setSessionVal("mappaSito", value);
            }
        }
        /// <summary>
        /// pagina corrente
        /// </summary>
        public static string pagCorrente
        {
            get
            {
                return ML.StringSessionObj("pagCorrente");
            }
            set
            {
                ML.setSessionVal("pagCorrente", value);
            }
        }
        /// <summary>
        /// pagina precedente
        /// </summary>
        public static string pagPrecedente
        {
            get
            {
                return ML.StringSessionObj("pagPrecedente");
            }
            set
            {
                ML.setSessionVal("pagPrecedente", value);
            }
        }

        /// <summary>
        /// estrae nome pagina dall'Uri
        /// </summary>
        /// <param name="MyUrl"></param>
        /// <returns></returns>
        public static string getPage(Uri MyUrl)
        {
            string rit = "";
            try
            {
                // Last path segment, e.g. "/app/admin/users.aspx" gives "users.aspx". A path
                // ending in "/" gives "", and a null Uri is logged and gives "".
                rit = (MyUrl.LocalPath.Split('/')).Last();
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog(exc.ToString(), tipoLog.EXCEPTION);
            }

            return rit;
        }

        /// <summary>
        /// object for singleton conversion from old-school to current
        /// </summary>
        public static devicesAuthProxy stObj => _stObj ?? (_stObj = new devicesAuthProxy());
        /// <summary>
        /// un oggetto per thread: le richieste concorrenti non condividono table adapter e connessioni
        /// </summary>
        [ThreadStatic]
        private static devicesAuthProxy _stObj;
    }
}
