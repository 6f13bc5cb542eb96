using System;
using System.Data;
using System.Data.Odbc;

namespace CyraVo
{
    /// <summary>
    /// base dei table adapter: la connessione ODBC (PostgreSQL) e l'esecuzione delle query, con
    /// parametri posizionali (?); ogni adapter aggiunge solo le sue query
    /// </summary>
    public class TableAdapterBase
    {
        public OdbcConnection Connection { get; set; } = new OdbcConnection();

        protected OdbcCommand comando(string sql, object[] parametri)
        {
            OdbcCommand cmd = new OdbcCommand(sql, Connection);
            foreach (object p in parametri)
            {
                cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, p ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// righe della query nella tabella tipizzata T
        /// </summary>
        protected T fill<T>(string sql, params object[] parametri) where T : DataTable, new()
        {
            T tab = new T();
            using (OdbcDataAdapter da = new OdbcDataAdapter(comando(sql, parametri)))
            {
                da.Fill(tab);
            }
            return tab;
        }

        /// <summary>
        /// esegue il comando e ne restituisce il primo valore
        /// </summary>
        protected object esegui(string sql, params object[] parametri)
        {
            using (OdbcCommand cmd = comando(sql, parametri))
            {
                Connection.Open();
                try
                {
                    return cmd.ExecuteScalar();
                }
                finally
                {
                    Connection.Close();
                }
            }
        }
    }

    /// <summary>
    /// base delle DataTable tipizzate: enumerabile per righe TRow, e Select restituisce TRow[]
    /// </summary>
    public abstract class TypedTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        protected TypedTable(string nome)
        {
            TableName = nome;
        }

        protected void col<T>(params string[] nomi)
        {
            foreach (string nome in nomi)
            {
                Columns.Add(nome, typeof(T));
            }
        }

        public TRow this[int indice] => (TRow)Rows[indice];

        public int Count => Rows.Count;

        protected override Type GetRowType() => typeof(TRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => (DataRow)Activator.CreateInstance(typeof(TRow), builder);
    }

    /// <summary>
    /// base delle righe tipizzate
    /// </summary>
    public abstract class TypedRow : DataRow
    {
        protected TypedRow(DataRowBuilder builder) : base(builder)
        {
        }

        /// <summary>
        /// valore testo della colonna, null se DBNull
        /// </summary>
        protected string str(string colonna) => this[colonna] as string;
    }
}
