using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
	/// <summary>
	/// Represents helper files for CSV database file reading
	/// </summary>
	internal class CSVTable {
		/// <summary>
		/// The source table.
		/// </summary>
		internal DataTable DataTable;

		/// <summary>
		/// The table current row index.
		/// </summary>
		internal int CurrentIndex;

		/// <summary>
		/// Initializes a new instance of the <see cref="CSVTable" /> class.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public CSVTable() {
		}
	}
}
