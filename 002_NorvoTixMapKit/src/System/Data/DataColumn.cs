/*
 * Describes a table column by its name, which can be changed after construction.
 */
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Shared;

namespace System.Data
{
    public class DataColumn : IKey
    {
        private string columnName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataColumn(string columnName)
        {
            this.columnName = columnName;
        }

        public string ColumnName { [MethodImpl(MethodImplOptions.NoInlining)] get => columnName; [MethodImpl(MethodImplOptions.NoInlining)] set => columnName = value; }

        /// <summary>
        /// The column's key under IKey is its current name, so renaming through ColumnName changes
        /// the key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetKey() => columnName;
    }
}
