/*
 * Models a table as a column collection, a row collection and a locale; the constructor sets none
 * of them, so Columns and Rows stay null until assigned.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace System.Data
{
    public class DataTable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataColumnCollection columns;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataRowCollection rows;

        /// <summary>
        /// Row reads by column name go through this collection, so it must be set before such a
        /// read.
        /// </summary>
        public DataColumnCollection Columns { [MethodImpl(MethodImplOptions.NoInlining)] get => columns; [MethodImpl(MethodImplOptions.NoInlining)] set => columns = value; }

        // The rows added through the collection take this table, whose columns their by-name reads look up.
        public DataRowCollection Rows { [MethodImpl(MethodImplOptions.NoInlining)] get => rows; [MethodImpl(MethodImplOptions.NoInlining)] set { rows = value; if (rows != null) rows.table = this; } }

        /// <summary>
        /// Ties the new row to this table so its by-name indexer resolves against Columns; the row
        /// is not added to Rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal DataRow NewRow()
        {
            var row = new DataRow();
            row.table = this;
            return row;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CultureInfo pLocale;

        public CultureInfo Locale { [MethodImpl(MethodImplOptions.NoInlining)] get => pLocale; [MethodImpl(MethodImplOptions.NoInlining)] set => pLocale = value; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTable()
        {
        }
    }
}
