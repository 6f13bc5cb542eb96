using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Configuration;
using System.Web;

namespace DataUploader  { 
    /// <summary>
    /// The instance proc, one per thread, holds the ODBC connection that the page requests of
    /// that thread use, so concurrent requests never share a connection.
    /// </summary>
    public class GestData {
        public static GestData proc => _proc ?? (_proc = new GestData());
        [ThreadStatic]
        private static GestData _proc;
        protected OdbcConnection conn;

        protected GestData() {
            setupConnString();
        }

        private void setupConnString()
        {
            conn = new OdbcConnection();
            conn.ConnectionString = "Dsn=DB_Sigla32;Initial Catalog=DB2_TESDOCUM;";
        }

        /// <summary>
        /// The array holds maxDocsToUpload * 2 entries: the documents whose NUMERO is above
        /// numeroFrom, in NUMERO order, give their address at 2*i and their customer's at 2*i+1.
        /// For example, a setting of 5 with 2 new documents gives 10 entries, and entries 4 to 9
        /// stay null.
        /// </summary>
        public string[] getNewDocsUrls(int numeroFrom)
        {
            int iMax = Convert.ToInt32(ConfigurationManager.AppSettings["maxDocsToUpload"]);
            string[] result = new string[iMax * 2];
            List<string[]> docs = new List<string[]>();
            try
            {
                conn.Open();
                using (OdbcCommand command = new OdbcCommand(sqlTesDocum + " WHERE DB2_TESDOCUM.NUMERO > ? ORDER BY DB2_TESDOCUM.NUMERO;", conn))
                {
                    command.Parameters.AddWithValue("NUMERO", numeroFrom);
                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        while (docs.Count < iMax && reader.Read())
                            docs.Add(leggiRiga(reader, 19));
                    }
                }
                for (int i = 0; i < docs.Count; i++)
                {
                    result[2 * i] = createUrlDoc(docs[i]);
                    result[2 * i + 1] = urlCliente(docs[i][12]);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// The columns of DB2_TESDOCUM that createUrlDoc sends, in its order.
        /// </summary>
        protected const string sqlTesDocum = "SELECT DB2_TESDOCUM.TIPOPROTOC, DB2_TESDOCUM.NUMERO, DB2_TESDOCUM.ESERPROTOC, DB2_TESDOCUM.NUMEPROTOC, DB2_TESDOCUM.DATAPROTOC, DB2_TESDOCUM.ESERRIFERI, DB2_TESDOCUM.NUMERIFERI, DB2_TESDOCUM.TIPORIFERI, DB2_TESDOCUM.DATARIFERI, DB2_TESDOCUM.NUMEDOCRIF, DB2_TESDOCUM.DATADOCRIF, DB2_TESDOCUM.ESERCOLLEG, DB2_TESDOCUM.CLI_FOR, DB2_TESDOCUM.DESTINATAR, DB2_TESDOCUM.RGSOC_DEST, DB2_TESDOCUM.INDIR_DEST, DB2_TESDOCUM.LOCAL_DEST, DB2_TESDOCUM.CAP_DEST, DB2_TESDOCUM.ULT_AGG FROM DB2_TESDOCUM";

        /// <summary>
        /// Reads the first n columns of the current row.
        /// </summary>
        protected string[] leggiRiga(OdbcDataReader reader, int n)
        {
            string[] riga = new string[n];
            for (int i = 0; i < n; i++)
            { 
                try
                {
                    // A NULL column throws in GetString and becomes "".
                    riga[i] = reader.GetString(i).Trim();
                }
                catch
                {
                    riga[i] = ""; 
                }
            }
            return riga;
        }

        /// <summary>
        /// The customer's address for the code CLI_FOR of a document. If no customer matches,
        /// only CodCliente is filled.
        /// </summary>
        protected string urlCliente(string codice)
        {
            string[] rCli = new String[12];
            rCli[0] = codice;
            string sql = "SELECT DB2_CLIFO.CODICE, DB2_CLIFO.RAGIONESOC, DB2_CLIFO.COFI, DB2_CLIFO.TEL, '' AS CELL, 1 AS ENABLE_SMS, '' AS EMAIL,  DB2_CLIFO.INDIR1, DB2_CLIFO.CAP, DB2_CLIFO.LOCALITA, DB2_CLIFO.PROVINCIA, '' AS NoteCli FROM DB2_CLIFO WHERE DB2_CLIFO.TIPO='C' AND DB2_CLIFO.CODICE = ?;";
            using (OdbcCommand command = new OdbcCommand(sql, conn))
            {
                // If no document row was read, rCli[0] is null and the lookup runs with an
                // empty code.
                command.Parameters.AddWithValue("CODICE", rCli[0] ?? "");
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rCli = leggiRiga(reader, 12);
                    }
                }
            }
            return createUrlCli(rCli);
        }

