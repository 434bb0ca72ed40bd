using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using Npgsql;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Layer that reads features from a PostgreSQL database.
    /// </summary>
    /// <remarks>
    /// <para>This layer reads spatial data from a single table.</para>
    /// </remarks>
    public partial class PostgreSqlLayer : FeatureLayer
    {
        /// <summary>
        /// Creates a new instance of PostgreSqlLayer that reads from the "public" schema.
        /// </summary>
        /// <param name="connectionString">ADO.NET connection string that will be used to connect to the database. Use the
        /// CreateConnectionString method to create a valid connection string.</param>
        /// <param name="tableName">Name of the source table.</param>
        /// <param name="idColumn">Id column name of the source table. This column should contain unique values.</param>
        public PostgreSqlLayer(string connectionString, string tableName, string idColumn)
            : this(connectionString, "public", tableName, idColumn)
        { }

        /// <summary>
        /// Creates a new instance of PostgreSqlLayer whose geometry column and SRID are read from the database
        /// when it opens.
        /// </summary>
        /// <param name="connectionString">ADO.NET connection string that will be used to connect to the database. Use the
        /// CreateConnectionString method to create a valid connection string.</param>
        /// <param name="schemaName">Schema name of the source table.</param>
        /// <param name="tableName">Name of the source table.</param>
        /// <param name="idColumn">Id column name of the source table. This column should contain unique values.</param>
        public PostgreSqlLayer(string connectionString, string schemaName, string tableName, string idColumn)
            : this(connectionString, schemaName, tableName, idColumn, null, PostgreSqlSource.UnknownSrid)
        { }

        /// <summary>
        /// Creates a new instance of PostgreSqlLayer.
        /// </summary>
        /// <param name="connectionString">ADO.NET connection string that will be used to connect to the database. Use the
        /// CreateConnectionString method to create a valid connection string.</param>
        /// <param name="schemaName">Schema name of the source table.</param>
        /// <param name="tableName">Name of the source table.</param>
        /// <param name="idColumn">Id column name of the source table. This column should contain unique values.</param>
        /// <param name="geometryColumn">Name of the column that contains the spatial data.</param>
        /// <param name="srid">Spatial Reference Identifier (SRID) of the spatial data.</param>
        public PostgreSqlLayer(string connectionString, string schemaName, string tableName, string idColumn, string geometryColumn, int srid)
        {
            // The same object is stored in the typed field and in Source, so the properties below
            // can reach source-specific members without casting Source back each time.
            Source = (FeatureSource)(this._pgsqlSource = new PostgreSqlSource(connectionString, schemaName, tableName, idColumn, geometryColumn, srid));
        }

        /// <summary>
        /// The internal data source of this layer; the same object as the Source property.
        /// </summary>
        private PostgreSqlSource _pgsqlSource;

        /// <summary>
        /// Spatial Reference Identifier (SRID) of the spatial data.
        /// </summary>
        public int Srid
        {
            // The layer keeps no copy of its own; each property reads and writes the source
            // directly, so a value set here is the one the source uses.
            get { return _pgsqlSource.Srid; }
            set { _pgsqlSource.Srid = value; }
        }

        /// <summary>
        /// Gets or sets the schema name of the table that spatial data are read from.
        /// </summary>
        public string Schema
        {
            get { return _pgsqlSource.Schema; }
            set { _pgsqlSource.Schema = value; }
        }

        /// <summary>
        /// Gets or sets the name of the table that spatial data are read from.
        /// </summary>
        public string Table
        {
            get { return _pgsqlSource.Table; }
            set { _pgsqlSource.Table = value; }
        }

        /// <summary>
        /// Gets or sets the name of the column stores unique values (ID column).
        /// </summary>
        public string IdColumn
        {
            get { return _pgsqlSource.IdColumn; }
            set { _pgsqlSource.IdColumn = value; }
        }

        /// <summary>
        /// Gets or sets the name of the column stores spatial data.
        /// </summary>
        public string GeometryColumn
        {
            get { return _pgsqlSource.GeometryColumn; }
            set { _pgsqlSource.GeometryColumn = value; }
        }

        /// <summary>
        /// ADO.NET connection string that will be used to connect to the database.
        /// </summary>
        public string ConnectionString
        {
            get { return _pgsqlSource.ConnectionString; }
            // Changing this value replaces the string the source connects with; the layer itself
            // holds no connection.
            set { _pgsqlSource.ConnectionString = value; }
        }

        /// <summary>
        /// Gets or sets SQL command timeout value. Increase this value if you experience timeout errors.
        /// </summary>
        public int CommandTimeout
        {
            get { return _pgsqlSource.CommandTimeout; }
            // Passed straight to the source; no range check is made here, so any limit is the
            // source's.
            set { _pgsqlSource.CommandTimeout = value; }
        }

        /// <summary>
        /// Opens this layer and sets its dimension type from the geometry type of the data source.
        /// </summary>
        protected override void OpenCore()
        {
            // The base open runs first, so the geometry type is read only after the base layer's
            // opening work has finished.
            base.OpenCore();

            // Single and multi forms of a type share one dimension. For example, both Point and
            // MultiPoint give Point, because the count of parts does not change the
            // dimension.
            switch (_pgsqlSource.GeometryType)
            {
                case WellKnownType.Point:
                case WellKnownType.MultiPoint:
                    DimensionType = DimensionType.Point;
                    break;
                case WellKnownType.LineString:
                case WellKnownType.MultiLineString:
                    DimensionType = DimensionType.Linear;
                    break;
                case WellKnownType.Polygon:
                case WellKnownType.MultiPolygon:
                    DimensionType = DimensionType.Area;
                    break;
                // A collection may hold points, lines and polygons together, so no single
                // dimension applies to it.
                case WellKnownType.GeometryCollection:
                    DimensionType = DimensionType.Hybrid;
                    break;
                // Any geometry type not listed above gives Unknown rather than an error, so
                // opening still succeeds for such a table.
                default:
                    DimensionType = DimensionType.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Creates an ADO.NET connection string that will be used to connect to the database.
        /// </summary>
        /// <param name="server">Name of the server that data are going to be read from.</param>
        /// <param name="database">Name of the database that data are going to be read from.</param>
        /// <param name="userId">User id.</param>
        /// <param name="password">Password of the user.</param>
        /// <param name="timeout">Maximum time within which connection must be established. Default value is 1000.</param>
        /// <returns>ADO.NET connection string.</returns>
        public static string CreateConnectionString(string server, string database, string userId, string password, int timeout = 1000)
        {
            // The layer builds no string itself; it forwards every argument, including the default
            // timeout of 1000, so the result always matches what the source would build from the
            // same inputs.
            return PostgreSqlSource.CreateConnectionString(server, database, userId, password, timeout);
        }
    }
}
