/*
 * Exercises the device-authentication proxy against the DevicesAuth database and the folder of
 * sent messages. Each test makes its own user with utente and reads the .eml files the proxy
 * writes with posta. It enrols a device with registra by following the link in the AuthKey
 * message; this builds an HTTP context and returns the auth cookie. Later tests send that cookie
 * in a new context to load the user, then check rights, menu, language and logout. Settings such
 * as enablePlain and serializeSession are switched inside a test and set back in finally blocks,
 * so later tests see the defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using CyraVo;
using CyraVo.memLayer;
using Xunit;

public class CyraVoAuthTests
{
    /// <summary>
    /// Every test uses the one shared proxy instance, so checks that depend on session rely on the
    /// context set just before them with Helpers.Context.
    /// </summary>
    static devicesAuthProxy auth => devicesAuthProxy.stObj;

    /// <summary>
    /// Runs a parameterised query on the DevicesAuth connection; the ? placeholders are filled from
    /// valori in order.
    /// </summary>
    static object sql(string query, params object[] valori) => Helpers.Sql(ML.CRS("DevicesAuthConnectionString"), query, valori);

    /// <summary>A user of the test's own, with the rights of the sample user; its key is "K-" + email.</summary>
    static string utente(int numAuth, string lingua = "IT", bool chiaro = false)
    {
        // The random ten-character prefix keeps each test's user distinct, so repeated runs
        // against the same database don't collide on email.
        string email = Guid.NewGuid().ToString("N").Substring(0, 10) + "@test.it";
        // CodGruppo is the language plus "#UTENTI", e.g. "EN#UTENTI" for utente(3, "EN"), and the
        // tests expect that prefix back as the user's language. With chiaro the key is stored as
        // plain text instead of through encodeKey, which lets the enablePlain switch be tested.
        sql("INSERT INTO Utenti (email, AuthKey, numAuth, CodGruppo, cognome, nome) VALUES (?, ?, ?, ?, 'Bianchi', 'Luca')",
            email, chiaro ? "K-" + email : devicesAuthProxy.encodeKey("K-" + email), numAuth, lingua + "#UTENTI");
        // Copies every DIRITTI row of the sample user under the new email, so each test user gets
        // the same rights, expected below as the ANAG and REPORT functions.
        sql("INSERT INTO DIRITTI SELECT ?, MODULO, COD_FUNZIONE FROM DIRITTI WHERE USER_NAME = 'mario.rossi@example.com'", email);
        return email;
    }

    /// <summary>The text of the newest message sent to that address.</summary>
    static string posta(string a)
    {
        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mail");
        // Messages are ordered by write time, so LastOrDefault picks the newest one whose To
        // header names the address; null comes back when none does.
        return Directory.GetFiles(dir, "*.eml").OrderBy(File.GetLastWriteTimeUtc).Select(File.ReadAllText).Where(t => t.Contains("\nTo: " + a)).LastOrDefault();
    }

    /// <summary>Enrolls a device as jumper does, with the key from the AuthKey message; gives the auth cookie.</summary>
    static string registra(string email)
    {
        // Sends the AuthKey message first, so that enrolment follows the same link a user would
        // open.
        auth.sendEmailAuthKey(email, "K-" + email, "CyraVo");
        // Takes the first href in the newest message; for the CyraVo site that is the jumper link
        // carrying UserAuthkey and USER_NAME.
        string link = Regex.Match(posta(email), "href=\"([^\"]+)\"").Groups[1].Value;
        // Builds a request context for that link so its query string can be read back from
        // HttpContext.Current.
        Helpers.Context(link);
        // The encoded key is passed exactly as it came in the link.
        Assert.True(auth.enrollDevice(HttpContext.Current.Request.QueryString["UserAuthkey"], "10.0.0.1", "pc-test", "agente", email));
        // The auth cookie on the response is the device secret, used later both to find the device
        // row and to log in.
        return HttpContext.Current.Response.Cookies[devicesAuthProxy.AuthCookieName].Value;
    }

    [Fact]
    public void users_are_found_by_email_and_by_their_encrypted_key()
    {
        // u has an encoded key and p a key stored as plain text; both start with five
        // authentications.
        string u = utente(5), p = utente(5, chiaro: true);
        Assert.True(auth.checkUserEmail(u));
        Assert.False(auth.checkUserEmail("nessuno@test.it"));
        Assert.True(auth.userIsKnown(u));
        Parallel.For(0, 40, i => Assert.True(auth.userIsKnown(u)));   // concurrent requests
        Assert.False(auth.userIsKnown("nessuno@test.it"));
        Assert.True(auth.checkUserEmailAK(u, "K-" + u));
        // A plain key matches only the user's own stored key, and p's plain stored key is refused
        // while enablePlain is off.
        Assert.False(auth.checkUserEmailAK(u, "K-" + p));
        Assert.False(auth.checkUserEmailAK(p, "K-" + p));
        // enablePlain is turned on for one check only and reset in finally, so a failure can't
        // leave other tests accepting plain keys.
        Helpers.Setting("enablePlain", "true");
        try { Assert.True(auth.checkUserEmailAK(p, "K-" + p)); }
        finally { Helpers.Setting("enablePlain", "false"); }
        // numAuth accepts the email alone or the stored encoded key with the email; the raw key
        // "K-" + email gives 0 because it isn't the stored value.
        Assert.Equal(5, auth.numAuth(u));
        Assert.Equal(5, auth.numAuth(devicesAuthProxy.encodeKey("K-" + u), u));
        Assert.Equal(0, auth.numAuth("K-" + u, u));
    }

    [Fact]
    public void messages_carry_the_links()
    {
        string u = utente(3);
        // The reset request mails the admin address with the user-management link and stores a
        // newAuthKey, while the current key still passes checkUserEmailAK.
        auth.reqResetAuthKey(u, "admin@test.it");
        Assert.Contains($"L'utente {u} ha richiesto il reset della sua AuthKey.<br/><br/>Seguire il <a href=\"http://127.0.0.1:8081/GestUtenti.aspx\">", posta("admin@test.it"));
        Assert.NotNull(sql("SELECT newAuthKey FROM Utenti WHERE email = ?", u) as string);
        Assert.True(auth.checkUserEmailAK(u, "K-" + u));

        string v = utente(3);
        // With an empty admin address, no message is expected to reach v.
        auth.reqResetAuthKey(v, "");
        Assert.Null(posta(v));

        auth.sendEmailResetHashPassword(u, "hash123", "CyraVo");
        // The reset link carries the encoded hash, URL-encoded, followed by the URL-encoded email.
        Assert.Contains($"/resetPassword?hash={HttpUtility.UrlEncode(devicesAuthProxy.encodeKey("hash123"))}&email={HttpUtility.UrlEncode(u)}\"", posta(u));
        auth.sendEmailAuthKey(u, "K-" + u, "CyraVo");
        Assert.Contains("Subject: AUTH access to CyraVo", posta(u));
        Assert.Contains($"<a href=\"http://127.0.0.1:8081/jumper?UserAuthkey={HttpUtility.UrlEncode(devicesAuthProxy.encodeKey("K-" + u))}&USER_NAME={HttpUtility.UrlEncode(u)}\">", posta(u));
        // With a custom subject and body template, the expected line shows the placeholders filled
        // as {0} the site's base address, {1} the encoded key, {2} the email and {3} the site
        // name.
        auth.sendEmailAuthKey(u, "K-" + u, "Sito", "oggetto", "{0}|{1}|{2}|{3}");
        // Carriage returns are stripped so the blank line before the body matches whatever line
        // endings the message file uses.
        Assert.Contains($"\n\nhttp://127.0.0.1:8081|{HttpUtility.UrlEncode(devicesAuthProxy.encodeKey("K-" + u))}|{HttpUtility.UrlEncode(u)}|Sito", posta(u).Replace("\r", ""));
    }

    [Fact]
    public void enrollDevice_uses_one_authentication_up_to_maxAuth()
    {
        string u = utente(3);
        // One enrolment uses one authentication: the user created with 3 has 2 left.
        string cookie = registra(u);
        // The device row is found by the cookie value and holds the user, the agent as description
        // and the IP given at enrolment.
        DS_Auth.AnagDevicesRow dev = auth.taAnagDev.getByDeviceSecret(cookie).Single();
        Assert.Equal(new[] { u, "agente", "10.0.0.1" }, new[] { dev.USER_NAME, dev.Description, dev.lastIPv4 });
        Assert.Equal(2, auth.numAuth(u));

        // senza has no authentications left, so enrolment fails and no auth cookie is set.
        string senza = utente(0);
        Helpers.Context();
        Assert.False(auth.enrollDevice(devicesAuthProxy.encodeKey("K-" + senza), "10.0.0.1", "pc", "agente", senza));
        Assert.DoesNotContain(devicesAuthProxy.AuthCookieName, HttpContext.Current.Response.Cookies.AllKeys);
        // A valid key of another user doesn't enrol a device for senza.
        Assert.False(auth.enrollDevice(devicesAuthProxy.encodeKey("K-" + u), "10.0.0.1", "pc", "agente", senza));

        // Users at 100 and 101 authentications test the maxAuth boundary: at 100 one is used (99
        // left), while at 101 enrolment still succeeds but the count stays 101.
        string al = utente(100), oltre = utente(101);
        registra(al);
        registra(oltre);
        Assert.Equal(99, auth.numAuth(al));
        Assert.Equal(101, auth.numAuth(oltre));
    }

    [Fact]
    public void checkAuthCookie_loads_the_user_of_an_enrolled_device()
    {
        string u = utente(3);
        string cookie = registra(u);
        // The cookie is sent on a page request, as a browser would send it after enrolment.
        Helpers.Context("http://localhost/Default.aspx", devicesAuthProxy.AuthCookieName + "=" + cookie);
        Assert.True(auth.checkAuthCookie());
        Assert.Equal(u, auth.email);
        Assert.Equal(u, auth.utente);
        Assert.Equal("IT#UTENTI", ML.StringSessionObj("Gruppo"));
        Assert.Equal("Bianchi", auth.rigaUtente.cognome);
        Assert.Equal(new[] { "ANAG", "REPORT" }, auth.diritti.Select(d => d.COD_FUNZIONE).OrderBy(d => d));
        // Five permission entries are expected for the sample user's rights.
        Assert.Equal(5, auth.permessi.Count);
        Assert.Equal("IT", auth.lingua);
        DS_Auth.AnagDevicesRow dev = auth.taAnagDev.getByDeviceSecret(cookie).Single();
        Assert.Null(dev.lastIPv4);   // the request's address and agent (none outside a host) replace the enrolment's
        Assert.Null(dev.Description);

        // An unknown cookie value and a context with no cookie both fail.
        Helpers.Context("http://localhost/Default.aspx", devicesAuthProxy.AuthCookieName + "=sconosciuto");
        Assert.False(auth.checkAuthCookie());
        Helpers.Context();
        Assert.False(auth.checkAuthCookie());
    }

    [Fact]
    public void permissions_site_map_and_session_with_serializeSession_off_and_on()
    {
        // The same checks run with session serialisation off and then on, so both ways of storing
        // the session must give identical results.
        foreach (string serializza in new[] { "false", "true" })
        {
            Helpers.Setting("serializeSession", serializza);
            try
            {
                string u = utente(3, "EN");
                string cookie = registra(u);
                Helpers.Context("http://localhost/Default.aspx", devicesAuthProxy.AuthCookieName + "=" + cookie);
                Assert.True(auth.checkAuthCookie());
                Assert.True(auth.isAuth);
                Assert.Equal("Bianchi Luca", auth.CognomeNome);
                // Pages match with or without the .aspx suffix; Utenti is readable but not
                // writable.
                Assert.True(auth.isPageEnabled("Clienti"));
                Assert.True(auth.isPageEnabled("Utenti.aspx"));
                Assert.False(auth.isPageEnabled("Admin"));
                // Names containing a quote must simply be refused, not break the lookup.
                Assert.False(auth.isPageEnabled("O'Brien"));
                Assert.True(auth.isPageWriteEnabled("Clienti"));
                Assert.False(auth.isPageWriteEnabled("Utenti"));
                Assert.False(auth.isPageWriteEnabled("O'Brien"));
                // WIP.aspx is a safe page; ordinary or unknown pages and the empty name are not.
                Assert.True(auth.isPageSafe("WIP.aspx"));
                Assert.False(auth.isPageSafe("Clienti.aspx"));
                Assert.False(auth.isPageSafe("P.aspx"));
                Assert.False(auth.isPageSafe(""));
                Assert.True(auth.userHasRight("ANAG"));
                Assert.False(auth.userHasRight("ADMIN"));
                Assert.False(auth.userHasRight("O'X"));
                // The menu XML holds only the menus and items the user's rights allow, with
                // Italian titles until ricaricaMappaSito rebuilds it in the user's language EN.
                Assert.Equal("<mainMenu><menu title=\"Anagrafiche\" description=\"Anagrafiche\" url=\"~/Anagrafiche.aspx\">"
                    + "<voce title=\"Clienti\" description=\"Clienti\" url=\"~/Clienti.aspx\" /><voce title=\"Utenti\" description=\"Utenti\" url=\"~/Utenti.aspx\" /></menu>"
                    + "<menu title=\"Report\" description=\"Report\" url=\"~/Report.aspx\"><voce title=\"Stampe\" description=\"Stampe\" url=\"~/Stampe.aspx\" /></menu></mainMenu>", auth.mappaSito);
                Assert.Equal("EN", auth.lingua);
                auth.ricaricaMappaSito();
                Assert.StartsWith("<mainMenu><menu title=\"Master data\" description=\"Master data\" url=\"~/Anagrafiche.aspx\"><voce title=\"Clienti\"", auth.mappaSito);
                // traduci gives the vocabulary entry for the session language, and "--" for null.
                Assert.Equal("Users", auth.traduci("Utenti"));
                Assert.Equal("--", auth.traduci(null));
                // After the user's rights are deleted, reloading the map also removes write access
                // to Clienti.
                sql("DELETE FROM DIRITTI WHERE USER_NAME = ?", u);
                auth.ricaricaMappaSito();
                Assert.False(auth.isPageWriteEnabled("Clienti"));

                // The current and previous pages are static and read back unchanged.
                devicesAuthProxy.pagCorrente = "B.aspx";
                devicesAuthProxy.pagPrecedente = "A.aspx";
                Assert.Equal("B.aspx", devicesAuthProxy.pagCorrente);
                Assert.Equal("A.aspx", devicesAuthProxy.pagPrecedente);
                // getPage keeps only the last path segment, without the query.
                Assert.Equal("Pagina.aspx", devicesAuthProxy.getPage(new Uri("http://localhost/a/b/Pagina.aspx?x=1")));
                // RandomString gives letters only: lowercase when the flag is true, uppercase
                // otherwise.
                Assert.Matches("^[a-z]{8}$", devicesAuthProxy.RandomString(8, true));
                Assert.Matches("^[A-Z]{12}$", devicesAuthProxy.RandomString(12, false));
                Assert.Equal("segreto", devicesAuthProxy.decodeKey(devicesAuthProxy.encodeKey("segreto")));

                // clearAllUserData logs the user out, so no name, right or page access remains.
                auth.clearAllUserData();
                Assert.False(auth.isAuth);
                Assert.Equal("", auth.CognomeNome);
                Assert.False(auth.userHasRight("ANAG"));
                Assert.False(auth.isPageEnabled("Clienti"));
            }
            finally
            {
                // serializeSession is reset to false even if an assertion fails.
                Helpers.Setting("serializeSession", "false");
            }
        }
    }

    [Fact]
    public void example_enrols_through_the_message_link_and_shows_the_menu()
    {
        // Runs the example site: opening the AuthKey link in a browser client enrols the device
        // and lands on a page showing the user's name and the HTML-encoded menu.
        string u = utente(3);
        auth.sendEmailAuthKey(u, "K-" + u, "CyraVo");
        string link = Regex.Match(posta(u), "href=\"([^\"]+)\"").Groups[1].Value;
        var browser = new Helpers.Browser();
        string page = browser.Get(link);
        Assert.Contains("<span id=\"lblUtente\">Utente: Bianchi Luca</span>", page);
        Assert.Contains("&lt;mainMenu&gt;&lt;menu title=&quot;Anagrafiche&quot;", page);
        // The browser's visit used one authentication.
        Assert.Equal(2, auth.numAuth(u));
        // A new browser without the cookie gets the unregistered-device message.
        Assert.Contains("Dispositivo non registrato", new Helpers.Browser().Get("http://127.0.0.1:8081/Default.aspx"));
    }
}
