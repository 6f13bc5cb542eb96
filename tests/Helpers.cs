using System;
using System.Configuration;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;

public static class Helpers
{
    /// <summary>The checkout's root: the folder that holds the solution.</summary>
    public static readonly string Root = find(Path.GetDirectoryName(typeof(Helpers).Assembly.Location));

    static string find(string dir) => File.Exists(Path.Combine(dir, "DataUploaderCyraVo.sln")) ? dir : find(Path.GetDirectoryName(dir));

    public static string Get(string url) => new Browser().Get(url);

    /// <summary>Runs one statement on that ODBC connection and gives its first value.</summary>
    public static object Sql(string connectionString, string query, params object[] valori)
    {
        using (OdbcConnection conn = new OdbcConnection(connectionString))
        {
            conn.Open();
            OdbcCommand cmd = new OdbcCommand(query, conn);
            foreach (object v in valori)
                cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, v);
            return cmd.ExecuteScalar();
        }
    }

    /// <summary>The lines the tests' own log file got while action ran.</summary>
    public static string[] LogOf(Action action)
    {
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cyravo-test.log");
        int before = File.Exists(file) ? File.ReadAllLines(file).Length : 0;
        action();
        return File.ReadAllLines(file).Skip(before).ToArray();
    }

    /// <summary>Changes a setting of the tests' configuration file, as an administrator would (null removes it).</summary>
    public static void Setting(string key, string value)
    {
        Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None);
        config.AppSettings.Settings.Remove(key);
        if (value != null)
            config.AppSettings.Settings.Add(key, value);
        config.Save(ConfigurationSaveMode.Modified);
        WebHost.Init();
    }

    /// <summary>A request with a session, as a page has it; cookies are "name=value".</summary>
    public static HttpContext Context(string url = "http://localhost/Default.aspx", params string[] cookies)
    {
        HttpRequest request = new HttpRequest("", url, url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "");
        foreach (string c in cookies)
            request.Cookies.Add(new HttpCookie(c.Split('=')[0], c.Substring(c.IndexOf('=') + 1)));
        var ctx = new HttpContext(request, new HttpResponse(new StringWriter()));
        SessionStateUtility.AddHttpSessionStateToContext(ctx, new HttpSessionStateContainer("id", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 10, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        return HttpContext.Current = ctx;
    }

    /// <summary>A browser that keeps its cookies and posts a Web Forms page back.</summary>
    public class Browser
    {
        public readonly CookieContainer Cookies = new CookieContainer();

        public string Get(string url) => send(url, null);

        /// <summary>Posts page (got from url) back with its hidden fields and the given ones.</summary>
        public string PostBack(string url, string page, params string[] fields)
        {
            var form = HttpUtility.ParseQueryString("");
            foreach (Match m in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
            foreach (string f in fields)
                form[f.Split('=')[0]] = f.Substring(f.IndexOf('=') + 1);
            return send(url, form.ToString());
        }

        string send(string url, string body)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.CookieContainer = Cookies;
            if (body != null)
            {
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                using (var w = new StreamWriter(req.GetRequestStream()))
                    w.Write(body);
            }
            using (var resp = req.GetResponse())
            using (var r = new StreamReader(resp.GetResponseStream()))
                return r.ReadToEnd();
        }
    }
}
