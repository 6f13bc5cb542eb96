/*
 * Builds six table adapters for the billing dataset and points all of them at one connection
 * string read through memLayer.ML.CRS. The adapters are exposed through the single static instance
 * man, so the constructor runs when the type is first used.
 */
using System.Web;
using CyraVo.DS_BillingTableAdapters;

namespace CyraVo
{
    /// <summary>
    /// interfaccia logica tra memory layer e logica di phsBilling
    /// </summary>
    public class BillingProxy
    {
        public clientiTableAdapter taClienti;
        public CostiAssorbitiTableAdapter taCostiAss;
        public DocumentiTableAdapter taDocs;
        public RigheTableAdapter taRows;
        public ScadenzeTableAdapter taScad;
        public VATTableAdapter taVAT;

        protected BillingProxy()
        {
            // The adapters must exist before their connections are set, because
            // setupConnectionString reads each field. Swapping these two calls would throw
            // NullReferenceException.
            avvioTableAdapters();
            setupConnectionString();
        }

        protected virtual void avvioTableAdapters()
        {
            // avvio table adapters
            taClienti = new clientiTableAdapter();
            taCostiAss = new CostiAssorbitiTableAdapter();
            taDocs = new DocumentiTableAdapter();
            taRows = new RigheTableAdapter();
            taScad = new ScadenzeTableAdapter();
            taVAT = new VATTableAdapter();
        }

        protected virtual void setupConnectionString()
        {
            // One string is read and assigned to all six adapters, so they all use the same
            // database.
            string cs = memLayer.ML.CRS("BilligConnectionString");
            taClienti.Connection.ConnectionString = cs;
            taCostiAss.Connection.ConnectionString = cs;
            taDocs.Connection.ConnectionString = cs;
            taRows.Connection.ConnectionString = cs;
            taScad.Connection.ConnectionString = cs;
            taVAT.Connection.ConnectionString = cs;
        }

        // PROPRIETA' + PATTERN
        public static BillingProxy man = new BillingProxy();
    }
}
