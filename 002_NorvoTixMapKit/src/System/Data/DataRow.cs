using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Shared;

namespace System.Data
{
    /// <summary>
    /// Holds values in two separate places: the string list used by the indexers, and ItemArray.
    /// Neither one updates the other.
    /// </summary>
    public class DataRow : IKey
    {
        private Collection<string> data;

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
                // Returns the stored value equal to columnName, or null. It does not look up by
                // column.
                return this.data.FirstOrDefault(c => c == columnName);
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

        public object[] ItemArray { [MethodImpl(MethodImplOptions.NoInlining)] get => pItemArray; [MethodImpl(MethodImplOptions.NoInlining)] set => pItemArray = value; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetKey()
        {
            // Rows have no key.
            throw new NotSupportedException();
        }
    }
}
