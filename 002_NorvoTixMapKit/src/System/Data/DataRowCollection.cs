using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace System.Data
{
    /// <summary>
    /// Rows added through Add(params) fill only ItemArray.
    /// </summary>
    public class DataRowCollection : Collection<DataRow>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataRowCollection()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(params object[] data)
        {
            var row = new DataRow();
            // The array passed in is kept as-is.
            row.ItemArray = data;
            base.Add(row);
        }
    }
}
