using System.Data;

namespace CyraVo
{
    /// <summary>
    /// converte la tabella di un DataSet (es. deserializzato dalla sessione) nella DataTable tipizzata T
    /// </summary>
    public class DataSetAdapter<T> where T : DataTable, new()
    {
        public static T convert(DataSet ds)
        {
            T tab = new T();
            tab.Load(ds.Tables[0].CreateDataReader());
            return tab;
        }
    }
}
