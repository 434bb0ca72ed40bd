/*
 * Exposes a SQLite table as a feature layer by creating a SqliteSource and installing it as the
 * layer's Source. The connection and column properties read and write that same source object, so
 * setting them after construction changes what the layer queries.
 */
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    public class SqliteLayer : FeatureLayer
    {
        private SqliteSource _source;

        /// <summary>
        /// Uses "id" and "geometry" as the id and geometry column names.
        /// </summary>
        public SqliteLayer(string connectionString, string table)
            : this(connectionString, table, "id", "geometry")
        {
        }

        public SqliteLayer(string connectionString, string table, string idColumn, string geometryColumn)
        {
            // One object goes into both the base Source and the typed field, which the forwarding
            // properties use without a cast.
            this.Source = _source = new SqliteSource(connectionString, table, idColumn, geometryColumn);
        }

        public string ConnectionString
        {
            get { return _source.ConnectionString; }
            set { _source.ConnectionString = value; }
        }

        public string Table
        {
            get { return _source.Table; }
            set { _source.Table = value; }
        }

        public string IdColumn
        {
            get { return _source.IdColumn; }
            set { _source.IdColumn = value; }
        }

        public string GeometryColumn
        {
            get { return _source.GeometryColumn; }
            set { _source.GeometryColumn = value; }
        }

        public override DimensionType DimensionType
        {
            get { return base.DimensionType; }
            protected set { base.DimensionType = value; }
        }

        public static string CreateConnectionString(string sqliteFilePath,
            SqliteConnectionOptions options = SqliteConnectionOptions.None, int version = 3,
            string password = null, int maxPoolSize = 0)
        {
            // Arguments pass through unchanged, and SqliteSource builds the string.
            return SqliteSource.CreateConnectionString(sqliteFilePath, options, version, password, maxPoolSize);
        }
    }
}
