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
      bool flag = false;
      this.conn = new SqlConnection(this._connString);
      fileMover.obj.setDirectory(this._sqlScriptDir);
      // Removes every "???" sequence from the script text before it is split, and ends it with a
      // CRLF so that a last "GO" line ends its batch. The file is read before the try, so a read
      // failure propagates to the caller and is not logged here.
      string s = fileMover.obj.scaricaFileString(nomeFile).Replace("???", "") + "\r\n";
      try
      {
        this.conn.Open();
        string format1 = string.Format("Inizio esecuzione comandl SQL del file {0}", (object) nomeFile);
        logger.lg.scriviLog(format1, tipoLog.INFO);
        DateTime time1 = DateTime.Now;
        SqlCommand sqlCommand = this.conn.CreateCommand();
        // Only "GO" followed by CRLF ends a batch; the text after the last separator (or a whole
        // file with no separator) is run as the last batch, unless it is blank.
        for (int startIndex = s.IndexOf("GO\r\n"); startIndex != -1; startIndex = s.IndexOf("GO\r\n"))
        {
          string str = s.Substring(0, startIndex);
          // Skips the two letters "GO" and keeps the CRLF, so the next batch starts with a line
          // break. Example: "A\r\nGO\r\nB" runs "A\r\n" and leaves "\r\nB".
          s = s.Substring(startIndex + 2, s.Length - startIndex - 2);
          sqlCommand.CommandText = str;
          sqlCommand.CommandTimeout = timeout;
          // A failing batch stops the file; batches already run stay applied, the error is logged
          // and false is returned.
          sqlCommand.ExecuteNonQuery();
        }
        if (s.Trim() != "")
        {
          sqlCommand.CommandText = s;
          sqlCommand.CommandTimeout = timeout;
          sqlCommand.ExecuteNonQuery();
        }
        double totalMilliseconds = DateTime.Now.Subtract(time1).TotalMilliseconds;
        string format2 = string.Format("Completata esecuzione SQL {0} in {1} msec", (object) nomeFile, (object) totalMilliseconds);
        logger.lg.scriviLog(format2, tipoLog.INFO);
        flag = true;
      }
      catch (Exception ex)
      {
        string format = string.Format("Errore durante l'esecuzione SQL {0}, errore \n\r {1}", (object) nomeFile, (object) ex);
        logger.lg.scriviLog(format, tipoLog.EXCEPTION);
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
            string format = string.Format("Errore durante la chiusura della connessione, errore:\n\r {0}", (object) ex);
            logger.lg.scriviLog(format, tipoLog.EXCEPTION);
          }
        }
      }
      return flag;
    }

    /// <summary>
    /// Aggiorna da precedente a attuale la struttura del DB
    /// </summary>
    /// <param name="timeout">Timeout applicato ad ogni esecuzione di comando</param>
    public bool updateDbToRev(string nomeDB, int revFrom, int revTo, int timeout)
    {
      bool flag = true;
      // Runs revFrom through revTo inclusive; nothing runs when revFrom is greater than revTo.
      for (int rev = revFrom; flag && rev < revTo + 1; rev++)
      {
        // A failed revision stops the later ones, and false is returned.
        flag = this.execSql(string.Format(this._sqlFileFormat, (object) nomeDB, (object) rev), timeout);
      }
      return flag;
    }

    /// <summary>verifica l'esistenza di un db</summary>
    public bool checkDbExisting(string dbname, string connectionString)
    {
      bool flag = false;
      try
      {
        using (SqlConnection sqlConn = new SqlConnection(connectionString))
        using (SqlCommand sqlCommand = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @name", sqlConn))
        {
          sqlCommand.Parameters.AddWithValue("@name", dbname);
          sqlConn.Open();
          flag = Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
        }
      }
      catch (Exception ex)
      {
        string format = string.Format("Errore durante la verifica del DB {0}, errore \n\r {1}", (object) dbname, (object) ex);
        logger.lg.scriviLog(format, tipoLog.EXCEPTION);
      }
      return flag;
    }

    /// <summary>crea il database</summary>
    public bool createDb(string dbname, string connectionString)
    {
      bool flag = false;
      try
      {
        // il nome va tra parentesi quadre come identificatore, con le "]" raddoppiate
        using (SqlConnection sqlConn = new SqlConnection(connectionString))
        using (SqlCommand sqlCommand = new SqlCommand(string.Format("CREATE DATABASE [{0}]", (object) dbname.Replace("]", "]]")), sqlConn))
        {
          sqlConn.Open();
          sqlCommand.ExecuteNonQuery();
          flag = true;
        }
      }
      catch (Exception ex)
      {
        string format = string.Format("Errore durante la creazione del DB {0}, errore \n\r {1}", (object) dbname, (object) ex);
        logger.lg.scriviLog(format, tipoLog.EXCEPTION);
      }
      return flag;
    }
  }
}
