/*
 * Checks dbUpdateManager and fileMover against a server address that can't be reached. SQL files
 * are written to fresh folders under the test directory. The tests then assert which failures
 * throw, which are caught and logged as EXCEPTION lines while returning false, and which revision
 * files get tried. Helpers.LogOf captures the log lines written during each call.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CyraVo;
using Xunit;

/// <summary>No SQL Server here: what runs without one.</summary>
public class DbUpdateManagerTests
{
    /// <summary>
    /// Port 1 on loopback with a two-second connect timeout makes every connection attempt fail
    /// quickly.
    /// </summary>
    const string nessunServer = "Server=127.0.0.1,1;Database=master;User Id=sa;Password=x;Connect Timeout=2";

    static string cartella()
    {
        // Eight hex characters of a new GUID give each test its own folder, so files from one test
        // don't leak into another.
        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void fileMover_reads_files_of_the_set_folder()
    {
        string dir = cartella();
        File.WriteAllText(Path.Combine(dir, "a.sql"), "SELECT 1");
        // A bare folder name resolves under the application's base directory, while "~/sql" throws
        // here.
        Assert.Equal(dir, fileMover.getFilePath(Path.GetFileName(dir)));
        Assert.ThrowsAny<Exception>(() => fileMover.getFilePath("~/sql"));
        fileMover.obj.setDirectory(dir);
        Assert.Equal("SELECT 1", fileMover.obj.scaricaFileString("a.sql"));
        Assert.Throws<FileNotFoundException>(() => fileMover.obj.scaricaFileString("manca.sql"));
    }

    [Fact]
    public void execSql_throws_on_a_missing_file_and_gives_false_without_a_server()
    {
        string dir = cartella();
        File.WriteAllText(Path.Combine(dir, "db_1.sql"), "SELECT 1\r\nGO\r\n");
        dbUpdateManager man = new dbUpdateManager(nessunServer, Path.GetFileName(dir), "{0}_{1}.sql");
        // A missing script throws to the caller, while a failed connection is caught, logged and
        // turned into false.
        Assert.Throws<FileNotFoundException>(() => man.execSql("db_9.sql", 5));
        string[] log = Helpers.LogOf(() => Assert.False(man.execSql("db_1.sql", 5)));
        Assert.Contains(log, l => l.Contains(" | EXCEPTION | Errore durante l'esecuzione SQL db_1.sql"));
    }

    [Fact]
    public void updateDbToRev_starts_at_revFrom_and_stops_at_a_failed_revision()
    {
        string dir = cartella();
        foreach (int rev in new[] { 1, 2, 3, 4 })
            File.WriteAllText(Path.Combine(dir, $"anag_{rev}.sql"), "SELECT 1\r\nGO\r\n");
        // Takes the absolute folder path here, where the test above passes only the folder name.
        dbUpdateManager man = new dbUpdateManager(nessunServer, dir, "{0}_{1}.sql");
        // Running from revision 2 to 4, the failure on anag_2.sql ends the run, so 3 and 4 are
        // never attempted.
        string[] log = Helpers.LogOf(() => Assert.False(man.updateDbToRev("anag", 2, 4, 5)));
        Assert.Equal(new[] { "anag_2.sql" },
            log.Select(l => Regex.Match(l, "Errore durante l'esecuzione SQL (\\S+\\.sql)").Groups[1].Value).Where(f => f != ""));
        // With revFrom above revTo, no script is attempted at all.
        Assert.Empty(Helpers.LogOf(() => man.updateDbToRev("anag", 3, 2, 5)).Where(l => l.Contains(".sql")));
    }

    [Fact]
    public void checkDbExisting_and_createDb_give_false_without_a_server()
    {
        dbUpdateManager man = new dbUpdateManager(nessunServer, "sql", "{0}_{1}.sql");
        string[] log = Helpers.LogOf(() =>
        {
            Assert.False(man.checkDbExisting("anag", nessunServer));
            Assert.False(man.createDb("anag", nessunServer));
        });
        Assert.Contains(log, l => l.Contains(" | EXCEPTION | Errore durante la verifica del DB anag"));
        Assert.Contains(log, l => l.Contains(" | EXCEPTION | Errore durante la creazione del DB anag"));
    }
}
