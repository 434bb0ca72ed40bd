using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace System.Data
{
    /// <summary>
    /// Rows added through Add(params) get their values through ItemArray.
    /// </summary>
    public class DataRowCollection : Collection<DataRow>
    {
        // The table this collection was given to (DataTable.Rows); rows added through Add(params) take it.
        internal DataTable table;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataRowCollection()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(params object[] data)
        {
            var row = new DataRow();
            row.table = this.table;
            // The array passed in is kept as-is.
            row.ItemArray = data;
            base.Add(row);
        }
    }
}
