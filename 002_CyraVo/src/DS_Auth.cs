/*
 * Typed tables and ODBC adapters for device enrollment and authorization: users, enrolled devices,
 * per-module rights, permissions and the permission-to-function map. Each table declares its
 * columns through TypedTable.col. Each row class exposes only some columns, mostly through str,
 * which turns DBNull into null. Adapters pass SQL with positional ? placeholders to
 * TableAdapterBase.fill or esegui, and each argument binds to the placeholder in the same
 * position. The SQL relies on PostgreSQL functions such as md5, random and now.
 */
using System;
using System.Data;

namespace CyraVo
{
    /// <summary>
    /// dataset del modulo Devices-Auth: utenti, dispositivi, diritti e permessi
    /// </summary>
    public class DS_Auth
    {
        /// <summary>
        /// Fill matches query columns to these by name, and any extra columns from SELECT * are
        /// added to the table at fill time.
        /// </summary>
        public class AnagDevicesDataTable : TypedTable<AnagDevicesRow>
        {
            public AnagDevicesDataTable() : base("AnagDevices")
            {
                col<int>("IdxDevice");
                col<string>("DeviceSecret", "USER_NAME", "DeviceName", "Description");
                col<DateTime>("dataIns", "lastAccess");
                col<string>("lastIPv4");
            }
        }

        public class AnagDevicesRow : TypedRow
        {
            public AnagDevicesRow(DataRowBuilder rb) : base(rb) { }

            /// <summary>
            /// Casts directly, so a DBNull IdxDevice throws InvalidCastException, unlike the
            /// str-based string properties.
            /// </summary>
            public int IdxDevice => (int)this["IdxDevice"];

            public string USER_NAME => str("USER_NAME");

            /// <summary>
            /// lo user agent del dispositivo
            /// </summary>
            public string Description => str("Description");

            /// <summary>
            /// updateIP writes this together with lastAccess and Description.
            /// </summary>
            public string lastIPv4 => str("lastIPv4");
        }

        /// <summary>
        /// reqAuthKeyReset fills newAuthKey and reqResetDate, while getByEmailAK matches against
        /// AuthKey.
        /// </summary>
        public class UtentiDataTable : TypedTable<UtentiRow>
        {
            public UtentiDataTable() : base("Utenti")
            {
                col<string>("email", "AuthKey");
                col<int>("numAuth");
                col<string>("CodGruppo", "cognome", "nome", "newAuthKey");
                col<DateTime>("reqResetDate");
            }
        }

        public class UtentiRow : TypedRow
        {
            public UtentiRow(DataRowBuilder rb) : base(rb) { }

            /// <summary>
            /// autenticazioni (enroll di dispositivi) rimaste all'utente
            /// </summary>
            public int numAuth => (int)this["numAuth"];

            /// <summary>
            /// lingua#gruppo
            /// </summary>
            public string CodGruppo => str("CodGruppo");

            public string cognome => str("cognome");

            public string nome => str("nome");
        }

        /// <summary>
        /// Each row pairs a USER_NAME and MODULO with one COD_FUNZIONE, so getByUserModulo returns
        /// one row per function code stored for that user and module.
        /// </summary>
        public class DIRITTIDataTable : TypedTable<DIRITTIRow>
        {
            public DIRITTIDataTable() : base("DIRITTI")
            {
                col<string>("USER_NAME", "MODULO", "COD_FUNZIONE");
            }
        }

        public class DIRITTIRow : TypedRow
        {
            public DIRITTIRow(DataRowBuilder rb) : base(rb) { }

            public string COD_FUNZIONE => str("COD_FUNZIONE");
        }

        /// <summary>
        /// GetData has no ORDER BY, so rows arrive in database order and GRUPPO and NUMERO must be
        /// used to sort them.
        /// </summary>
        public class PermessiDataTable : TypedTable<PermessiRow>
        {
            public PermessiDataTable() : base("Permessi")
            {
                col<string>("COD_PERMESSO", "NOME", "DESCRIZIONE", "URL", "GRUPPO");
                col<int>("NUMERO");
            }
        }

        /// <summary>
        /// NUMERO 0 è la testata del GRUPPO, gli altri le sue voci in ordine
        /// </summary>
        public class PermessiRow : TypedRow
        {
            public PermessiRow(DataRowBuilder rb) : base(rb) { }

            public string NOME => str("NOME");

            public string DESCRIZIONE => str("DESCRIZIONE");

            public string URL => str("URL");

            public string GRUPPO => str("GRUPPO");
        }

        /// <summary>
        /// COD_FUNZIONE is the same code carried by DIRITTI rows, so the two tables can be joined
        /// on it to reach COD_PERMESSO.
        /// </summary>
        public class Permessi2FunzioneDataTable : TypedTable<Permessi2FunzioneRow>
        {
            public Permessi2FunzioneDataTable() : base("Permessi2Funzione")
            {
                col<string>("COD_FUNZIONE", "COD_PERMESSO", "READWRITE");
            }
        }