        /// <summary>
        /// Returns two addresses: [0] is the document and [1] is its customer. If the lookup fails,
        /// an entry stays null.
        /// </summary>
        public string[] getDocsUrls(string CodDoc, string Anno) {

            string[] result = new string[2];
            string[] rDoc = new string[19];
            string[] rCli = new String[12];
            try
            { 
                conn.Open();
                // The first two characters are the type and the rest is the number, so "FT123"
                // gives "FT" and "123". Replace removes every occurrence of the type, not only the
                // prefix.
                string tipo =  CodDoc.Substring(0,2);
                string numero = CodDoc.Replace(tipo, "");
                using (OdbcCommand command = new OdbcCommand(
                    sqlTesDocum + " WHERE DB2_TESDOCUM.TIPOPROTOC=? AND DB2_TESDOCUM.NUMEPROTOC =? AND DB2_TESDOCUM.ESERPROTOC =?;",
                    conn))
                {
                    command.Parameters.AddWithValue("TIPOPROTOC", tipo);
                    command.Parameters.AddWithValue("NUMEPROTOC", numero);
                    command.Parameters.AddWithValue("ESERPROTOC", Anno ?? "");
                    using (OdbcDataReader reader = command.ExecuteReader())
                    { 
                        // If several rows match, the last one wins. If no row matches, result[0]
                        // stays null.
                        while (reader.Read()) {
                            rDoc = leggiRiga(reader, 19);

                            // Column 12 (CLI_FOR) is the customer code that links the document to
                            // the customer lookup below.
                            rCli[0] = rDoc[12];
                            result[0] = createUrlDoc(rDoc);
                        }
                    }
                }

                result[1] = urlCliente(rCli[0]);

            }   
            catch (Exception)
            {
            }
            finally 
            { 
                // The connection is closed on every path, so the shared connection can be opened
                // again on the next call.
                conn.Close(); 
            }

            return result;
        }


        /// <summary>
        /// It needs at least 19 entries; otherwise Format throws and "" is returned. The values
        /// are URL-encoded, so a space becomes '+' and '&', '#' or '%' stay in their field.
        /// </summary>
        protected string createUrlDoc(string[] rDoc) {

            string result = "";
            try
            {
                rDoc = Array.ConvertAll(rDoc, HttpUtility.UrlEncode);
                result = string.Format("{0}?TIPOPROTOC={1}&NUMERO={2}&ESERPROTOC={3}&NUMEPROTOC={4}&DATAPROTOC={5}&ESERRIFERI={6}&NUMERIFERI={7}&TIPORIFERI={8}&DATARIFERI={9}&NUMEDOCRIF={10}&DATADOCRIF={11}&ESERCOLLEG={12}&CLI_FOR={13}&DESTINATAR={14}&RGSOC_DEST={15}&INDIR_DEST={16}&LOCAL_DEST={17}&CAP_DEST={18}&ULT_AGG={19}",
                    ConfigurationManager.AppSettings["remoteDocUrl"],
                    rDoc[0],rDoc[1],rDoc[2],rDoc[3],rDoc[4],rDoc[5],rDoc[6],
                    rDoc[7], rDoc[8], rDoc[9], rDoc[10], rDoc[11], rDoc[12],
                    rDoc[13],rDoc[14],rDoc[15],rDoc[16],rDoc[17],rDoc[18]);
            }
            catch (Exception)
            { }
            return result;
        }

        /// <summary>
        /// It needs at least 12 entries; otherwise "" is returned. The values are URL-encoded.
        /// </summary>
        protected string createUrlCli(string[] rCli)
        {
            string result = "";
            try
            { 
                rCli = Array.ConvertAll(rCli, HttpUtility.UrlEncode);
                result = string.Format("{0}?CodCliente={1}&RagSoc={2}&CodFis={3}&Tel={4}&Cell={5}&EnableSMS={6}&Email={7}&Indir={8}&Cap={9}&Localita={10}&Prov={11}&Note={12}",
                    ConfigurationManager.AppSettings["remoteCliUrl"],
                    rCli[0],rCli[1],rCli[2],rCli[3], rCli[4], rCli[5], rCli[6],
                    rCli[7], rCli[8], rCli[9], rCli[10], rCli[11]);
            }
            catch (Exception)
            { }
            return result;
        }

    }
}
