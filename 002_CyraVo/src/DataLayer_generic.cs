/*
 * Typed tables and adapters for languages and vocabulary entries, followed by adapter classes in
 * several other namespaces. None of those other adapters declares queries of its own. Some inherit
 * an adapter from DS_AuthTableAdapters, so the same queries can be reached under more than one
 * namespace; the others carry only TableAdapterBase.
 */
using System.Data;

namespace CyraVo
{
    /// <summary>
    /// dataset di lingue e vocabolario
    /// </summary>
    public class DataLayer_generic
    {
        public class LingueDataTable : TypedTable<LingueRow>
        {
            public LingueDataTable() : base("Lingue")
            {
                col<string>("Lingua");
            }
        }

        public class LingueRow : TypedRow
        {
            public LingueRow(DataRowBuilder rb) : base(rb) { }

            public string Lingua => str("Lingua");
        }

        public class VocabolarioDataTable : TypedTable<VocabolarioRow>
        {
            public VocabolarioDataTable() : base("Vocabolario")
            {
                col<string>("Lingua", "Lemma", "Traduzione");
            }
        }

        public class VocabolarioRow : TypedRow
        {
            public VocabolarioRow(DataRowBuilder rb) : base(rb) { }

            public string Lingua => str("Lingua");

            public string Lemma => str("Lemma");

            public string Traduzione => str("Traduzione");
        }
    }
}

namespace CyraVo.DataLayer_genericTableAdapters
{
    public class LingueTableAdapter : TableAdapterBase
    {
        public DataLayer_generic.LingueDataTable GetData()
        {
            // Selects only Lingua, which fills the table's single column exactly.
            return fill<DataLayer_generic.LingueDataTable>("SELECT Lingua FROM Lingue ORDER BY Lingua");
        }
    }

    public class VocabolarioTableAdapter : TableAdapterBase
    {
        public DataLayer_generic.VocabolarioDataTable GetData()
        {
            // Sorted by language and then lemma, so within one language cane comes before casa.
            return fill<DataLayer_generic.VocabolarioDataTable>("SELECT Lingua, Lemma, Traduzione FROM Vocabolario ORDER BY Lingua, Lemma");
        }

        public void Insert(string lingua, string lemma, string traduzione)
        {
            // Each call opens and closes the connection through esegui, and nothing here checks
            // whether the lemma already exists.
            esegui("INSERT INTO Vocabolario (Lingua, Lemma, Traduzione) VALUES (?, ?, ?)", lingua, lemma, traduzione);
        }
    }

    public class LogUpdateDbTableAdapter : TableAdapterBase { }
}

namespace CyraVo.DataLayer_AnagGenTableAdapters
{
    public class CDCTableAdapter : TableAdapterBase { }

    /// <summary>
    /// These subclasses add nothing, so any change to the DS_Auth adapters also changes them.
    /// </summary>
    public class DIRITTITableAdapter : DS_AuthTableAdapters.DIRITTITableAdapter { }

    public class FUNZIONETableAdapter : DS_AuthTableAdapters.FUNZIONETableAdapter { }

    public class LogUpdateDbTableAdapter : TableAdapterBase { }

    public class PermessiTableAdapter : DS_AuthTableAdapters.PermessiTableAdapter { }

    public class Permessi2FunzioneTableAdapter : DS_AuthTableAdapters.Permessi2FunzioneTableAdapter { }

    public class UserDataTableAdapter : TableAdapterBase { }

    public class UserDataExtTableAdapter : TableAdapterBase { }

    public class UTENTETableAdapter : TableAdapterBase { }
}

namespace CyraVo.DS_devicesTableAdapters
{
    /// <summary>
    /// Inherits Insert, getByDeviceSecret and updateIP unchanged from the DS_Auth device adapter.
    /// </summary>
    public class AnagDevicesTableAdapter : DS_AuthTableAdapters.AnagDevicesTableAdapter { }
}

namespace CyraVo.DS_BillingTableAdapters
{
    /// <summary>
    /// The billing adapters declare no queries and carry only the TableAdapterBase connection and
    /// helpers.
    /// </summary>
    public class clientiTableAdapter : TableAdapterBase { }

    public class CostiAssorbitiTableAdapter : TableAdapterBase { }

    public class DocumentiTableAdapter : TableAdapterBase { }

    public class RigheTableAdapter : TableAdapterBase { }

    public class ScadenzeTableAdapter : TableAdapterBase { }

    public class VATTableAdapter : TableAdapterBase { }
}
