using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Shared;

namespace System.Data
{
    /// <summary>
    /// Holds values in two separate places: the string list used by the indexers, and ItemArray.
    /// Setting ItemArray also sets the string list; the indexer setter changes only the string list.
    /// </summary>
    public class DataRow : IKey
    {
        private Collection<string> data;

        // The table whose columns the by-name indexer looks up; set by DataTable.NewRow and DataRowCollection.Add.
        internal DataTable table;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataRow()
        {
            data = new Collection<string>();
        }

        public string this[string columnName]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Returns the value of the table's column named columnName (ignoring case), or null when
                // the table has no such column.
                var columnIndex = this.table.Columns.IndexOf(columnName);
                return columnIndex < 0 ? null : this.data[columnIndex];
            }
        }

        public object this[int columnIndex]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.data[columnIndex];
            // Values are stored as their ToString() text. The index must already exist, and a null
            // value throws.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.data[columnIndex] = value.ToString();
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private object[] pItemArray;

        public object[] ItemArray { [MethodImpl(MethodImplOptions.NoInlining)] get => pItemArray; [MethodImpl(MethodImplOptions.NoInlining)] set { pItemArray = value; data = new Collection<string>(value.Select(v => v?.ToString()).ToList()); } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetKey()
        {
            // Rows have no key.
            throw new NotSupportedException();
        }
    }
}
