/*
 * Exercises the uploader against live fixtures in two ways. GestData.proc is called directly to
 * check the URLs it builds from rows of the DB_Sigla32 ODBC source. The site on port 8080 is
 * fetched to check what its pages list in demo mode and what they send otherwise. Sent documents
 * and customers show up as lines appended to .run/archivio.txt, which the site tests read before
 * and after a request to isolate the new lines. Rows added for a case are deleted in finally
 * blocks, so the shared fixture data stays as the other assertions expect.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DataUploader;
using Xunit;

public class GestDataTests
{
    [Fact]
    public void getDocsUrls_builds_document_and_customer_from_the_rows()
    {
        // "FT1" is split into document type FT and protocol number 1, with "2024" as the year;
        // index 0 holds the document URL and index 1 the customer URL.
        string[] urls = GestData.proc.getDocsUrls("FT1", "2024");
        Assert.StartsWith("http://127.0.0.1:8090/docs?TIPOPROTOC=FT&NUMERO=1001&ESERPROTOC=2024&NUMEPROTOC=1&", urls[0]);
        Assert.Contains("&NUMEDOCRIF=ORD+7&", urls[0]);
        Assert.Contains("&DATARIFERI=&", urls[0]);   // NULL column
        Assert.Equal("http://127.0.0.1:8090/clienti?CodCliente=C001&RagSoc=Rossi+Mario+srl&CodFis=RSSMRA70A01F205X&Tel=02+1234567&Cell=&EnableSMS=1&Email=&Indir=Via+Roma+1&Cap=20100&Localita=Milano&Prov=MI&Note=", urls[1]);
        // Forty parallel calls must each return the same pair, so a result must not depend on
        // other requests running at the same time.
        Parallel.For(0, 40, i => Assert.Equal(urls, GestData.proc.getDocsUrls("FT1", "2024")));   // concurrent requests

        // The code and name hold &, #, % and spaces, which must be form-encoded in both URLs (& as
        // %26, # as %23, % as %25, space as +) so they don't split or cut short the query string.
        Helpers.Sql("Dsn=DB_Sigla32", "INSERT INTO DB2_CLIFO (TIPO, CODICE, RAGIONESOC) VALUES ('C', 'C&1', 'Neri & Figli #1 100%')");
        Helpers.Sql("Dsn=DB_Sigla32", "INSERT INTO DB2_TESDOCUM (TIPOPROTOC, NUMERO, ESERPROTOC, NUMEPROTOC, CLI_FOR) VALUES ('FT', 999, 2023, 9, 'C&1')");
        try
        {
            urls = GestData.proc.getDocsUrls("FT9", "2023");
            Assert.Contains("&CLI_FOR=C%261&", urls[0]);
            Assert.StartsWith("http://127.0.0.1:8090/clienti?CodCliente=C%261&RagSoc=Neri+%26+Figli+%231+100%25&", urls[1]);
        }
        finally
        {
            Helpers.Sql("Dsn=DB_Sigla32", "DELETE FROM DB2_TESDOCUM WHERE NUMERO = 999");
            Helpers.Sql("Dsn=DB_Sigla32", "DELETE FROM DB2_CLIFO WHERE CODICE = 'C&1'");
        }
    }

    [Fact]
    public void getDocsUrls_splits_type_and_number_and_misses_unknown_documents()
    {
        // DT1/2024 and FT1/2025 match different rows than FT1/2024, so both the type and the year
        // take part in the lookup.
        Assert.Contains("NUMERO=1003&", GestData.proc.getDocsUrls("DT1", "2024")[0]);
        Assert.Contains("NUMERO=1004&", GestData.proc.getDocsUrls("FT1", "2025")[0]);
        // No FT document numbered 99 exists in 2024: the document slot is null, yet a customer URL
        // is still built with empty fields.
        string[] none = GestData.proc.getDocsUrls("FT99", "2024");
        Assert.Null(none[0]);
        Assert.StartsWith("http://127.0.0.1:8090/clienti?CodCliente=&RagSoc=&", none[1]);
    }

    [Fact]
    public void getNewDocsUrls_gives_the_next_documents_up_to_maxDocsToUpload()
    {
        // Starting after NUMERO 0 yields document/customer pairs in NUMERO order, document URL
        // first; here two documents fill all four slots.
        string[] urls = GestData.proc.getNewDocsUrls(0);
        Assert.Equal(4, urls.Length);
        Assert.Contains("NUMERO=1001&", urls[0]);
        Assert.Contains("CodCliente=C001&", urls[1]);
        Assert.Contains("NUMERO=1002&", urls[2]);
        Assert.Contains("CodCliente=C002&", urls[3]);

        // After 1003 only 1004 remains; its customer C009 comes out with an empty RagSoc, and the
        // unused pair of slots stays null.
        urls = GestData.proc.getNewDocsUrls(1003);
        Assert.Contains("NUMERO=1004&", urls[0]);
        Assert.StartsWith("http://127.0.0.1:8090/clienti?CodCliente=C009&RagSoc=&", urls[1]);
        Assert.Null(urls[2]);
        Assert.Null(urls[3]);
    }
}

public class DataUploaderSiteTests
{
    const string site = "http://127.0.0.1:8080/";
    static readonly string archivio = Path.Combine(Helpers.Root, ".run", "archivio.txt");

    /// <summary>
    /// Lines the receiver has written so far, or none before the first send.
    /// </summary>
    static string[] received() => File.Exists(archivio) ? File.ReadAllLines(archivio) : new string[0];

    [Fact]
    public void pages_open_and_the_demo_link_finds_its_document()
    {
        Assert.Contains("DataUploader", Helpers.Get(site + "Default.aspx"));
        // The demo page links SyncDoc with an HTML-encoded query, so &amp; is turned back into &
        // before the link is fetched.
        string link = Regex.Match(Helpers.Get(site + "DemoPage.aspx"), "href=\"(SyncDoc.aspx[^\"]*)\"").Groups[1].Value.Replace("&amp;", "&");
        string demo = Helpers.Get(site + link);
        // Listed URLs are numbered from 001 and HTML-encoded in the page.
        Assert.Contains("001) http://127.0.0.1:8090/docs?TIPOPROTOC=FT&amp;NUMERO=1001&amp;", demo);
        Assert.Contains("<br/>002) http://127.0.0.1:8090/clienti?CodCliente=C001&amp;RagSoc=Rossi+Mario+srl&amp;", demo);
    }

    [Fact]
    public void SyncDoc_lists_in_demo_sends_otherwise_and_needs_Anno()
    {
        string demo = Helpers.Get(site + "SyncDoc.aspx?DOC=FT2&Anno=2024&DemoMode=true");
        Assert.Contains("DOC: FT2/2024<br/>001) http://127.0.0.1:8090/docs?TIPOPROTOC=FT&amp;NUMERO=1002&amp;", demo);
        Assert.Contains("<br/>002) http://127.0.0.1:8090/clienti?CodCliente=C002&amp;RagSoc=Bianchi+spa&amp;", demo);

        // Counting archive lines first lets the test see only what this request sent: one DOC line
        // and one CLI line, each giving its kind, a tab, then the query string.
        int before = received().Length;
        Assert.Contains("Normal MODE!", Helpers.Get(site + "SyncDoc.aspx?DOC=FT2&Anno=2024"));
        string[] sent = received().Skip(before).ToArray();
        Assert.Equal(2, sent.Length);
        Assert.StartsWith("DOC\tTIPOPROTOC=FT&NUMERO=1002&", sent[0]);
        Assert.StartsWith("CLI\tCodCliente=C002&", sent[1]);

        // Without Anno the label is rendered empty, even in demo mode.
        Assert.Contains("<span id=\"lblOut\"></span>", Helpers.Get(site + "SyncDoc.aspx?DOC=FT2&DemoMode=true"));
    }

    [Fact]
    public void FullSync_sends_the_documents_after_the_archive_last_number()
    {
        // A real run brings the archive up to date; the receiver then reports 1004 as its last
        // NUMERO, and a demo run lists an empty first slot because nothing newer exists.
        Helpers.Get(site + "FullSync.aspx");
        Assert.Equal("1004", Helpers.Get("http://127.0.0.1:8090/docs"));
        Assert.Contains("ultimo NUMERO: 1004<br/>001) <br/>", Helpers.Get(site + "FullSync.aspx?DemoMode=true"));

        // A row numbered after the archive's last one is the only new document, so the next full
        // sync must send just it and its customer.
        Helpers.Sql("Dsn=DB_Sigla32", "INSERT INTO DB2_TESDOCUM (TIPOPROTOC, NUMERO, ESERPROTOC, NUMEPROTOC, CLI_FOR) VALUES ('FT', 1005, 2025, 2, 'C002')");
        try
        {
            int before = received().Length;
            Helpers.Get(site + "FullSync.aspx");
            string[] sent = received().Skip(before).ToArray();
            Assert.Equal(2, sent.Length);
            Assert.StartsWith("DOC\tTIPOPROTOC=FT&NUMERO=1005&", sent[0]);
            Assert.StartsWith("CLI\tCodCliente=C002&", sent[1]);
        }
        finally
        {
            Helpers.Sql("Dsn=DB_Sigla32", "DELETE FROM DB2_TESDOCUM WHERE NUMERO = 1005");
        }
    }
}
