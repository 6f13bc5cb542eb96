using System;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;

using logger;

namespace CyraVo {
    /// <summary>
    /// Classe per gestione (inserimento, upload, cancellazione) log eventi su DB e associazione a note
    /// </summary>
    public class log2note {

        #region protected binding variables

        protected DS_loggingTableAdapters.T_anagFiltroTableAdapter taAnagFilt;
        protected DS_loggingTableAdapters.T_anagRecordTableAdapter taAnagRec;
        protected DS_loggingTableAdapters.T_logRecordsTableAdapter taLogRec;
        protected DS_loggingTableAdapters.T_logUtenteTableAdapter taLogUt;

        #endregion protected binding variables

        #region public binding variables

        /// <summary>
        /// tableAdapter: v_logRecordsTableAdapter
        /// </summary>
        public DS_loggingTableAdapters.v_logRecordsTableAdapter ta_vLogRec;

        /// <summary>
        /// tableAdapter: v_logUtenteTableAdapter
        /// </summary>
        public DS_loggingTableAdapters.v_logUtenteTableAdapter ta_vLogUt;

        #endregion public binding variables

        /// <summary>
        /// Imposta stringa di connessione del datasource
        /// </summary>
        protected void setupConnectionString() {
            string strConn = memLayer.ML.confReadString("LoggingConnectionString");
            // The adapters are created in setupTA, so this must run after it; all six share the
            // LoggingConnectionString setting.
            taAnagFilt.Connection.ConnectionString = strConn;
            taAnagRec.Connection.ConnectionString = strConn;
            taLogRec.Connection.ConnectionString = strConn;
            taLogUt.Connection.ConnectionString = strConn;
            ta_vLogUt.Connection.ConnectionString = strConn;
            ta_vLogRec.Connection.ConnectionString = strConn;
        }

        /// <summary>
        /// Preparazione tableAdapter
        /// </summary>
        private void setupTA() {
            taAnagFilt = new CyraVo.DS_loggingTableAdapters.T_anagFiltroTableAdapter();
            taAnagRec = new CyraVo.DS_loggingTableAdapters.T_anagRecordTableAdapter();
            taLogRec = new CyraVo.DS_loggingTableAdapters.T_logRecordsTableAdapter();
            taLogUt = new CyraVo.DS_loggingTableAdapters.T_logUtenteTableAdapter();
            ta_vLogRec = new CyraVo.DS_loggingTableAdapters.v_logRecordsTableAdapter();
            ta_vLogUt = new CyraVo.DS_loggingTableAdapters.v_logUtenteTableAdapter();
        }

        /// <summary>
        /// Costruttore protetto
        /// </summary>
        private log2note() {
            // Order matters: setupConnectionString dereferences the adapters created here.
            setupTA();
            setupConnectionString();
        }

        // riferimento oggetto statico

        /// <summary>
        /// Riferimento all'oggetto statico di questa classe, uno per thread: le richieste concorrenti non condividono table adapter e connessioni
        /// </summary>
        public static log2note l2n => _l2n ?? (_l2n = new log2note());
        /// <summary>
        /// A ThreadStatic field initializer would run for one thread only, hence the lazy getter.
        /// Each thread builds its own instance on first use and keeps it for later work on that
        /// thread, so no locking is needed.
        /// </summary>
        [ThreadStatic]
        private static log2note _l2n;

        /// <summary>
        /// Tabella eventi totale
        /// </summary>
        /// <returns></returns>
        public DS_logging.v_logRecordsDataTable tabLogEventi() {
            // Loads the whole view; the overloads below pass a filter to the adapter query
            // instead.
            return ta_vLogRec.GetData();
        }

        /// <summary>
        /// Tabella note totale
        /// </summary>
        /// <returns></returns>
        public DS_logging.v_logUtenteDataTable tabLogNote() {
            return ta_vLogUt.GetData();
        }

        /// <summary>
        /// Tabella eventi filtrata
        /// </summary>
        /// <param name="filtro">Stringa filtro</param>
        /// <returns></returns>
        public DS_logging.v_logRecordsDataTable tabLogEventi(string filtro) {
            return ta_vLogRec.getByFiltro(filtro);
        }

        /// <summary>
        /// Tabella note filtrata
        /// </summary>
        /// <param name="filtro">stringa filtro</param>
        /// <returns></returns>
        public DS_logging.v_logUtenteDataTable tabLogNote(string filtro) {
            return ta_vLogUt.getByFiltro(filtro);
        }

        /// <summary>
        /// Tabella eventi filtrata ulteriormente con select 2.0 secondo stringa where
        /// </summary>
        /// <param name="filtro">Stringa filtro</param>
        /// <param name="_where">Stringa where</param>
        /// <returns></returns>
        public DS_logging.v_logRecordsDataTable tabLogEventi(string filtro, string _where) {
            DS_logging.v_logRecordsDataTable tabLogEventi = new DS_logging.v_logRecordsDataTable();
            // _where is a DataTable expression applied in memory to the rows getByFiltro already
            // returned; an empty string keeps all rows. ImportRow copies each selected row into
            // the new table, since those rows belong to the fetched one.
            foreach (DS_logging.v_logRecordsRow nRow in ta_vLogRec.getByFiltro(filtro).Select(_where)) {
                tabLogEventi.ImportRow(nRow);
            }
            return tabLogEventi;
        }

