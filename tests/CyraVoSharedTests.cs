/*
 * Checks the shared helpers in turn: base conversion, the holiday calendar, value diffing, report
 * device info, licence keys, the string cipher, configuration reads, session and cache storage on
 * HttpRuntime or Redis, server and Redis statistics, host diagnostics, and the example page's
 * logging. Settings changed by a test are restored in finally blocks. Redis keys carry the
 * application prefix that redHash adds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using CyraVo;
using CyraVo.memLayer;
using StackExchange.Redis;
using Xunit;

public class CyraVoSharedTests
{
    [Fact]
    public void calcoli_converts_between_bases_2_to_36_only()
    {
        Assert.Equal("FF", calcoli.obj.ConvertToBase(255, 16));
        Assert.Equal(255, calcoli.obj.ConvertFromBase("FF", 16));
        Assert.Equal("Z", calcoli.obj.ConvertToBase(35, 36));
        Assert.Equal(5, calcoli.obj.ConvertFromBase("101", 2));
        // Bases outside 2 to 36 give an empty string or 0 instead of throwing.
        Assert.Equal("", calcoli.obj.ConvertToBase(5, 1));
        Assert.Equal("", calcoli.obj.ConvertToBase(5, 37));
        Assert.Equal(0, calcoli.obj.ConvertFromBase("101", 37));
    }

    [Fact]
    public void calendarMan_gives_easter_and_the_holidays()
    {
        // Two Easter Sundays are checked, one falling in March and one in April.
        Assert.Equal(new DateTime(2024, 3, 31), calendarMan.GetEasterSunday(2024));
        Assert.Equal(new DateTime(2025, 4, 20), calendarMan.GetEasterSunday(2025));
        List<EventDetail> feste = calendarMan.elencoFestAnno(2024);
        // Twelve holidays are expected in the year, with Easter Monday the day after Easter.
        Assert.Equal(12, feste.Count);
        Assert.Equal(new DateTime(2024, 4, 1), feste.Single(f => f.what == "Pasquetta").when);
    }

    [Fact]
    public void confrontoValori_lists_changed_and_old_values()
    {
        var cv = confrontoValori.obj;
        // doDiff keeps only keys whose value changed, joined as "key: value" with <br>, while
        // calcOldVal lists every old pair.
        cv.paramOld = new Dictionary<string, string> { { "a", "1" }, { "b", "2" }, { "c", "5" } };
        cv.paramNew = new Dictionary<string, string> { { "a", "1" }, { "b", "3" }, { "c", "6" } };
        cv.doDiff();
        Assert.Equal("b: 2<br>c: 5", cv.valOld);
        Assert.Equal("b: 3<br>c: 6", cv.valNew);
        cv.paramOld = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };
        cv.calcOldVal();
        Assert.Equal("a: 1<br>b: 2", cv.valOld);
    }

    [Fact]
    public void devInfoParam_xmlParam()
    {
        // The constructor takes height before width and then the left, right, top and bottom
        // margins, while the XML writes width first and then the top, left, right and bottom
        // margins.
        Assert.Equal("<DeviceInfo><OutputFormat>PDF</OutputFormat><PageWidth>21cm</PageWidth><PageHeight>29.7cm</PageHeight><MarginTop>1cm</MarginTop>"
            + "<MarginLeft>2cm</MarginLeft><MarginRight>3cm</MarginRight><MarginBottom>4cm</MarginBottom></DeviceInfo>",
            new devInfoParam("PDF", "29.7cm", "21cm", "2cm", "3cm", "1cm", "4cm").xmlParam);
    }

    [Fact]
    public void licenseMan_gives_the_expiry_back_only_for_the_same_licence()
    {
        // Licence numbers depend on product and code: ETS with another code gives 1, while CyraVo
        // gives 50 even with an arbitrary code.
        Assert.Equal(50, licenseMan.getLicenseNum("CyraVo", "X"));
        Assert.Equal(35, licenseMan.getLicenseNum("ETS", "GPW"));
        Assert.Equal(1, licenseMan.getLicenseNum("ETS", "X"));
        DateTime scadenza = new DateTime(2030, 6, 30);
        // The key is deterministic; decoding it with another product or licence number gives ten
        // years before today instead of the expiry, and a product mismatch also logs a decoding
        // exception.
        string key = licenseMan.getAuthKey("ETS", "GPW", 35, scadenza);
        Assert.Equal(key, licenseMan.getAuthKey("ETS", "GPW", 35, scadenza));
        Assert.Equal(scadenza, licenseMan.expiryDateByAuthKey("ETS", "GPW", 35, key));
        string[] log = Helpers.LogOf(() => Assert.Equal(DateTime.Today.AddYears(-10), licenseMan.expiryDateByAuthKey("SPS", "GPW", 35, key)));
        Assert.Contains(log, l => l.Contains(" | EXCEPTION | Errore decodifica auth key:"));
        Assert.Equal(DateTime.Today.AddYears(-10), licenseMan.expiryDateByAuthKey("ETS", "GPW", 11, key));
    }

    [Fact]
    public void SteamCrypto_is_deterministic_and_refuses_another_passphrase()
    {
        // The same text and passphrase give the same ciphertext, and a wrong passphrase throws
        // CryptographicException.
        string c = SteamCrypto.EncryptString("testo segreto", "chiave");
        Assert.Equal(c, SteamCrypto.EncryptString("testo segreto", "chiave"));
        Assert.NotEqual(c, SteamCrypto.EncryptString("testo segreto", "chiave2"));
        Assert.Equal("testo segreto", SteamCrypto.DecryptString(c, "chiave"));
        Assert.Throws<CryptographicException>(() => SteamCrypto.DecryptString(c, "chiave2"));
    }

    [Fact]
    public void settings_missing_or_of_the_wrong_type()
    {
        // confReadString throws on a missing key; CRB gives false for a missing or non-boolean
        // value, and CRI gives -1 for a non-numeric one.
        Assert.Equal("cyravo-test.log", ML.CRS("LogFile"));
        Assert.ThrowsAny<Exception>(() => ML.confReadString("nonEsiste"));
        Assert.False(ML.CRB("nonEsiste"));
        Assert.False(ML.CRB("LogFile"));
        Assert.Equal(-1, ML.CRI("LogFile"));
        Assert.Equal(2, ML.CRI("maxDocsToUpload"));
    }

    [Fact]
    public void session_values_and_serialized_tables()
    {
        Helpers.Context();
        // The third argument decides overwriting: false keeps an existing value and true replaces
        // it.
        ML.setSessionVal("k", "uno");
        ML.setSessionVal("k", "due", false);
        Assert.Equal("uno", ML.StringSessionObj("k"));
        ML.setSessionVal("k", "tre", true);
        Assert.Equal("tre", ML.objSessionObj("k"));
        // Once emptied, string reads give an empty string and bool reads false.
        ML.emptySessionVal("k");
        Assert.Equal("", ML.StringSessionObj("k"));
        Assert.False(ML.BoolSessionObj("k"));
        ML.setSessionVal("b", true);
        Assert.True(ML.BoolSessionObj("b"));

        DataTable t = new DataTable("T");
        t.Columns.Add("NOME");
        t.Rows.Add("riga1");
        // Tables are stored in session as serialised strings and read back through dsSessionObj
        // and DataSetAdapter.
        ML.setSessionDataTable("tab", t);
        Assert.IsType<string>(ML.objSessionObj("tab"));
        DataTable back = DataSetAdapter<DataTable>.convert(ML.dsSessionObj("tab"));
        Assert.Equal("riga1", back.Rows[0]["NOME"]);
    }

    [Fact]
    public void cache_on_HttpRuntime_and_on_Redis()
    {
        foreach (string redis in new[] { "false", "true" })
        {
            Helpers.Setting("cacheOnRedis", redis);
            try
            {
                ML.emptyCacheVal("prova");
                Assert.False(ML.isInCacheObject("prova"));
                // The same overwrite rule holds for the cache; with Redis on, getRSV reads the
                // value as a string, otherwise it gives null.
                ML.setCacheVal("prova", 1, true);
                ML.setCacheVal("prova", 2, false);
                Assert.True(ML.isInCacheObject("prova"));
                Assert.Equal("1", ML.objCacheObj("prova").ToString());
                Assert.Equal(redis == "true" ? "1" : null, ML.getRSV("prova"));
                ML.emptyCacheVal("prova");
                Assert.False(ML.isInCacheObject("prova"));
            }
            finally
            {
                Helpers.Setting("cacheOnRedis", "false");
            }
        }
    }

    [Fact]
    public void HwSwInfo_reports_process_server_and_redis_counters()
    {
        // redHash adds the application prefix only when it is missing.
        Assert.Equal("CyraVoTest:COUNT:wh:1", ML.redHash("COUNT:wh:1"));
        Assert.Equal("CyraVoTest:COUNT:wh:1", ML.redHash("CyraVoTest:COUNT:wh:1"));
        var db = ConnectionMultiplexer.Connect(ML.CRS("RedisServer")).GetDatabase();
        // Counter keys under COUNT:* are cleared so the pareto reports see only the three keys set
        // here.
        foreach (var k in ML.redGetKeys("COUNT:*")) db.KeyDelete(k);
        db.StringSet("CyraVoTest:COUNT:wh:800x600", "3");
        db.StringSet("CyraVoTest:COUNT:wh:1920x1080", "7");
        db.StringSet("CyraVoTest:COUNT:scr:1920x1080", "5");

        HwSwInfo info = HwSwInfo.man(typeof(CyraVoSharedTests).Assembly);
        string browser = info.paretoBrowserSize;
        // Each pareto report starts with the number of combinations found and then lists "size:
        // count" lines; window pixel ratio has no keys, so it reports 0.
        Assert.StartsWith("Trovate 2 combinazioni", browser);
        Assert.Contains(Environment.NewLine + "800x600: 3", browser);
        Assert.Contains(Environment.NewLine + "1920x1080: 7", browser);
        Assert.Contains("1920x1080: 5", info.paretoScreenSize);
        Assert.StartsWith("Trovate 0 combinazioni", info.paretoWinPixRat);
        Assert.Contains("redis_version:", info.redisServersData);

        Assert.Contains("UPTIME: ", info.IISStats);
        Assert.Contains("NAME: " + Environment.MachineName, info.ServerStats);
        Assert.StartsWith("Tests, Version=", info.mainAssembly);
        Assert.Contains("CyraVo, Version=", info.librariesVers);
        // numLibraries must equal the number of non-empty lines in librariesVers.
        Assert.Equal(info.librariesVers.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length, info.numLibraries);
        Assert.StartsWith("v4.", info.runtimeImg);
        // memFormat divides by 1024 and shows one decimal, so 1536 gives 1.5 KB; ToDateString
        // writes days with "gg" before h:m:s.
        Assert.Equal("1.5 KB", info.memFormat(1536));
        Assert.Equal("1gg, 01:01:01 (h:m:s)", info.ToDateString(new TimeSpan(1, 1, 1, 1)));
    }

    [Fact]
    public void Diagnostica_reports_disks_network_ports_ping_and_pages()
    {
        // These checks need a root drive, a loopback interface and a local page server on the test
        // host.
        Assert.Contains("Drive /", Diagnostica.diskUsage);
        Assert.Contains("Number of interfaces", Diagnostica.networkInterfaces);
        Assert.Contains("  IPv4 address ............................ : 127.0.0.1", Diagnostica.networkInterfaces);
        Assert.All(Diagnostica.serialPorts.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries), l => Assert.StartsWith("Serial port: ", l));
        Assert.Contains("Success!", Diagnostica.pingIp("127.0.0.1"));
        Assert.Contains("DataUploader", Diagnostica.getPageContent("http://127.0.0.1:8080/Default.aspx"));
        // A closed port gives an error text, not an exception.
        Assert.StartsWith("Exception in recupero pagina", Diagnostica.getPageContent("http://127.0.0.1:1/"));
    }

    [Fact]
    public void example_page_logs_the_visit_and_shows_the_WIP_page()
    {
        string log = System.IO.Path.Combine(Helpers.Root, "002_CyraVo", "example", "cyravo.log");
        // Only log lines written after the starting count are checked, so entries from earlier
        // runs can't satisfy the assertions.
        int before = System.IO.File.Exists(log) ? System.IO.File.ReadAllLines(log).Length : 0;
        var browser = new Helpers.Browser();
        string page = browser.Get("http://127.0.0.1:8081/Default.aspx");
        // The postback sends the page's form state plus the WIP button, as a browser click would.
        string wip = browser.PostBack("http://127.0.0.1:8081/Default.aspx", page, "btnWIP=Pagina WIP");
        Assert.Contains("<span id=\"lblTitolo\">Lavori in corso</span>", wip);
        Assert.Contains("<span id=\"lblDescrizione\">Questa pagina &#232; in costruzione</span>", wip);
        string[] lines = System.IO.File.ReadAllLines(log).Skip(before).ToArray();
        // The visit is logged at INFO and the button's request at DEBUG, each with an empty field
        // before localhost.
        Assert.Contains(lines, l => l.Contains(" | INFO |  | localhost | visita Default.aspx"));
        Assert.Contains(lines, l => l.Contains(" | DEBUG |  | localhost | richiesta pagina WIP"));
    }
}