        /// <summary>
        /// READWRITE "S" abilita la scrittura
        /// </summary>
        public class Permessi2FunzioneRow : TypedRow
        {
            public Permessi2FunzioneRow(DataRowBuilder rb) : base(rb) { }

            public string COD_PERMESSO => str("COD_PERMESSO");

            public string READWRITE => str("READWRITE");
        }
    }
}

namespace CyraVo.DS_AuthTableAdapters
{
    public class UtentiTableAdapter : TableAdapterBase
    {
        public DS_Auth.UtentiDataTable getByEmail(string email)
        {
            return fill<DS_Auth.UtentiDataTable>("SELECT * FROM Utenti WHERE email = ?", email);
        }

        public DS_Auth.UtentiDataTable getByEmailAK(string email, string authKey)
        {
            // An unknown email or a wrong key both give an empty table, so a Count of 0 means no
            // match and there is no null to check.
            return fill<DS_Auth.UtentiDataTable>("SELECT * FROM Utenti WHERE email = ? AND AuthKey = ?", email, authKey);
        }

        /// <summary>
        /// genera una nuova AuthKey per l'utente, in attesa di approvazione: quella in uso resta valida
        /// </summary>
        public void reqAuthKeyReset(string email)
        {
            // md5 of random()::text gives a 32-character hex key. AuthKey is not touched here. An
            // email that matches nothing updates no rows and raises no error.
            esegui("UPDATE Utenti SET newAuthKey = md5(random()::text), reqResetDate = now() WHERE email = ?", email);
        }

        /// <summary>
        /// consuma una delle autenticazioni dell'utente
        /// </summary>
        public void recordAuthKeyUse(string email)
        {
            // The SQL sets no floor: from numAuth 1, one call gives 0 and a second gives -1.
            esegui("UPDATE Utenti SET numAuth = numAuth - 1 WHERE email = ?", email);
        }
    }

    public class AnagDevicesTableAdapter : TableAdapterBase
    {
        public void Insert(string deviceSecret, string userName, string deviceName, string description, DateTime dataIns, DateTime lastAccess, string lastIPv4)
        {
            // Arguments bind to the seven placeholders strictly in order, so swapping two
            // arguments stores values in the wrong columns. comando turns a null argument into
            // DBNull.
            esegui("INSERT INTO AnagDevices (DeviceSecret, USER_NAME, DeviceName, Description, dataIns, lastAccess, lastIPv4) VALUES (?, ?, ?, ?, ?, ?, ?)",
                deviceSecret, userName, deviceName, description, dataIns, lastAccess, lastIPv4);
        }

        public DS_Auth.AnagDevicesDataTable getByDeviceSecret(string deviceSecret)
        {
            // An unknown secret gives an empty table, not null.
            return fill<DS_Auth.AnagDevicesDataTable>("SELECT * FROM AnagDevices WHERE DeviceSecret = ?", deviceSecret);
        }

        public void updateIP(int idxDevice, DateTime lastAccess, string lastIPv4, string userAgent)
        {
            // Placeholder order differs from the signature: lastAccess, lastIPv4 and userAgent
            // come first, and idxDevice comes last to match WHERE. userAgent overwrites
            // Description.
            esegui("UPDATE AnagDevices SET lastAccess = ?, lastIPv4 = ?, Description = ? WHERE IdxDevice = ?", lastAccess, lastIPv4, userAgent, idxDevice);
        }
    }

    public class DIRITTITableAdapter : TableAdapterBase
    {
        public DS_Auth.DIRITTIDataTable getByUserModulo(string userName, string modulo)
        {
            return fill<DS_Auth.DIRITTIDataTable>("SELECT * FROM DIRITTI WHERE USER_NAME = ? AND MODULO = ?", userName, modulo);
        }
    }

    /// <summary>
    /// Declares no queries; it carries only the connection and methods of TableAdapterBase and is
    /// the base of the same-named adapter in DataLayer_AnagGenTableAdapters.
    /// </summary>
    public class FUNZIONETableAdapter : TableAdapterBase { }

    public class PermessiTableAdapter : TableAdapterBase
    {
        public DS_Auth.PermessiDataTable GetData()
        {
            // Reads the whole table in one query with no filter.
            return fill<DS_Auth.PermessiDataTable>("SELECT * FROM Permessi");
        }
    }

    public class Permessi2FunzioneTableAdapter : TableAdapterBase
    {
        public DS_Auth.Permessi2FunzioneDataTable GetData()
        {
            return fill<DS_Auth.Permessi2FunzioneDataTable>("SELECT * FROM Permessi2Funzione");
        }
    }
}