        /// <summary>
        /// Tabella note filtrata ulteriormente con select 2.0 secondo stringa where
        /// </summary>
        /// <param name="filtro">stringa filtro</param>
        /// <param name="_where">Stringa where</param>
        /// <returns></returns>
        public DS_logging.v_logUtenteDataTable tabLogNote(string filtro, string _where) {
            DS_logging.v_logUtenteDataTable tabLogNote = new DS_logging.v_logUtenteDataTable();
            // Same two-step filtering as the events overload above.
            foreach (DS_logging.v_logUtenteRow nRow in ta_vLogUt.getByFiltro(filtro).Select(_where)) {
                tabLogNote.ImportRow(nRow);
            }
            return tabLogNote;
        }

        /// <summary>
        /// Tabella note filtrata
        /// </summary>
        /// <param name="filtro">stringa filtro</param>
        /// <returns></returns>
        public DS_logging.T_logUtenteDataTable tabLogUt(string filtro) {
            return taLogUt.getByFiltro(filtro);
        }

        /// <summary>
        /// Inserimento evento massivo
        /// </summary>
        /// <param name="_userEv">utente evento</param>
        /// <param name="_pagina">pagina evento</param>
        /// <param name="_valOrig">valore originale</param>
        /// <param name="_valNew">valore finale</param>
        /// <param name="_evento">tipo evento</param>
        /// <param name="_filtro">filtro</param>
        public void insEvento(string _userEv, string _pagina, string _valOrig, string _valNew, string _evento, string _filtro) {
            taLogRec.sp_insRecFull(_userEv, _pagina, _valOrig, _valNew, _evento, _filtro);
        }

        /// <summary>
        /// Inserimento nota massivo
        /// </summary>
        /// <param name="_userNota">utente nota</param>
        /// <param name="_nota">corpo nota</param>
        /// <param name="_val">valore</param>
        /// <param name="_filtro">filtro</param>
        public int insNota(string _userNota, string _nota, string _val, string _filtro) {
            int? idxNewNote = 0;
            // The stored procedure returns the new note's index through the ref parameter; if it
            // comes back null, .Value throws InvalidOperationException.
            taLogUt.sp_insLogUtFull(_userNota, _nota, _val, _filtro, ref idxNewNote);
            return idxNewNote.Value;
        }

        /// <summary>
        /// Associa un evento ad una nota
        /// </summary>
        /// <param name="idxRecord"></param>
        /// <param name="_idxNota"></param>
        public void associaEvento2Nota(int idxRecord, int _idxNota) {
            taLogRec.sp_setRec2nota(idxRecord, _idxNota);
        }

        /// <summary>
        /// Associa l'ultimo evento di un filtro con una nota
        /// </summary>
        /// <param name="filtro"></param>
        /// <param name="_idxNota"></param>
        public void associaLastEvento2Nota(string filtro, int _idxNota) {
            taLogRec.sp_setLastRec2nota(filtro, _idxNota);
        }

        /// <summary>
        /// cestina gli eventi di un utente
        /// </summary>
        /// <param name="_userEv"></param>
        public void cestinaEventiUser(string _userEv) {
            taLogRec.sp_cestinaLogRecUt(_userEv);
        }

        /// <summary>
        /// cestina gli eventi di un dato filtro
        /// </summary>
        /// <param name="_filtro"></param>
        public void cestinaEventiFiltro(string _filtro) {
            taLogRec.sp_cestinaLogRecFiltro(_filtro);
        }

        /// <summary>
        /// Cancella tutti gli eventi di un utente
        /// </summary>
        /// <param name="_userEv">utente</param>
        public void eliminaEventiDaUser(string _userEv) {
            taLogRec.sp_deleteLogUser(_userEv);
        }

        /// <summary>
        /// Cancella gli eventi fino alla data indicata
        /// </summary>
        /// <param name="_dataOra">Data limite</param>
        public void associaEvento2Nota(DateTime _dataOra) {
            // Although it shares the association method's name, this overload deletes events up to
            // _dataOra; the DateTime argument is what selects it.
            taLogRec.sp_deleteLogMaxData(_dataOra);
        }

        /// <summary>
        /// registra gli eventi accumulati in sessione
        /// </summary>
        /// <param name="_userEv">Utente</param>
        /// <param name="_pagina">Pagina</param>
        public void registraEventi(string _userEv, string _pagina) {
            // recupero se attivo o meno logEventi (procedimento direi un po' goffo...)
            bool evEn = memLayer.ML.BoolSessionObj("logEn");
            // Each session value is cleared right after reading, so a later call does not log the
            // same event twice. logEn is cleared even when it was false.
            memLayer.ML.emptySessionVal("logEn");
            // When logging is off, the pending event values are left in session untouched.
            if (evEn) {
                // leggo i valori
                string ev2log = memLayer.ML.StringSessionObj("ev2log");
                memLayer.ML.emptySessionVal("ev2log");
                string valOrig = memLayer.ML.StringSessionObj("valOrig");
                memLayer.ML.emptySessionVal("valOrig");
                string valNew = memLayer.ML.StringSessionObj("valNew");
                memLayer.ML.emptySessionVal("valNew");
                // The insert below goes through the calling thread's l2n instance, not necessarily
                // this object.
                string filtEv = memLayer.ML.StringSessionObj("filtEv");
                memLayer.ML.emptySessionVal("filtEv");
                // registro l'evento se attivo..
                l2n.insEvento(_userEv, _pagina, valOrig, valNew, ev2log, filtEv);
            }
        }
    }
}
