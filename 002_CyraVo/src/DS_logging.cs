/*
 * Typed tables for the event-log view, the note view and the note table, plus adapters that call
 * PostgreSQL functions through SELECT statements. Writes go through esegui, which opens and closes
 * the connection around each call and returns the first result value; only sp_insLogUtFull uses
 * that value. Reads go through fill and sort by idxRecord or idxNota, lowest index first. The
 * filtro column is the shared key for the filtered queries on records and notes.
 */
using System;
using System.Data;

namespace CyraVo
{
    /// <summary>
    /// dataset del log eventi (T_logRecords) e delle note (T_logUtente)
    /// </summary>
    public class DS_logging
    {
        public class v_logRecordsDataTable : TypedTable<v_logRecordsRow>
        {
            public v_logRecordsDataTable() : base("v_logRecords")
            {
                col<int>("idxRecord");
                col<DateTime>("dataOra");
                col<string>("utente", "pagina", "valOrig", "valNew", "evento", "filtro");
                col<int>("idxNota");
                col<string>("nota");
            }
        }

        /// <summary>
        /// Declares no properties, so values are read by column name through the DataRow indexer.
        /// </summary>
        public class v_logRecordsRow : TypedRow
        {
            public v_logRecordsRow(DataRowBuilder rb) : base(rb) { }
        }

        public class v_logUtenteDataTable : TypedTable<v_logUtenteRow>
        {
            public v_logUtenteDataTable() : this("v_logUtente") { }

            /// <summary>
            /// The protected constructor lets T_logUtenteDataTable reuse the same five columns
            /// under its own table name.
            /// </summary>
            protected v_logUtenteDataTable(string nome) : base(nome)
            {
                col<int>("idxNota");
                col<DateTime>("dataOra");
                col<string>("utente", "nota", "valore", "filtro");
            }
        }

        public class v_logUtenteRow : TypedRow
        {
            public v_logUtenteRow(DataRowBuilder rb) : base(rb) { }
        }

        /// <summary>
        /// le note: stesse colonne della vista v_logUtente
        /// </summary>
        public class T_logUtenteDataTable : v_logUtenteDataTable
        {
            /// <summary>
            /// Only the table name differs from v_logUtente, so rows from either source have
            /// identical columns.
            /// </summary>
            public T_logUtenteDataTable() : base("T_logUtente") { }
        }
    }
}

namespace CyraVo.DS_loggingTableAdapters
{
    /// <summary>
    /// These two adapters declare no queries and carry only the TableAdapterBase connection and
    /// helpers.
    /// </summary>
    public class T_anagFiltroTableAdapter : TableAdapterBase { }

    public class T_anagRecordTableAdapter : TableAdapterBase { }

    public class T_logRecordsTableAdapter : TableAdapterBase
    {
        public void sp_insRecFull(string utente, string pagina, string valOrig, string valNew, string evento, string filtro)
        {
            // The database function is called through SELECT, and esegui's scalar result is
            // ignored here.
            esegui("SELECT sp_insRecFull(?, ?, ?, ?, ?, ?)", utente, pagina, valOrig, valNew, evento, filtro);
        }

        public void sp_setRec2nota(int idxRecord, int idxNota)
        {
            esegui("SELECT sp_setRec2nota(?, ?)", idxRecord, idxNota);
        }

        public void sp_setLastRec2nota(string filtro, int idxNota)
        {
            // Unlike sp_setRec2nota, this takes a filtro value instead of a record index.
            esegui("SELECT sp_setLastRec2nota(?, ?)", filtro, idxNota);
        }

        public void sp_cestinaLogRecUt(string utente)
        {
            esegui("SELECT sp_cestinaLogRecUt(?)", utente);
        }

        public void sp_cestinaLogRecFiltro(string filtro)
        {
            esegui("SELECT sp_cestinaLogRecFiltro(?)", filtro);
        }

        public void sp_deleteLogUser(string utente)
        {
            esegui("SELECT sp_deleteLogUser(?)", utente);
        }

        /// <summary>
        /// The cutoff DateTime is passed as the single positional parameter.
        /// </summary>
        public void sp_deleteLogMaxData(DateTime dataOra)
        {
            esegui("SELECT sp_deleteLogMaxData(?)", dataOra);
        }
    }

    public class T_logUtenteTableAdapter : TableAdapterBase
    {
        public DS_logging.T_logUtenteDataTable getByFiltro(string filtro)
        {
            // Notes for one filtro, in ascending idxNota order.
            return fill<DS_logging.T_logUtenteDataTable>("SELECT * FROM T_logUtente WHERE filtro = ? ORDER BY idxNota", filtro);
        }

        /// <summary>
        /// inserisce la nota e ne restituisce l'indice in idxNota
        /// </summary>
        public void sp_insLogUtFull(string utente, string nota, string valore, string filtro, ref int? idxNota)
        {
            // Convert.ToInt32 turns the scalar into an int; a DBNull result throws
            // InvalidCastException. The ref assignment comes after the conversion, so on any
            // exception the caller's idxNota keeps its old value, for example null.
            idxNota = Convert.ToInt32(esegui("SELECT sp_insLogUtFull(?, ?, ?, ?)", utente, nota, valore, filtro));
        }
    }

    public class v_logRecordsTableAdapter : TableAdapterBase
    {
        public DS_logging.v_logRecordsDataTable GetData()
        {
            // Returns every record sorted by idxRecord, with no filter.
            return fill<DS_logging.v_logRecordsDataTable>("SELECT * FROM v_logRecords ORDER BY idxRecord");
        }

        public DS_logging.v_logRecordsDataTable getByFiltro(string filtro)
        {
            // Same ordering as GetData, limited to rows whose filtro matches exactly.
            return fill<DS_logging.v_logRecordsDataTable>("SELECT * FROM v_logRecords WHERE filtro = ? ORDER BY idxRecord", filtro);
        }
    }

    public class v_logUtenteTableAdapter : TableAdapterBase
    {
        public DS_logging.v_logUtenteDataTable GetData()
        {
            return fill<DS_logging.v_logUtenteDataTable>("SELECT * FROM v_logUtente ORDER BY idxNota");
        }

        public DS_logging.v_logUtenteDataTable getByFiltro(string filtro)
        {
            // Same shape as the T_logUtente query, but read from the view.
            return fill<DS_logging.v_logUtenteDataTable>("SELECT * FROM v_logUtente WHERE filtro = ? ORDER BY idxNota", filtro);
        }
    }
}
