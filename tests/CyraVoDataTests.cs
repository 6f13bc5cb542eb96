/*
 * Tests the event and note log, the vocabulary loader, the billing adapters and session-language
 * translation against the configured databases. Each log test takes fresh filter and user values
 * from nuovo, so it sees only its own rows in the shared tables. contaRecords reads T_logRecords
 * directly, which counts rows the log view hides. The vocabulary tests cover in-memory and
 * Redis-backed caching and restore cacheOnRedis afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyraVo;
using CyraVo.memLayer;
using Xunit;

public class CyraVoDataTests
{
    /// <summary>
    /// A random suffix keeps values unique across runs; e.g. nuovo("F") gives F followed by ten hex
    /// digits.
    /// </summary>
    static string nuovo(string pre) => pre + Guid.NewGuid().ToString("N").Substring(0, 10);

    /// <summary>
    /// Counts raw rows by filter, so trashed events that tabLogEventi hides are still counted.
    /// </summary>
    static int contaRecords(string filtro) =>
        Convert.ToInt32(Helpers.Sql(ML.CRS("LoggingConnectionString"), "SELECT count(*) FROM T_logRecords WHERE filtro = ?", filtro));

    [Fact]
    public void log2note_records_events_and_ties_them_to_notes()
    {
        string f = nuovo("F");
        log2note l = log2note.l2n;
        l.insEvento("mario", "Pagina.aspx", "a", "b", "modifica", f);
        l.insEvento("mario", "Pagina.aspx", "b", "c", "modifica", f);
        // insNota returns the new note's key, which is positive when the insert worked.
        int nota = l.insNota("mario", "nota di prova", "42", f);
        Assert.True(nota > 0);
        Assert.Equal(2, l.tabLogEventi(f).Count);
        Parallel.For(0, 40, i => Assert.Equal(2, log2note.l2n.tabLogEventi(f).Count));   // concurrent requests
        Assert.Contains(l.tabLogEventi(), r => (string)r["filtro"] == f);

        // Ties only the latest event of the filter to the note, here the one whose new value is c.
        l.associaLastEvento2Nota(f, nota);
        var legati = l.tabLogEventi(f, $"idxNota = {nota}");
        Assert.Equal("c", legati.Single()["valNew"]);
        Assert.Equal("nota di prova", legati[0]["nota"]);
        // Ties the first listed event as well, so both events of the filter now carry the note.
        l.associaEvento2Nota((int)l.tabLogEventi(f)[0]["idxRecord"], nota);
        Assert.Equal(2, l.tabLogEventi(f, $"idxNota = {nota}").Count);

        Assert.Equal(nota, l.tabLogNote(f).Single()["idxNota"]);
        // The second argument is a row-filter expression on the note's columns.
        Assert.Single(l.tabLogNote(f, "valore = '42'"));
        Assert.Empty(l.tabLogNote(f, "valore = '43'"));
        Assert.Contains(l.tabLogNote(), r => (int)r["idxNota"] == nota);
        Assert.Equal("nota di prova", l.tabLogUt(f).Single()["nota"]);
    }

    [Fact]
    public void log2note_trashed_events_leave_the_view_and_deletes_are_bounded()
    {
        string f1 = nuovo("F"), f2 = nuovo("F"), u1 = nuovo("U"), u2 = nuovo("U");
        log2note l = log2note.l2n;
        l.insEvento(u1, "P.aspx", "", "", "ev", f1);
        l.insEvento(u2, "P.aspx", "", "", "ev", f1);
        l.insEvento(u1, "P.aspx", "", "", "ev", f2);
        // Trashing by user hides u1's events in every filter but keeps the rows.
        l.cestinaEventiUser(u1);
        Assert.Equal(u2, l.tabLogEventi(f1).Single()["utente"]);
        Assert.Empty(l.tabLogEventi(f2));
        l.cestinaEventiFiltro(f1);
        Assert.Empty(l.tabLogEventi(f1));
        // Both events of f1 are trashed yet still in the table.
        Assert.Equal(2, contaRecords(f1));
        // eliminaEventiDaUser removes u1's rows outright, leaving u2's trashed row in f1 and none
        // in f2.
        l.eliminaEventiDaUser(u1);
        Assert.Equal(1, contaRecords(f1));
        Assert.Equal(0, contaRecords(f2));

        string f3 = nuovo("F");
        l.insEvento(u2, "P.aspx", "", "", "vecchio", f3);
        // The first event's time plus one millisecond falls between the two events; the 50 ms
        // sleep keeps their timestamps apart.
        DateTime limite = (DateTime)l.tabLogEventi(f3)[0]["dataOra"];
        Thread.Sleep(50);
        l.insEvento(u2, "P.aspx", "", "", "nuovo", f3);
        // This overload takes a time limit, and only the event before it leaves the view.
        l.associaEvento2Nota(limite.AddMilliseconds(1));
        Assert.Equal("nuovo", l.tabLogEventi(f3).Single()["evento"]);
    }

    [Fact]
    public void log2note_registraEventi_records_the_session_event_only_when_enabled()
    {
        string f = nuovo("F");
        Helpers.Context();
        // registraEventi records one event from these session values only while logEn is true,
        // then clears all five keys.
        ML.setSessionVal("logEn", true);
        ML.setSessionVal("ev2log", "salva");
        ML.setSessionVal("valOrig", "1");
        ML.setSessionVal("valNew", "2");
        ML.setSessionVal("filtEv", f);
        log2note.l2n.registraEventi("mario", "Ordini.aspx");
        var ev = log2note.l2n.tabLogEventi(f).Single();
        Assert.Equal(new object[] { "mario", "Ordini.aspx", "1", "2", "salva" }, new[] { ev["utente"], ev["pagina"], ev["valOrig"], ev["valNew"], ev["evento"] });
        Assert.All(new[] { "logEn", "ev2log", "valOrig", "valNew", "filtEv" }, k => Assert.Null(ML.objSessionObj(k)));

        // Without logEn set again, the second call adds nothing.
        ML.setSessionVal("ev2log", "salva");
        ML.setSessionVal("filtEv", f);
        log2note.l2n.registraEventi("mario", "Ordini.aspx");
        Assert.Single(log2note.l2n.tabLogEventi(f));
    }

    [Fact]
    public void DataWrap_loads_the_vocabulary_and_adds_lemmas()
    {
        DataWrap dw = DataWrap.DW;
        Assert.True(dw.vocabolarioOk);
        // Entries are keyed as LANGUAGE#LEMMA in uppercase.
        Assert.True(dw.numRecVoc >= 8);
        Assert.Equal("Master data", dw.dictVocabolario["EN#ANAGRAFICHE"]);
        Assert.Equal(new[] { "EN", "IT" }, dw.lingue.Select(r => r.Lingua));

        string lemma = nuovo("L");
        // The new lemma is written for every language as --lemma--, but a fresh DataWrap doesn't
        // see it until resetVocabolario reloads the cached dictionary.
        dw.creaNuovoLemmaVoc(lemma);
        Assert.False(new DataWrap().dictVocabolario.ContainsKey("IT#" + lemma.ToUpper()));
        dw.resetVocabolario();
        Assert.Equal($"--{lemma}--", dw.dictVocabolario["IT#" + lemma.ToUpper()]);
        Assert.Equal($"--{lemma}--", dw.dictVocabolario["EN#" + lemma.ToUpper()]);
    }

    [Fact]
    public void DataWrap_keeps_the_vocabulary_on_Redis_as_JSON()
    {
        Helpers.Setting("cacheOnRedis", "true");
        try
        {
            // The cache entry is emptied first, so the new DataWrap loads from the database and
            // stores the dictionary as JSON on Redis.
            ML.emptyCacheVal("dictVocabolario");
            Assert.Equal("Users", new DataWrap().dictVocabolario["EN#UTENTI"]);
            Assert.StartsWith("{\"", ML.getRSV("dictVocabolario"));
            string lemma = nuovo("L");
            // Adding a lemma doesn't refresh the Redis copy, so a second DataWrap still reads the
            // older dictionary.
            DataWrap.DW.creaNuovoLemmaVoc(lemma);
            DataWrap secondo = new DataWrap();
            Assert.Equal("Users", secondo.dictVocabolario["EN#UTENTI"]);
            Assert.False(secondo.dictVocabolario.ContainsKey("EN#" + lemma.ToUpper()));
        }
        finally
        {
            ML.emptyCacheVal("dictVocabolario");
            Helpers.Setting("cacheOnRedis", "false");
        }
    }

    [Fact]
    public void BillingProxy_adapters_use_the_billing_connection()
    {
        BillingProxy b = BillingProxy.man;
        // All six adapters must use this one billing connection string.
        string cs = ML.CRS("BilligConnectionString");
        Assert.All(new TableAdapterBase[] { b.taClienti, b.taCostiAss, b.taDocs, b.taRows, b.taScad, b.taVAT },
            ta => Assert.Equal(cs, ta.Connection.ConnectionString));
    }

    [Fact]
    public void Traduci_uses_the_session_language_or_gives_the_lemma_back()
    {
        Helpers.Context();
        // Traduci uppercases LANGUAGE#lemma, so "en" with "home" finds EN#HOME; a key that is
        // missing gives the lemma back unchanged.
        ML.setSessionVal("Lingua", "en");
        Assert.Equal("Home page", user_std.UtSn.Traduci("home"));
        ML.setSessionVal("Lingua", "IT");
        Assert.Equal("Pagina iniziale", user_std.UtSn.Traduci("Home"));
        Assert.Equal("Inesistente", user_std.UtSn.Traduci("Inesistente"));
    }
}
