/*
 * Holds a table's columns and adds lookup by name that ignores case.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace System.Data
{
    public class DataColumnCollection : Collection<DataColumn>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataColumnCollection()
        {
        }

        /// <summary>
        /// Returns the position of the first column whose name matches ordinally ignoring case, or
        /// -1; for columns Id and Name, IndexOf("NAME") gives 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int IndexOf(string column)
        {
            var index = -1;
            foreach (var dataColumn in this)
            {
                index++;
                if (dataColumn.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase))
                {
                    return index;
                }
            }

            return -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(string column)
        {
            return IndexOf(column) >= 0;
        }
    }
}
