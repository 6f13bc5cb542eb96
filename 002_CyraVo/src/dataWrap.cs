/*
 * Builds one shared DataWrap (the static DW) that creates the typed table adapters for the
 * vocabulary, languages, registry, permissions and devices tables, points their connections at
 * strings read through memLayer.ML, and loads a translation dictionary. The constructor fixes the
 * order: create the base adapters, give them connections, create the specific adapters, give them
 * connections, then load the vocabulary. The connection steps dereference the adapters, so they
 * must follow creation. The vocabulary comes from the cache when present, otherwise from the
 * table, and is then cached. The protected virtual steps let a subclass replace adapter creation
 * and connection setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyraVo
{
    public class DataWrap
    {
        /// <summary>
        /// Singleton globale per accesso al dbHandler
        /// </summary>
        public static DataWrap DW = new DataWrap();

        #region indexer

        /// <summary>
        /// Keys are language and lemma in upper case joined by "#", values are the translations;
        /// null until setupVocabolario assigns it.
        /// </summary>
        public Dictionary<string, string> dictVocabolario;

        /// <summary>
        /// tabella dispositivi
        /// </summary>
        public DS_devicesTableAdapters.AnagDevicesTableAdapter taAnagDev;

        /// <summary>
        /// tabella CDC
        /// </summary>
        public DataLayer_AnagGenTableAdapters.CDCTableAdapter taCdc;

        /// <summary>
        /// tabella Diritti
        /// </summary>
        public DataLayer_AnagGenTableAdapters.DIRITTITableAdapter taDiritti;

        /// <summary>
        /// tabella Funzione
        /// </summary>
        public DataLayer_AnagGenTableAdapters.FUNZIONETableAdapter taFunzione;

        /// <summary>
        /// tabella lingue
        /// </summary>
        public DataLayer_genericTableAdapters.LingueTableAdapter taLingue;

        /// <summary>
        /// tabella log di aggiornamento del DB di anagrafe e permessi
        /// </summary>
        public DataLayer_AnagGenTableAdapters.LogUpdateDbTableAdapter taLogAna;

        /// <summary>
        /// tabella log di aggiornamento del DB del vocabolario
        /// </summary>
        public DataLayer_genericTableAdapters.LogUpdateDbTableAdapter taLogVoc;

        /// <summary>
        /// tabella Permessi
        /// </summary>
        public DataLayer_AnagGenTableAdapters.PermessiTableAdapter taPermessi;

        /// <summary>
        /// tabella Permessi2Funzione
        /// </summary>
        public DataLayer_AnagGenTableAdapters.Permessi2FunzioneTableAdapter taPermessi2Funzione;

        /// <summary>
        /// tabella UserData
        /// </summary>
        public DataLayer_AnagGenTableAdapters.UserDataTableAdapter taUserData;

        /// <summary>
        /// tabella UserDataExt
        /// </summary>
        public DataLayer_AnagGenTableAdapters.UserDataExtTableAdapter taUserDataExt;

        /// <summary>
        /// tabella Utente
        /// </summary>
        public DataLayer_AnagGenTableAdapters.UTENTETableAdapter taUtente;

        /// <summary>
        /// tabella vocabolario
        /// </summary>
        public DataLayer_genericTableAdapters.VocabolarioTableAdapter taVocabolario;

        #endregion indexer

        #region Constructor

        /// <summary>
        /// Each step relies on the previous ones, so reordering these calls leads to null adapters
        /// or adapters without a connection string.
        /// </summary>
        public DataWrap()
        {
            avvioTableAdaptersBase();
            setupConnectionStringBase();
            avvioTableAdaptersSpec();
            setupConnectionStringSpec();
            setupVocabolario();
        }

        #endregion Constructor

        #region Properties

        public DataLayer_generic.LingueDataTable lingue
        {
            get
            {
                // Queries the database on every read; the result is not kept.
                return taLingue.GetData();
            }
        }

        /// <summary>
        /// verifica numero di record vocabolario caricati (se non viene caricato vuol dire niente vocabolario
        /// </summary>
        public int numRecVoc
        {
            get
            {
                int numRec = 0;
                try
                {
                    // When the dictionary is null the exception is swallowed and 0 is returned.
                    numRec = dictVocabolario.Count;
                }
                catch { }
                return numRec;
            }
        }

        public bool vocabolarioOk
        {
            get
            {
                // True only when the dictionary exists and holds at least one entry.
                bool answ = false;
                try
                {
                    answ = dictVocabolario != null;
                    if (answ)
                    {
                        answ = dictVocabolario.Count > 0;
                    }
                }
                catch { }
                return answ;
            }
        }

        #endregion Properties

        #region adapter Create

        /// <summary>
        /// Fa il create degli adapters base
        /// </summary>
        protected virtual void avvioTableAdaptersBase()
        {
            taLingue = new CyraVo.DataLayer_genericTableAdapters.LingueTableAdapter();
            taVocabolario = new CyraVo.DataLayer_genericTableAdapters.VocabolarioTableAdapter();
            taLogVoc = new CyraVo.DataLayer_genericTableAdapters.LogUpdateDbTableAdapter();
        }

        /// <summary>
        /// Fa il create degli adapters specifiche dell'applicazione
        /// </summary>
        protected virtual void avvioTableAdaptersSpec()
        {
            taCdc = new CyraVo.DataLayer_AnagGenTableAdapters.CDCTableAdapter();
            taDiritti = new CyraVo.DataLayer_AnagGenTableAdapters.DIRITTITableAdapter();
            taPermessi = new CyraVo.DataLayer_AnagGenTableAdapters.PermessiTableAdapter();
            taFunzione = new CyraVo.DataLayer_AnagGenTableAdapters.FUNZIONETableAdapter();
            taPermessi2Funzione = new CyraVo.DataLayer_AnagGenTableAdapters.Permessi2FunzioneTableAdapter();
            taUtente = new CyraVo.DataLayer_AnagGenTableAdapters.UTENTETableAdapter();
            taUserData = new CyraVo.DataLayer_AnagGenTableAdapters.UserDataTableAdapter();
            taUserDataExt = new CyraVo.DataLayer_AnagGenTableAdapters.UserDataExtTableAdapter();
            taLogAna = new CyraVo.DataLayer_AnagGenTableAdapters.LogUpdateDbTableAdapter();
            taAnagDev = new CyraVo.DS_devicesTableAdapters.AnagDevicesTableAdapter();
        }

        #endregion adapter Create

        #region private helper

        /// <summary>
        /// Builds a fresh dictionary from every vocabulary row; e.g. Lingua "it", Lemma "Salva"
        /// gives key "IT#SALVA". Because keys are upper-cased, rows differing only in case, such as
        /// "it"/"casa" and "IT"/"Casa", produce the same key and Add throws ArgumentException.
        /// </summary>
        protected Dictionary<string, string> ricaricaDictVocabolario()
        {
            Dictionary<string, string> answ = new Dictionary<string, string>();
            if (taVocabolario == null)
            {
                // When this instance has no vocabulary adapter, the rows are read through the
                // shared DW instance's adapter instead.
                foreach (DataLayer_generic.VocabolarioRow Riga in DW.taVocabolario.GetData())
                {
                    answ.Add(Riga.Lingua.ToUpper() + "#" + Riga.Lemma.ToUpper(), Riga.Traduzione);
                }
            }
            else
            {
                foreach (DataLayer_generic.VocabolarioRow Riga in taVocabolario.GetData())
                {
                    answ.Add(Riga.Lingua.ToUpper() + "#" + Riga.Lemma.ToUpper(), Riga.Traduzione);
                }
            }

            return answ;
        }

        /// <summary>
        /// Setup connectionstring comuni a tutti i DBhandler
        /// </summary>
        protected virtual void setupConnectionStringBase()
        {
            // The three base adapters all share this one connection string from configuration.
            string strConn = memLayer.ML.confReadString("VocabolarioConnectionString");

            // Requires avvioTableAdaptersBase to have run first, since the adapters are
            // dereferenced here.
            taLingue.Connection.ConnectionString = strConn;
            taVocabolario.Connection.ConnectionString = strConn;
            taLogVoc.Connection.ConnectionString = strConn;
        }

        /// <summary>
        /// Setup connectionstring diversi per tutti gli altri DB handler
        /// </summary>
        protected virtual void setupConnectionStringSpec()
        {
            // carico dati connessione ANAGRAFE~UTENTI x tutte le tabelle esclusa la Permessi
            string strConn = memLayer.ML.confReadString("UtenteCdcConnectionString");

            // carico dati connessione PERMESSI
            string strConnPerm = memLayer.ML.confReadString("PermessiConnectionString");

            // con CDC / UtenteCDC
            taCdc.Connection.ConnectionString = strConn;
            // Registry and user tables, the log and the devices table use the UtenteCdc
            // connection; only the two permission tables below use the separate Permessi
            // connection.
            taDiritti.Connection.ConnectionString = strConn;
            taFunzione.Connection.ConnectionString = strConn;
            taUtente.Connection.ConnectionString = strConn;
            taUserData.Connection.ConnectionString = strConn;
            taUserDataExt.Connection.ConnectionString = strConn;
            taLogAna.Connection.ConnectionString = strConn;

            taAnagDev.Connection.ConnectionString = strConn;

            // con Permessi
            taPermessi.Connection.ConnectionString = strConnPerm;
            // Permessi2Funzione goes with Permessi on the permissions connection, not with
            // Funzione on the registry one.
            taPermessi2Funzione.Connection.ConnectionString = strConnPerm;
        }

        /// <summary>
        /// Setup per la parte del dizionario vocabolario
        /// </summary>
        protected void setupVocabolario()
        {
            // Only the cache key is checked; on a hit the table is not read at all, so database
            // changes stay invisible until the cache entry is removed.
            if (memLayer.ML.isInCacheObject("dictVocabolario"))
            {
                if (memLayer.ML.cacheOnRedis)
                {
                    // With Redis the cache holds a JSON string, so it is turned back into a
                    // dictionary here.
                    dictVocabolario = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(memLayer.ML.objCacheObj("dictVocabolario").ToString());
                }
                else
                {
                    // Without Redis the dictionary object itself is cached, so a cast suffices and
                    // this instance shares that object with the cache.
                    dictVocabolario = (Dictionary<string, string>)memLayer.ML.objCacheObj("dictVocabolario");
                }
            }
            else
            {
                // Cache miss: read from the table, then store it so later loads take the branch
                // above.
                dictVocabolario = ricaricaDictVocabolario();

                if (memLayer.ML.cacheOnRedis)
                {
                    // Serialised to JSON to match what the Redis read path above expects.
                    string datiSerializzati = Newtonsoft.Json.JsonConvert.SerializeObject(dictVocabolario);
                    memLayer.ML.setCacheVal("dictVocabolario", datiSerializzati, true);
                }
                else
                {
                    memLayer.ML.setCacheVal("dictVocabolario", dictVocabolario, true);
                }
            }

            // Logs how many entries were loaded.
            logger.lg.scriviLog(String.Format("Caricati {0} lemmi!", dictVocabolario.Count));
        }

        #endregion private helper

        #region metodi diversi

        /// <summary>
        /// Inserts one row per configured language with a placeholder translation: lemma "Salva"
        /// becomes "--Salva--" in every language. Neither dictVocabolario nor the cache is updated;
        /// resetVocabolario is needed before the new lemma can be looked up.
        /// </summary>
        public void creaNuovoLemmaVoc(string lemma)
        {
            foreach (DataLayer_generic.LingueRow Riga in taLingue.GetData())
            {
                taVocabolario.Insert(Riga.Lingua, lemma, String.Format("--{0}--", lemma));
            }
        }

        public void resetVocabolario()
        {
            // Removing the cache entry first makes setupVocabolario take the reload branch,
            // rereading the table and caching the result again.
            memLayer.ML.emptyCacheVal("dictVocabolario");

            setupVocabolario();
        }

        #endregion metodi diversi
    }
}
