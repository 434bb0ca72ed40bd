/*
 * Serves features from one SQLite table whose geometry column holds WKB blobs, with a companion
 * R-tree table keyed by the same id that holds each feature's minx, maxx, miny and maxy. Reads
 * build a DBHelper per query from ConnectionString and CommandTimeout. Bound queries join the
 * table to the R-tree and filter by box overlap, and the layer bound is read from the R-tree root
 * node blob. OpenCore loads the column list and requires the id and geometry columns to exist.
 * ApplyEditingCore works on one connection inside an explicit transaction: it adds columns, reads
 * the schema again, then inserts, removes and updates features, writing each R-tree row next to
 * its feature row and counting outcomes in one EditingResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using System.Threading;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    public class SqliteSource : FeatureSource
    {
        /// <summary>
        /// Holds the schema read by GetColumnsCore; OpenCore clears and replaces it on each open
        /// and checks the id and geometry names against it.
        /// </summary>
        private Collection<FeatureColumn> columns = new Collection<FeatureColumn>();

        /// <summary>
        /// Appends "key=value; " pairs and trims the final space. With path "a.db" and the defaults
        /// the result is "Data Source=a.db; Version=3;". With password "p" and maxPoolSize 10 it
        /// becomes "Data Source=a.db; Version=3; Password=p; Pooling=True;Max Pool Size=10;".
        /// Options are flags, so several can be combined, and None adds nothing. An empty password
        /// and a pool size of zero or less leave those keys out. Values are inserted as given,
        /// without quoting.
        /// </summary>
        public static string CreateConnectionString(string sqliteFilePath, SqliteConnectionOptions options = SqliteConnectionOptions.None, int version = 3, string password = null, int maxPoolSize = 0)
        {
            var builder = new StringBuilder(string.Format("Data Source={0}; Version={1}; ", sqliteFilePath, version));
            if (!string.IsNullOrEmpty(password))
            {
                builder.Append(string.Format("Password={0}; ", password));
            }
            if (maxPoolSize > 0)
            {
                builder.Append(string.Format("Pooling=True;Max Pool Size={0}; ", maxPoolSize));
            }
            if (options.HasFlag(SqliteConnectionOptions.UseUtf16))
            {
                builder.Append("UseUTF16Encoding=True; ");
            }
            if (options.HasFlag(SqliteConnectionOptions.LegacyFormat))
            {
                builder.Append("Legacy Format=True; ");
            }
            if (options.HasFlag(SqliteConnectionOptions.Readonly))
            {
                builder.Append("Read Only=True; ");
            }
            if (options.HasFlag(SqliteConnectionOptions.GuidAsText))
            {
                builder.Append("BinaryGUID=False; ");
            }
            return builder.ToString().Trim();
        }

        /// <summary>
        /// Uses "id" and "geometry", the same column names that Create writes into a new table.
        /// </summary>
        public SqliteSource(string connectionString, string table) : this(connectionString, table, "id", "geometry")
        {
        }

        /// <summary>
        /// Only stores the names and the connection string. Nothing touches the database until
        /// Open, which is where missing columns are detected.
        /// </summary>
        public SqliteSource(string connectionString, string table, string idColumn, string geometryColumn)
        {
            this.Table = table;
            this.IdColumn = idColumn;
            this.ConnectionString = connectionString;
            this.GeometryColumn = geometryColumn;            
        }

        /// <summary> 
        /// Sqlite connection string.
        /// </summary>
        public string ConnectionString { get; set; }
        
        /// <summary> 
        /// Table name to use in database.
        /// </summary>
        public string Table { get; set; }

        /// <summary> 
        /// Id column name that user declared to use.
        /// </summary>
        public string IdColumn { get; set; }        

        /// <summary> 
        /// Geometry column name that user declared to use.
        /// </summary>
        public string GeometryColumn { get; set; }

        /// <summary> 
        /// Command timeout.
        /// </summary>
        public int CommandTimeout { get; set; }

        /// <summary> 
        /// Gets editable types.
        /// </summary>
        /// <value> The editable types. </value>
        public override EditableTypes EditableTypes
        {
            // Column adding is the only schema change listed. ApplyEditingCore throws when the
            // transaction holds removed or updated columns.
            get { return EditableTypes.FeatureAdding | EditableTypes.FeatureRemoving | EditableTypes.FeatureUpdating | EditableTypes.ColumnAdding; }
        }

        /// <summary> 
        /// Index table name specified by user. 
        /// </summary>
        /// <value>
        /// The name of the index table.
        /// </value>
        public string IndexTable { get; set; }

        /// <summary> Open feature layer. </summary>
        protected override void OpenCore()
        {
            // The base open runs first, and then the schema is read through a helper built from
            // ConnectionString.
            base.OpenCore();
            // Clears the old collection object before the reference is replaced, so any caller
            // still holding the previous list sees it empty.
            this.columns.Clear();
            this.columns = this.GetColumnsCore();
            if (!this.columns.Any(c=> c.Name == this.IdColumn))
            {
                throw new InvalidOperationException(string.Format("Id column \"{0}\" cannot be found.", this.IdColumn));
            }
            if (!this.columns.Any(c => c.Name == this.GeometryColumn))
            {
                throw new InvalidOperationException(string.Format("Geometry column \"{0}\" cannot be found.", this.GeometryColumn));
            }                    
        }
        
        /// <summary> Get bound core. </summary>
        /// <returns> The bound core. </returns>
        protected override GeoBound GetBoundCore()
        {
            // Reads the CREATE statement of the index table to learn whether its coordinates are
            // stored as 32-bit integers or as floats, and then decodes the root node with the
            // matching reader.
            GeoBound bound = null;
            string indexTableString = this.GetIndexTableString();
            string sqlString = "select sql from sqlite_master where name = @name";
            using (DBHelper<SQLiteConnection, SQLiteCommand> tool = this.GetNewDbHelper(sqlString))
            {                
                tool.Command.Parameters.AddWithValue("@name", indexTableString);
                // If no object with that name exists, ExecuteScalar gives null and the Contains
                // call throws.
                bool is32BitRtree = ((string)tool.Command.ExecuteScalar()).Contains("rtree_i32");                
                // The same command is reused for the second query, so the @name parameter is
                // removed first.
                tool.Command.Parameters.Clear();
                // Node 1 is the root of SQLite's R-tree, so the union of its entries covers every
                // indexed feature.
                tool.Command.CommandText = string.Format("SELECT data FROM '{0}_node' WHERE nodeno = 1", indexTableString);                
                SqliteRtreeNode node = new SqliteRtreeNode((byte[])tool.Command.ExecuteScalar());
                bound = is32BitRtree ? node.GetBoundFromInt32() : node.GetBoundFromSingle();
            }
            return bound;
        }

        /// <summary> Get all features without column values. </summary>
        /// <returns> All features . </returns>
        protected override IEnumerable<Feature> GetFeaturesCore(IEnumerable<string> columns)
        {
            // A null column list counts as empty, and the id and geometry columns are always
            // added. With columns ["name","id"] and table t the query is "select name,id,geometry
            // from t".
            List<string> combineColumns = (columns ?? new string[0]).ToList();
            combineColumns.AddRange(new string[] { this.IdColumn, this.GeometryColumn });            
            string sqlString = string.Format("select {0} from {1}", string.Join(",", combineColumns.Distinct()), this.Table);            
            // This is an iterator, so the query runs only when the caller enumerates. The helper
            // and reader stay open until enumeration ends or the enumerator is disposed.
            using (DBHelper<SQLiteConnection, SQLiteCommand> tool = this.GetNewDbHelper(sqlString))
            {
                using (SQLiteDataReader dataReader = tool.Command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        Feature feature = this.ParseFeatureFromDataReader(dataReader);
                        if (feature != null)
                        {
                            yield return feature;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drawing passes its filter and cancellation source. A cancelled read returns the features
        /// collected so far instead of throwing.
        /// </summary>
        protected override Collection<Feature> GetFeaturesToDrawCore(GeoBound drawingBound, IEnumerable<string> columns, DrawingFilter drawingFilter, CancellationTokenSource cancellationTokenSource)
        {
            return this.GetFeaturesFilterByBound(drawingBound, true, columns, cancellationTokenSource, drawingFilter);
        }

        /// <summary> Get columns core. </summary>
        /// <returns> Columns core. </returns>
        protected override Collection<FeatureColumn> GetColumnsCore()
        {
            // A null connection makes GetColumnsCore build its own helper from ConnectionString.
            return this.GetColumnsCore(null);
        }

        // A given connection reads the schema as its open transaction sees it.
        private Collection<FeatureColumn> GetColumnsCore(SQLiteConnection connection)
        {
            Collection<FeatureColumn> columnNames = new Collection<FeatureColumn>();            
            string sqlString = string.Format(@"pragma table_info(""{0}"")", this.Table);
            using (DBHelper<SQLiteConnection, SQLiteCommand> tool = connection == null ? this.GetNewDbHelper(sqlString) : this.GetNewDbHelper(connection, sqlString))
            {
                using (SQLiteDataReader reader = tool.Command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        try
                        {
                            string columnName = reader["name"].ToString();
                            string dataType = reader["type"].ToString();
                            // The declared type is parsed ignoring case, so "integer" gives
                            // Integer. A type that is not an enum name, such as "VARCHAR(20)", or
                            // an empty declared type falls back to Text.
                            var type = SqliteDataType.Text;
                            var t = SqliteDataType.Text;
                            if (Enum.TryParse(dataType, true, out t))
                            {
                                type = t;
                            }
                            // Any exception while reading a row is swallowed, so that column is
                            // left out of the result and the rest are still read.
                            columnNames.Add(new SqliteFeatureColumn(columnName, type));
                        }
                        catch 
                        {                             
                        }
                    }
                }
            }            
            return columnNames;
        }

        public override Collection<UnifiedColumn> ConvertToUnifiedColumns(IEnumerable<FeatureColumn> featureColumns)
        {
            Collection<UnifiedColumn> unifiedColumns = new Collection<UnifiedColumn>();
            // Every column must be a SqliteFeatureColumn, or Cast throws InvalidCastException
            // during the loop. MaxLength is carried over unchanged.
            foreach (var column in featureColumns.Cast<SqliteFeatureColumn>())
            {
                var unifiedColumnType = ConvertDataTypeToUnified(column.DataType);
                var unifiedColumn = new UnifiedColumn(column.Name, unifiedColumnType, column.MaxLength);
                unifiedColumns.Add(unifiedColumn);
            }
            return unifiedColumns;
        }

        public override Collection<FeatureColumn> ConvertToFeatureColumns(IEnumerable<UnifiedColumn> unifiedColumns)
        {
            Collection<FeatureColumn> featureColumns = new Collection<FeatureColumn>();
            foreach (var column in unifiedColumns)
            {
                var sqliteDataType = ConvertDataTypeToSqlite(column.ColumnType);
                // No length is passed, so the SQLite column keeps only a name and a type.
                SqliteFeatureColumn featureColumn = new SqliteFeatureColumn(column.ColumnName, sqliteDataType);
                featureColumns.Add(featureColumn);
            }
            return featureColumns;
        }

        /// <summary>
        /// Every unified type other than Number and Binary is stored as Text.
        /// </summary>
        private static SqliteDataType ConvertDataTypeToSqlite(UnifiedColumnType dbType)
        {            
            switch (dbType)
            {
                case UnifiedColumnType.Number:
                    // Number maps to Real, and Real maps back to Number in
                    // ConvertDataTypeToUnified, so a round trip changes the stored SQLite type.
                    return SqliteDataType.Real;                    
                case UnifiedColumnType.Binary:
                    return SqliteDataType.Blob;
                default:
                    return SqliteDataType.Text;                    
            }
        }        

        /// <summary>
        /// Integer and Real both become Number. An Integer column converted here and then back
        /// through ConvertToFeatureColumns therefore comes out as Real.
        /// </summary>
        private static UnifiedColumnType ConvertDataTypeToUnified(SqliteDataType sqliteType)
        {
            switch (sqliteType)
            {
                case SqliteDataType.Integer:
                case SqliteDataType.Real:
                    return UnifiedColumnType.Number;
                case SqliteDataType.Blob:
                    return UnifiedColumnType.Binary;
                case SqliteDataType.Null:
                case SqliteDataType.Text:
                default:
                    return UnifiedColumnType.Text;
            }
        }

        /// <summary> Get features by ids except geometry. </summary>
        /// <param name="ids">The identifiers.</param>
        /// <returns> Features by ids. </returns>
        protected override IEnumerable<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> columns)
        {
            // Distinct applies only to the appended id and geometry pair, and columns must not be
            // null here, unlike in GetFeaturesCore.
            string columnString = string.Join(",", columns.Concat(new string[] { this.IdColumn, this.GeometryColumn }.Distinct()));
            // Each id becomes a single-quoted literal with quotes doubled, and a null id becomes
            // ''. The ids 5 and o'k give '5','o''k'.
            var idString = string.Join(",", ids.Select(id => string.Format(@"'{0}'", (id ?? string.Empty).Replace("'", "''"))));
            // With table t and id column id this yields "select name,id,geometry from t where id
            // in ('5','o''k')".
            string sqlString = string.Format("select {0} from {1} where {2} in ({3})", columnString, this.Table, this.IdColumn, idString);            
            using (DBHelper<SQLiteConnection, SQLiteCommand> tool = this.GetNewDbHelper(sqlString))
            {
                using (SQLiteDataReader dataReader = tool.Command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        Feature feature = this.ParseFeatureFromDataReader(dataReader);
                        if (feature != null)
                        {
                            yield return feature;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the features intersects with specified boundary.
        /// </summary>
        /// <param name="bound"></param>
        /// <returns></returns>
        protected override IEnumerable<Feature> GetFeaturesIntersectsBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            // Keeps features whose R-tree box overlaps the bound. A feature with no R-tree row
            // never matches.
            return this.GetFeaturesFilterByBound(bound, true, columns);
        }

        /// <summary>
        /// Gets the features outside with specified boundary.
        /// </summary>
        /// <param name="bound"></param>
        /// <returns></returns>
        protected override IEnumerable<Feature> GetFeaturesOutsideBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            // Uses "not in" on the same overlap set, so this also returns features that have no
            // R-tree row at all.
            return this.GetFeaturesFilterByBound(bound, false, columns);
        }

        private Collection<Feature> GetFeaturesFilterByBound(GeoBound bound, bool isIn, IEnumerable<string> columns, CancellationTokenSource cancellationTokenSource = null, DrawingFilter drawingFilter = null)
        {
            // The id is qualified with the table name because the joined index table has a column
            // with the same name, so a caller-requested id column is left to that qualified one.
            // Distinct keeps a caller-requested column from being selected twice.
            string getColumnString = string.Join(",", columns.Except(new[] { this.IdColumn }).Concat(new[] { string.Format("{0}.{1}", this.Table, this.IdColumn), this.GeometryColumn, "minx", "maxx", "miny", "maxy" }).Distinct());
            // Every R-tree query goes through this name, so the join, the subquery and the editing
            // commands all use the same index table.
            string indexTableString = this.GetIndexTableString();
            StringBuilder queryBuilder = new StringBuilder();
            // Besides the requested columns, the select list brings minx, maxx, miny and maxy from
            // the join. ParseFeatureFromDataReader stores these four in FieldValues like any other
            // column.
            queryBuilder.Append(string.Format("select {0} from {1} ", getColumnString, this.Table));
            queryBuilder.Append(string.Format("left join {0} on {1}.{2} = {3}.{4} ", indexTableString, this.Table, this.IdColumn, indexTableString, this.IdColumn));
            queryBuilder.Append(string.Format("where {0}.{1} ", this.Table, this.IdColumn));
            queryBuilder.Append(isIn ? "in " : "not in ");
            // The overlap test uses strict comparisons, so touching edges do not count. A box with
            // maxx 0 tested against a bound with MinX 0 fails "maxx > 0" and is left out.
            queryBuilder.Append(string.Format("(select {0} from {1} where minx < @boundMaxX and maxx > @boundMinX and miny < @boundMaxY and maxy > @boundMinY)",
                this.IdColumn, indexTableString));
            // The results are gathered into a list before returning, so the reader and helper are
            // closed before the caller sees any feature.
            Collection<Feature> features = new Collection<Feature>();
            using (DBHelper<SQLiteConnection, SQLiteCommand> tool = this.GetNewDbHelper(queryBuilder.ToString()))
            {
                tool.Command.Parameters.AddWithValue("@boundMaxX", bound.MaxX);
                tool.Command.Parameters.AddWithValue("@boundMinX", bound.MinX);
                tool.Command.Parameters.AddWithValue("@boundMaxY", bound.MaxY);
                tool.Command.Parameters.AddWithValue("@boundMinY", bound.MinY);
                using (SQLiteDataReader dataReader = tool.Command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // Cancellation is checked before each row is parsed. A request stops the
                        // loop and keeps whatever was already added.
                        if (cancellationTokenSource != null)
                        {
                            // cancel goto loop end.
                            if (cancellationTokenSource.IsCancellationRequested)
                            {
                                break;
                            }
                        }
                        Feature feature = this.ParseFeatureFromDataReader(dataReader, drawingFilter);
                        if (feature != null)
                        {
                            features.Add(feature);
                        }
                    }
                }
            }
            return features;
        }

        private Feature ParseFeatureFromDataReader(SQLiteDataReader dataReader, DrawingFilter drawingFilter = null)
        {
            // A NULL id reads as an empty string, because DBNull.ToString returns empty.
            var id = dataReader[IdColumn].ToString();
            var value = dataReader[GeometryColumn];
            // A NULL geometry gives a feature without geometry.
            Feature feature = new Feature(value == DBNull.Value ? null : Geometry.ParseWkb((byte[])value), id, (IDictionary<string, string>)null);
            // The filter sees the feature before any field values are copied, so it can judge only
            // the id and geometry. A null filter keeps every row, and any result other than
            // Include drops the row.
            var filterResult = drawingFilter?.Filter(feature);
            if (filterResult.HasValue && filterResult.Value != DrawingFilterResult.Include)
            {
                return null;
            }
            for (int i = 0; i < dataReader.FieldCount; i++)
            {
                var name = dataReader.GetName(i);
                // Names are compared ignoring case, so the id and geometry columns stay out of
                // FieldValues whatever their case in the result set.
                if (!name.Equals(this.IdColumn, StringComparison.OrdinalIgnoreCase)
                    && !name.Equals(this.GeometryColumn, StringComparison.OrdinalIgnoreCase))
                {
                    // A NULL field becomes an empty string rather than null, because GetValue
                    // returns DBNull.Value.
                    feature.FieldValues[name] = dataReader.GetValue(i)?.ToString();
                }
            }
            return feature;
        }

        private string GetIndexTableString()
        {
            // The name is derived from IndexTable, Table and GeometryColumn, so changing any of
            // these after Open points later queries at a different index table.
            return SqliteHelper.BuildIndexName(this.IndexTable, this.Table, this.GeometryColumn);
        }

        private DBHelper<SQLiteConnection, SQLiteCommand> GetNewDbHelper(string sqlString)
        {
            // Builds a helper from ConnectionString, while the overload below wraps an existing
            // connection so its work joins that connection's open transaction.
            return new DBHelper<SQLiteConnection, SQLiteCommand>(this.ConnectionString, sqlString, this.CommandTimeout);
        }

        private DBHelper<SQLiteConnection, SQLiteCommand> GetNewDbHelper(SQLiteConnection connection, string sqlString)
        {
            return new DBHelper<SQLiteConnection, SQLiteCommand>(connection, sqlString, this.CommandTimeout);
        }

        /// <summary> Create a new sqlite file. </summary>
        public static void CreateFile(string dbFilePath)
        {
            SQLiteConnection.CreateFile(dbFilePath);
        }

        /// <summary>
        /// Creates the table and then its R-tree on one helper with timeout 0, and then opens a
        /// source with "id" and "geometry" so OpenCore checks the new schema. Running it against a
        /// table name that already exists makes CREATE TABLE throw, and no source is returned.
        /// </summary>
        public static SqliteSource Create(string connectionString, string tableName, IEnumerable<SqliteFeatureColumn> columns, SqliteRTreeValueType rtreeValueType)
        {
            var createTableScript = GetCreateTableScript(tableName, columns);
            using (DBHelper<SQLiteConnection, SQLiteCommand> tool = new DBHelper<SQLiteConnection, SQLiteCommand>(connectionString, createTableScript, 0))
            {
                tool.Command.ExecuteNonQuery();
                tool.Command.CommandText = GetRtreeScript(tableName, rtreeValueType);
                tool.Command.ExecuteNonQuery();
            }
            SqliteSource source = new SqliteSource(connectionString, tableName, "id", "geometry");
            source.Open();
            return source;
        }

        private static string GetRtreeScript(string tableName, SqliteRTreeValueType valueType)
        {
            // Integer selects rtree_i32; GetBoundCore later finds that text in sqlite_master to
            // choose the 32-bit decoder.
            var rtreeType = valueType == SqliteRTreeValueType.Integer ? "rtree_i32" : "rtree";
            // The virtual table lists its columns as id, minx, maxx, miny, maxy in this order,
            // which the positional INSERT in InsertFeatures relies on.
            return string.Format("CREATE VIRTUAL TABLE idx_{0}_geometry USING {1}('id', 'minx', 'maxx', 'miny', 'maxy')", tableName, rtreeType);            
        }

        private static string GetCreateTableScript(string tableName, IEnumerable<SqliteFeatureColumn> columns)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // For table roads with one Text column "name" this builds "CREATE TABLE roads ('id'
            // INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,'geometry' BLOB, 'name' Text)". The type
            // is the enum name.
            stringBuilder.Append(string.Format(@"CREATE TABLE {0} ('id' INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT," +
                                               "'geometry' BLOB", tableName));
            // A null or empty column list gives a table with only id and geometry.
            if (columns != null && columns.Any())
            {
                stringBuilder.Append(", ");
                stringBuilder.Append(string.Join(", ", columns.Select(c => string.Format("'{0}' {1}", c.Name, c.DataType))));
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        protected override EditingResult ApplyEditingCore()
        {
            EditingResult result = new EditingResult();

            SqliteHelper.WithConnection(ConnectionString, connection =>
            {
                // The transaction is started by hand, so every statement below runs in it until
                // the COMMIT at the end.
                using (SQLiteCommand command = new SQLiteCommand("BEGIN TRANSACTION", connection))
                {
                    command.ExecuteNonQuery();
                }
                // Column additions run first, so the inserts and updates below can write the new
                // columns.
                this.UpdateTableSchema(connection, result);

                // This check runs after the added columns were altered in the open transaction,
                // and throwing here skips the COMMIT below.
                if (this.EditingTransaction.GetRemovedColumns().Count > 0 || this.EditingTransaction.GetUpdatedColumns().Count > 0)
                {
                    throw new NotImplementedException("SQLite supports a limited subset of ALTER TABLE. The ALTER TABLE command in SQLite allows the user to rename a table or to add a new column to an existing table. It is not possible to rename a column, remove a column, or add or remove constraints from a table. Refer this for detail. http://www.sqlite.org/lang_altertable.html"); 
                }

                // Columns are read again after the schema change on this connection, so newly added
                // columns take part in the inserts and updates.
                var columns = this.GetColumnsCore(connection);
                // Inserts run first, then removals, then updates. Per-item failures are caught
                // inside each helper, so the commit still runs and keeps every statement that
                // succeeded.
                this.InsertFeatures(connection, columns, result);
                this.RemoveFeatures(connection, result);
                this.UpdateFeatures(connection, columns, result);

                using (SQLiteCommand command = new SQLiteCommand("COMMIT TRANSACTION", connection))
                {
                    command.ExecuteNonQuery();
                }
            });

            return result;
        }

        private void UpdateTableSchema(SQLiteConnection connection, EditingResult result)
        {
            var addedColumns = this.EditingTransaction.GetAddedColumns();
            if (addedColumns.Count == 0)
            {
                return;
            }
            // The placeholders are replaced for each column. Column "pop" with type "REAL" on
            // table roads gives "alter table roads add column pop REAL". The name and type are
            // inserted as given.
            string sqlString = string.Format("alter table {0} add column [COLUMN_NAME] [COLUMN_TYPE]", this.Table);
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                // A timeout of zero or less leaves the command's default here, while the feature
                // commands assign CommandTimeout unconditionally.
                if (this.CommandTimeout > 0)
                {
                    command.CommandTimeout = this.CommandTimeout;
                }
                foreach (FeatureColumn column in addedColumns)
                {
                    try
                    {
                        var table = sqlString;
                        table = table.Replace("[COLUMN_NAME]", column.Name);
                        table = table.Replace("[COLUMN_TYPE]", column.DataType);
                        command.CommandText = table;
                        command.Prepare();
                        command.ExecuteNonQuery();
                        // Column additions count toward the same SuccessCount and FailureCount as
                        // the feature edits, and each failure is keyed by column name.
                        result.SuccessCount++;
                    }
                    catch (Exception ex)
                    {
                        result.FailureReasons.Add(column.Name, ex.Message);
                        result.FailureCount++;
                    }
                }
            }
        }

        private void UpdateFeatures(SQLiteConnection connection, Collection<FeatureColumn> columns, EditingResult result)
        {
            var updatedFeatures = this.EditingTransaction.GetUpdatedFeatures();
            if (updatedFeatures.Count == 0)
            {
                return;
            }            
            // The R-tree row is matched on the literal column "id", whatever IdColumn is set to.
            string updateRtreeTableSqlString = string.Format(
                @"UPDATE {0} SET minx = @minx, maxx = @maxx, miny = @miny, maxy = @maxy where id = @id", 
                this.GetIndexTableString());

            SQLiteCommand updateRtreeTableCommand = null;
            SQLiteCommand updateFeatureCommand = null;
            try
            {
                updateRtreeTableCommand = new SQLiteCommand(updateRtreeTableSqlString, connection);
                updateRtreeTableCommand.CommandTimeout = this.CommandTimeout;
                updateRtreeTableCommand.Parameters.Add("@id", DbType.Int64);
                updateRtreeTableCommand.Parameters.Add("@minx", DbType.Double);
                updateRtreeTableCommand.Parameters.Add("@maxx", DbType.Double);
                updateRtreeTableCommand.Parameters.Add("@miny", DbType.Double);
                updateRtreeTableCommand.Parameters.Add("@maxy", DbType.Double);
                updateRtreeTableCommand.Prepare();

                // Every schema column except id and geometry is rewritten, using a case-sensitive
                // Except. For columns id, geometry, name and pop the statement becomes "UPDATE t
                // SET geometry = @geometry , name = @name,pop = @pop WHERE id = @id".
                var updateColumns = columns.Select(c => c.Name).Except(new string[] { this.IdColumn, this.GeometryColumn }).ToArray();                    
                string sqlColumns = updateColumns.Length > 0 ? ", " + string.Join(",", updateColumns.Select(n => string.Format("{0} = @{1}", n, n))) : string.Empty;

                string updateFeatureSqlString = string.Format("UPDATE {0} SET {1} = @{2} {3} WHERE {4} = @{5}", 
                                                                this.Table, 
                                                                this.GeometryColumn,
                                                                this.GeometryColumn,
                                                                sqlColumns,
                                                                this.IdColumn,
                                                                this.IdColumn);                    
                updateFeatureCommand = new SQLiteCommand(updateFeatureSqlString, connection);                    
                // The id is bound as Int64, the geometry as binary, and every other column as
                // text.
                updateFeatureCommand.Parameters.Add(string.Format("@{0}", this.IdColumn), DbType.Int64);
                updateFeatureCommand.Parameters.Add(string.Format("@{0}", this.GeometryColumn), DbType.Binary);                                            
                foreach (string column in updateColumns)
                {
                    updateFeatureCommand.Parameters.Add(string.Format("@{0}", column), DbType.String);
                }                    
                updateFeatureCommand.CommandTimeout = this.CommandTimeout;

                // The feature row is written before its R-tree row. If the R-tree update throws,
                // the row change stays and is committed, while the feature is recorded as a
                // failure.
                foreach (Feature feature in updatedFeatures)
                {
                    // update feature.
                    try
                    {
                        updateFeatureCommand.Parameters[string.Format("@{0}", this.IdColumn)].Value = feature.Id;
                        // A feature with a null Geometry throws here and is recorded as a failure
                        // before any statement runs for it.
                        updateFeatureCommand.Parameters[string.Format("@{0}", this.GeometryColumn)].Value = feature.Geometry.ToWkb();
                        updateColumns.ForEach(c =>
                        {
                            // A field the feature lacks is written as an empty string, so the
                            // stored value is replaced rather than kept.
                            updateFeatureCommand.Parameters[string.Format("@{0}", c)].Value = feature.FieldValues.ContainsKey(c) ? feature.FieldValues[c] : string.Empty;
                        });
                        updateFeatureCommand.ExecuteNonQuery();

                        // The box is computed from the feature's current geometry. If no R-tree
                        // row has this id, the UPDATE changes nothing.
                        GeoBound bound = feature.GetBound();
                        updateRtreeTableCommand.Parameters["@id"].Value = feature.Id;
                        updateRtreeTableCommand.Parameters["@minx"].Value = bound.MinX;
                        updateRtreeTableCommand.Parameters["@maxx"].Value = bound.MaxX;
                        updateRtreeTableCommand.Parameters["@miny"].Value = bound.MinY;
                        updateRtreeTableCommand.Parameters["@maxy"].Value = bound.MaxY;
                        updateRtreeTableCommand.ExecuteNonQuery();
                        result.SuccessCount++;
                    }
                    catch (Exception ex)
                    {                            
                        result.FailureReasons.Add(feature.Id, ex.Message);
                        result.FailureCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures while the commands are being prepared. The message goes under a
                // fixed key, and FailureCount is not raised.
                result.FailureReasons["Update Features Error"] = ex.Message;
            }
            finally
            {
                // The null checks matter because preparation can fail before the second command
                // exists.
                updateRtreeTableCommand?.Dispose();
                updateFeatureCommand?.Dispose();
            }
        }

        private void RemoveFeatures(SQLiteConnection connection, EditingResult result)
        {
            SQLiteCommand removeFeatureCommand = null;
            SQLiteCommand removeRtreeIndexCommand = null;
            try
            {
                var removedFeatureIds = this.EditingTransaction.GetRemovedFeatureIds();
                if (removedFeatureIds.Count == 0)
                {
                    // Returning inside try still runs the finally block, where both commands are
                    // still null.
                    return;
                }
                string removeFeatureSqlString = string.Format(@"DELETE FROM {0} WHERE {1} = @id", this.Table, this.IdColumn);
                removeFeatureCommand = new SQLiteCommand(removeFeatureSqlString, connection);
                removeFeatureCommand.CommandTimeout = this.CommandTimeout;
                removeFeatureCommand.Parameters.Add(new SQLiteParameter("@id", DbType.Int64));
                removeFeatureCommand.Prepare();

                string removeRtreeIndexSql = string.Format("DELETE FROM {0} where id = @id", this.GetIndexTableString());
                removeRtreeIndexCommand = new SQLiteCommand(removeRtreeIndexSql, connection);
                removeRtreeIndexCommand.CommandTimeout = this.CommandTimeout;
                removeRtreeIndexCommand.Parameters.Add(new SQLiteParameter("@id", DbType.Int64));
                removeRtreeIndexCommand.Prepare();

                foreach (string idToRemove in removedFeatureIds)
                {
                    try
                    {
                        // remove feature.
                        removeFeatureCommand.Parameters[0].Value = idToRemove;
                        // The feature row is deleted before its R-tree row. If the second delete
                        // throws, the first one stays in the transaction and is committed.
                        removeFeatureCommand.ExecuteNonQuery();

                        // remove rtree index of feature.
                        removeRtreeIndexCommand.Parameters[0].Value = idToRemove;
                        removeRtreeIndexCommand.ExecuteNonQuery();
                        result.SuccessCount++;
                    }
                    catch (Exception ex)
                    {
                        result.FailureReasons[idToRemove] = ex.Message;
                        result.FailureCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                // A setup failure is stored under a fixed key without raising FailureCount.
                result.FailureReasons["Remove Features Error"] = ex.Message;
            }
            finally
            {
                removeFeatureCommand?.Dispose();
                removeRtreeIndexCommand?.Dispose();
            }
        }

        private void InsertFeatures(SQLiteConnection connection, IEnumerable<FeatureColumn> columns, EditingResult result)
        {
            var addedFeatures = this.EditingTransaction.GetAddedFeatures();
            if (addedFeatures.Count == 0)
            {
                return;
            }
            // The id column is left out of the insert, so the table's AUTOINCREMENT assigns it.
            string[] insertColumns = columns.Select(c => c.Name).Except(new string[] { this.IdColumn }).ToArray();            
            // Parameter names pass through ClearColumnName, so a column "road.type" binds as
            // @road_peroid_type. For columns id, geometry and name the statement is "insert into t
            // (geometry,name) values(@geometry,@name)".
            string[] insertParameters = columns.Select(c => "@" + ClearColumnName(c.Name)).Except(new string[] { "@" + this.IdColumn }).ToArray();            
            string sqlString = string.Format("insert into {0} ({1}) values({2})", this.Table, string.Join(",", insertColumns), string.Join(",", insertParameters));
            
            SQLiteCommand insertFeatureCommand = null;
            SQLiteCommand findLastInsertIdCommand = null;
            SQLiteCommand insertRtreeIndexCommmand = null;
            try
            {
                insertFeatureCommand = new SQLiteCommand(sqlString, connection);
                insertFeatureCommand.CommandTimeout = this.CommandTimeout;                    
                // Every parameter starts as text, and the geometry parameter is replaced per
                // feature with a binary one.
                insertParameters.ForEach(c => insertFeatureCommand.Parameters.Add(c, DbType.String));
                insertFeatureCommand.Prepare();

                // Reads back the id value of the row just inserted through last_insert_rowid on
                // this connection. The cast below requires that value to be an integer.
                findLastInsertIdCommand = new SQLiteCommand(string.Format("SELECT {0} from {1} where rowid in (SELECT last_insert_rowid())", this.IdColumn, this.Table), connection);
                findLastInsertIdCommand.CommandTimeout = this.CommandTimeout;
                findLastInsertIdCommand.Prepare();

                // Values are positional: id, then minx, maxx, miny, maxy, which is the column
                // order of the R-tree.
                string insertIndexTableSql = string.Format("INSERT INTO {0} VALUES(@id,@minx, @maxx,  @miny, @maxy)", this.GetIndexTableString());                    
                insertRtreeIndexCommmand = new SQLiteCommand(insertIndexTableSql, connection);
                insertRtreeIndexCommmand.CommandTimeout = this.CommandTimeout;
                insertRtreeIndexCommmand.Parameters.Add("@id", DbType.Int64);
                insertRtreeIndexCommmand.Parameters.Add("@minx", DbType.Double);
                insertRtreeIndexCommmand.Parameters.Add("@maxx", DbType.Double);
                insertRtreeIndexCommmand.Parameters.Add("@miny", DbType.Double);
                insertRtreeIndexCommmand.Parameters.Add("@maxy", DbType.Double);
                insertRtreeIndexCommmand.Prepare();

                foreach (Feature feature in addedFeatures)
                {
                    try
                    {                            
                        foreach (string columnName in insertColumns)
                        {
                            // The geometry column is matched ignoring case and bound as a fresh
                            // binary parameter sized to the WKB length. A null Geometry throws,
                            // and the feature is recorded as a failure.
                            if (columnName.Equals(this.GeometryColumn, StringComparison.OrdinalIgnoreCase))
                            {
                                var columnParameterName = "@" + ClearColumnName(this.GeometryColumn);                                    
                                var wkb = feature.Geometry.ToWkb();                                    
                                var columnParameter = new SQLiteParameter(columnParameterName, DbType.Binary, wkb.Length);
                                columnParameter.Value = wkb;
                                insertFeatureCommand.Parameters[columnParameterName] = columnParameter;
                            }
                            else if (feature.FieldValues.ContainsKey(columnName))
                            {
                                insertFeatureCommand.Parameters[string.Format("@{0}", ClearColumnName(columnName))].Value = "\\N".Equals(columnName, StringComparison.OrdinalIgnoreCase) ? string.Empty : feature.FieldValues[columnName];
                            }
                            else
                            {
                                // A field the feature lacks is inserted as an empty string, not
                                // NULL.
                                insertFeatureCommand.Parameters[string.Format("@{0}", ClearColumnName(columnName))].Value = string.Empty;
                            }
                        }
                        insertFeatureCommand.ExecuteNonQuery();
                        // The R-tree row is keyed by this new database id, not by feature.Id;
                        // feature.Id is used only as the failure key.
                        long lastInsertId = (long)findLastInsertIdCommand.ExecuteScalar();

                        GeoBound bound = feature.GetBound();
                        insertRtreeIndexCommmand.Parameters["@id"].Value = lastInsertId;
                        insertRtreeIndexCommmand.Parameters["@minx"].Value = bound.MinX;
                        insertRtreeIndexCommmand.Parameters["@maxx"].Value = bound.MaxX;
                        insertRtreeIndexCommmand.Parameters["@miny"].Value = bound.MinY;
                        insertRtreeIndexCommmand.Parameters["@maxy"].Value = bound.MaxY;                            
                        // If this insert throws, the feature row above stays and is committed
                        // without an index entry, so bound queries using "in" will not find it.
                        insertRtreeIndexCommmand.ExecuteNonQuery();
                        result.SuccessCount++;
                    }
                    catch (Exception ex)
                    {
                        result.FailureCount++;
                        result.FailureReasons[feature.Id] = ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                // Setup failures get a fixed key, and FailureCount is left unchanged.
                result.FailureReasons["Insert Features Error"] = ex.Message;
            }
            finally
            {
                insertFeatureCommand?.Dispose();
                findLastInsertIdCommand?.Dispose();
                insertRtreeIndexCommmand?.Dispose();
            }
        }

        private static string ClearColumnName(string s)
        {
            // Used only for parameter names; column names in the SQL keep their original text.
            // "a.b:c" becomes "a_peroid_b_colon_c".
            return s.Replace(":", "_colon_").Replace(".", "_peroid_");
        }

        /// <summary>
        /// Decodes one R-tree node blob into the union of its entry boxes.
        /// </summary>
        private class SqliteRtreeNode
        {
            public SqliteRtreeNode(byte[] blobValue)
            {
                this.value = blobValue;
            }

            /// <summary>
            /// This array is byte-reversed in place while the node is read, so the blob passed in
            /// is changed.
            /// </summary>
            private byte[] value;

            /// <summary>
            /// For rtree_i32 tables: each coordinate is read as a 32-bit integer and widened to
            /// double.
            /// </summary>
            public GeoBound GetBoundFromInt32()
            {
                return this.GetBoundofNode((buffer, offset) => BitConverter.ToInt32(buffer, offset));
            }

            /// <summary>
            /// For float R-trees: each coordinate is read as a 32-bit float and widened to double.
            /// </summary>
            public GeoBound GetBoundFromSingle()
            {
                return this.GetBoundofNode((buffer, offset) => BitConverter.ToSingle(buffer, offset));
            }

            private GeoBound GetBoundofNode(Func<byte[], int, double> readDataFunc)
            {
                // The entry count is in bytes 2 and 3, and its byte order is reversed before
                // BitConverter reads it.
                Array.Reverse(this.value, 2, 2);
                short count = BitConverter.ToInt16(this.value, 2);
                // A node with no entries gives an empty GeoBound.
                if (count == 0)
                {
                    return new GeoBound();
                }
                // Entries start at byte 4 and each takes 24 bytes, so with count 2 they span bytes
                // 4–27 and 28–51. The blob must hold 4 + 24 × count bytes, or BlockCopy throws.
                int i = 4;
                byte[] buffer = new byte[24];
                GeoBound fullbound = null;
                for (int j = 0; j < count; j++)
                {
                    Buffer.BlockCopy(value, i, buffer, 0, buffer.Length);
                    i += buffer.Length;
                    // Within an entry the first 8 bytes are skipped, and the four 4-byte
                    // coordinates at 8, 12, 16 and 20 are each reversed before reading.
                    Array.Reverse(buffer, 8, 4);
                    double minx = readDataFunc(buffer, 8);

                    Array.Reverse(buffer, 12, 4);
                    double maxx = readDataFunc(buffer, 12);

                    Array.Reverse(buffer, 16, 4);
                    double miny = readDataFunc(buffer, 16);

                    Array.Reverse(buffer, 20, 4);
                    double maxy = readDataFunc(buffer, 20);
                    // The node stores minx, maxx, miny, maxy, but the constructor takes minx,
                    // miny, maxx, maxy, hence the reordering.
                    GeoBound bound = new GeoBound(minx, miny, maxx, maxy);

                    if (fullbound == null)
                    {
                        fullbound = bound;
                    }
                    else
                    {
                        // Expands the first entry's bound object in place, so it ends up as the
                        // union of all entries.
                        fullbound.Expand(bound);
                    }
                }
                // A negative count skips the loop and also gives an empty bound.
                return fullbound ?? new GeoBound();
            }
        }
    }
}
