using System;
using System.Data.SqlClient;

namespace CyraVo
{
  /// <summary>
  /// Classe per la gestione degli aggiornamenti del DB
  /// </summary>
  public class dbUpdateManager
  {
    protected string _connString;
    protected string _sqlFileFormat;
    protected string _sqlScriptDir;
    protected SqlConnection conn = null;

    /// <summary>Costruttore</summary>
    /// <param name="connectionString">stringa di connessione al DB</param>
    /// <param name="sqlDir">Cartella per file SQL</param>
    /// <param name="sqlFileFormat">struttura formato del nome del file SQL - es. {0}_{1}.sql, dove il primo è il nome DB e il secondo la revisione</param>
    public dbUpdateManager(string connectionString, string sqlDir, string sqlFileFormat)
    {
      this._sqlFileFormat = sqlFileFormat;
      this._connString = connectionString;
      try
      {
        // If the directory cannot be resolved, the path is used exactly as given.
        this._sqlScriptDir = fileMover.getFilePath(sqlDir);
      }
      catch
      {
        this._sqlScriptDir = sqlDir;
      }
    }

    /// <summary>esegue lo script SQL della revisione indicata</summary>
    /// <param name="nomeFile">Nome del file (comprensivo di percorso)</param>
    /// <param name="timeout">Timeout</param>
    public bool execSql(string nomeFile, int timeout)
    {
      bool fatto = false;
      this.conn = new SqlConnection(this._connString);
      fileMover.obj.setDirectory(this._sqlScriptDir);
      // Removes every "???" sequence from the script text before it is split, and ends it with a
      // CRLF so that a last "GO" line ends its batch. The file is read before the try, so a read
      // failure propagates to the caller and is not logged here.
      string script = fileMover.obj.scaricaFileString(nomeFile).Replace("???", "") + "\r\n";
      try
      {
        this.conn.Open();
        logger.lg.scriviLog(string.Format("Inizio esecuzione comandl SQL del file {0}", nomeFile), tipoLog.INFO);
        DateTime inizio = DateTime.Now;
        SqlCommand sqlCommand = this.conn.CreateCommand();
        // Only "GO" followed by CRLF ends a batch; the text after the last separator (or a whole
        // file with no separator) is run as the last batch, unless it is blank.
        for (int posGo = script.IndexOf("GO\r\n"); posGo != -1; posGo = script.IndexOf("GO\r\n"))
        {
          string batch = script.Substring(0, posGo);
          // Skips the two letters "GO" and keeps the CRLF, so the next batch starts with a line
          // break. Example: "A\r\nGO\r\nB" runs "A\r\n" and leaves "\r\nB".
          script = script.Substring(posGo + 2, script.Length - posGo - 2);
          sqlCommand.CommandText = batch;
          sqlCommand.CommandTimeout = timeout;
          // A failing batch stops the file; batches already run stay applied, the error is logged
          // and false is returned.
          sqlCommand.ExecuteNonQuery();
        }
        if (script.Trim() != "")
        {
          sqlCommand.CommandText = script;
          sqlCommand.CommandTimeout = timeout;
          sqlCommand.ExecuteNonQuery();
        }
        double totalMilliseconds = DateTime.Now.Subtract(inizio).TotalMilliseconds;
        logger.lg.scriviLog(string.Format("Completata esecuzione SQL {0} in {1} msec", nomeFile, totalMilliseconds), tipoLog.INFO);
        fatto = true;
      }
      catch (Exception ex)
      {
        logger.lg.scriviLog(string.Format("Errore durante l'esecuzione SQL {0}, errore \n\r {1}", nomeFile, ex), tipoLog.EXCEPTION);
      }
      finally
      {
        if (this.conn != null)
        {
          try
          {
            this.conn.Close();
            this.conn.Dispose();
          }
          catch (Exception ex)
          {
            logger.lg.scriviLog(string.Format("Errore durante la chiusura della connessione, errore:\n\r {0}", ex), tipoLog.EXCEPTION);
          }
        }
      }
      return fatto;
    }

    /// <summary>
    /// Aggiorna da precedente a attuale la struttura del DB
    /// </summary>
    /// <param name="timeout">Timeout applicato ad ogni esecuzione di comando</param>
    public bool updateDbToRev(string nomeDB, int revFrom, int revTo, int timeout)
    {
      bool fatto = true;
      // Runs revFrom through revTo inclusive; nothing runs when revFrom is greater than revTo.
      for (int rev = revFrom; fatto && rev < revTo + 1; rev++)
      {
        // A failed revision stops the later ones, and false is returned.
        fatto = this.execSql(string.Format(this._sqlFileFormat, nomeDB, rev), timeout);
      }
      return fatto;
    }

    /// <summary>verifica l'esistenza di un db</summary>
    public bool checkDbExisting(string dbname, string connectionString)
    {
      bool esiste = false;
      try
      {
        using (SqlConnection sqlConn = new SqlConnection(connectionString))
        using (SqlCommand sqlCommand = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @name", sqlConn))
        {
          sqlCommand.Parameters.AddWithValue("@name", dbname);
          sqlConn.Open();
          esiste = Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
        }
      }
      catch (Exception ex)
      {
        logger.lg.scriviLog(string.Format("Errore durante la verifica del DB {0}, errore \n\r {1}", dbname, ex), tipoLog.EXCEPTION);
      }
      return esiste;
    }

    /// <summary>crea il database</summary>
    public bool createDb(string dbname, string connectionString)
    {
      bool fatto = false;
      try
      {
        // il nome va tra parentesi quadre come identificatore, con le "]" raddoppiate
        using (SqlConnection sqlConn = new SqlConnection(connectionString))
        using (SqlCommand sqlCommand = new SqlCommand(string.Format("CREATE DATABASE [{0}]", dbname.Replace("]", "]]")), sqlConn))
        {
          sqlConn.Open();
          sqlCommand.ExecuteNonQuery();
          fatto = true;
        }
      }
      catch (Exception ex)
      {
        logger.lg.scriviLog(string.Format("Errore durante la creazione del DB {0}, errore \n\r {1}", dbname, ex), tipoLog.EXCEPTION);
      }
      return fatto;
    }
  }
}
