/*
 * Reads and edits features stored in a PostGIS table through Npgsql, building each SQL statement
 * as text with quoted identifiers and escaped literals. OpenCore must run first: it fills in a
 * missing geometry column, SRID and geometry type from the catalog, and the read and edit queries
 * depend on those values. Read queries fetch the geometry as WKB through st_asbinary and turn each
 * row into a Feature with ReadOneFeatureFromDataReader. Bound queries send the bound as a WKB
 * parameter and compare it with the && operator. Edits run one statement at a time on a shared
 * DBHelper and record each outcome in an EditingResult.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Npgsql;
using NpgsqlTypes;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;

#endregion

namespace NorvoTix.MapKit.Layers
{
    public partial class PostgreSqlSource : FeatureSource
    {
        /// <summary>
        /// Sentinel SRID. The four-argument constructor passes it, and OpenCore treats it as "not
        /// given" and looks the SRID up in geometry_columns.
        /// </summary>
        internal const int UnknownSrid = -9999;
        private int _srid;
        private string _schema;
        private string _table;
        private string _idColumn;
        private string _geometryColumn;
        private string _connectionString;

        #region 初始化

        /// <summary>
        /// Uses the "public" schema. The geometry column and SRID are then resolved by OpenCore.
        /// </summary>
        public PostgreSqlSource(string connectionString, string tableName, string idColumn)
            : this(connectionString, "public", tableName, idColumn)
        {
        }

        /// <summary>
        /// Leaves GeometryColumn null and Srid at UnknownSrid, so OpenCore queries both from the
        /// database.
        /// </summary>
        public PostgreSqlSource(string connectionString, string schemaName, string tableName, string idColumn)
            : this(connectionString, schemaName, tableName, idColumn, null, UnknownSrid)
        {
        }

        /// <summary>
        /// Stores the values as given; nothing is checked or queried until OpenCore runs.
        /// </summary>
        public PostgreSqlSource(string connectionString, string schemaName, string tableName, string idColumn, string geometryColumn, int srid)
        {
            ConnectionString = connectionString;
            Schema = schemaName;
            Table = tableName;
            IdColumn = idColumn;
            GeometryColumn = geometryColumn;
            Srid = srid;
        }

        #endregion 初始化

        #region 属性

        /// <summary>
        /// The value is written as an integer literal into every ST_GeomFromWKB call, so it must be
        /// the table's real SRID or the &amp;&amp; comparisons and writes will not match the
        /// column.
        /// </summary>
        public int Srid
        {
            get { return _srid; }
            set { _srid = value; }
        }

        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public string Table
        {
            get { return _table; }
            set { _table = value; }
        }

        public string IdColumn
        {
            get { return _idColumn; }
            set { _idColumn = value; }
        }

        public string GeometryColumn
        {
            get { return _geometryColumn; }
            set { _geometryColumn = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Passed to every DBHelper that CreateDbHelper creates, so it applies to each statement
        /// this class runs.
        /// </summary>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// When this is Unknown at open time, OpenCore reads the type from geometry_columns.
        /// </summary>
        public WellKnownType GeometryType { get; set; }

        #endregion 属性

        /// <summary>
        /// Builds "Server=..; DataBase=..; User ID=..; password=..; " and adds "timeout=N;" only
        /// for a positive timeout. For example, timeout 0 leaves the key out, and the default gives
        /// "timeout=1000;".
        /// </summary>
        public static string CreateConnectionString(string server, string database, string userId, string password,
            int timeout = 1000)
        {
            StringBuilder cnnBuilder = new StringBuilder();
            cnnBuilder.Append(string.Format("Server={0}; ", server));
            cnnBuilder.Append(string.Format("DataBase={0}; ", database));
            cnnBuilder.Append(string.Format("User ID={0}; ", userId));
            cnnBuilder.Append(string.Format("password={0}; ", password));
            if (timeout > 0)
            {
                cnnBuilder.Append(string.Format("timeout={0};", timeout));
            }

            return cnnBuilder.ToString();
        }

        #region 读取

        /// <summary>
        /// The order matters here. EnsureSourceInfoCorrect may set GeometryColumn, and
        /// EnusreGeometryTypeCorrect uses that value in its WHERE clause.
        /// </summary>
        protected override void OpenCore()
        {
            EnsureConnectionStringNotEmpty(ConnectionString);

            // The lookup runs if either value is missing, and it only overwrites the one that is
            // missing.
            if (string.IsNullOrEmpty(GeometryColumn) || Srid == UnknownSrid)
            {
                EnsureSourceInfoCorrect();
            }

            if (GeometryType == WellKnownType.Unknown)
            {
                GeometryType = EnusreGeometryTypeCorrect();
            }
        }

        /// <summary>
        /// Returns the table's columns. It tries a catalog query first and falls back to an empty
        /// ADO.NET fill when the catalog yields fewer than two columns.
        /// </summary>
        protected override Collection<FeatureColumn> GetColumnsCore()
        {
            string schemaStr = GetSchemaStr();

            var sql = string.Format(
                "select pg_attribute.attname, pg_type.typname, pg_attribute.attlen, column_def.character_maximum_length " +
                "from pg_attribute,pg_class,pg_type,pg_namespace,information_schema.columns column_def " +
                "where " +
                "pg_attribute.attrelid=pg_class.oid and " +
                "pg_class.relname='{0}' and " +
                "pg_attribute.atttypid=pg_type.oid and " +
                "pg_attribute.attnum>0 and " +
                "pg_attribute.attname=column_def.column_name and " +
                "column_def.table_name='{1}'", EscapeLiteral(Table), EscapeLiteral(Table));
            // Without a schema the catalog rows are matched by table name alone, so same-named
            // tables in other schemas also add rows.
            if (!string.IsNullOrEmpty(Schema))
            {
                sql +=
                    string.Format(
                        " and pg_class.relnamespace=pg_namespace.oid and pg_namespace.nspname='{0}' and column_def.table_schema='{1}'",
                        EscapeLiteral(Schema), EscapeLiteral(Schema));
            }

            // "where 1=0" returns no rows, but the result still carries every column's name and
            // type for the fallback fill.
            var query = string.Format("select * from {0} where 1=0;", schemaStr + AddQuotation(Table));
            var columns = new Collection<FeatureColumn>();

            // 优先从 pg_attribute 读取 type 和 length 的信息。
            // 如果没有查询到数据的话，则改用 ado 的方式获取备用。
            using (var dbObj = CreateDbHelper(sql))
            {
                using (var reader = dbObj.Command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name = reader[0].ToString();
                        string type = reader[1].ToString();
                        // attlen is the fixed byte size of the type. For a variable-length type
                        // such as varchar(50) it is -1, so character_maximum_length gives 50
                        // instead; for text that value is null, so -1 remains.
                        int len = Convert.ToInt32(reader[2], CultureInfo.InvariantCulture);
                        if (len == -1 && reader[3] != DBNull.Value) // -1表示变长
                        {
                            len = Convert.ToInt32(reader[3], CultureInfo.InvariantCulture);
                        }

                        var column = new FeatureColumn(name, type, len);
                        columns.Add(column);
                    }
                }

                // Fewer than two rows means the catalog did not yield even an id and a geometry
                // column. The same command object is reused with the fallback query text.
                if (columns.Count < 2) // (id,geometry)
                {
                    columns.Clear();
                    var dataTable = new DataTable { Locale = CultureInfo.InvariantCulture };
                    dbObj.Command.CommandText = query;
                    var npgsqlAdapter = new NpgsqlDataAdapter(dbObj.Command);
                    npgsqlAdapter.Fill(dataTable);
                    foreach (DataColumn dataColumn in dataTable.Columns)
                    {
                        string columnName = dataColumn.ColumnName;
                        // The configured geometry column is labelled "geometry". Every other
                        // column takes its .NET type name, for example "Int32" or "String".
                        string dataType = (columnName == GeometryColumn) ? "geometry" : dataColumn.DataType.Name;
                        int maxLength = dataColumn.MaxLength;
                        // Column names that differ only in case are added once.
                        if (!columns.Any(c => c.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase)))
                        {
                            var column = new FeatureColumn(columnName, dataType, maxLength);
                            columns.Add(column);
                        }
                    }

                    npgsqlAdapter.Dispose();
                    dataTable.Dispose();
                }
            }

            return columns;
        }

        /// <summary>
        /// ST_EXTENT aggregates the box of every geometry in the column, and st_asbinary returns it
        /// as WKB, which is parsed here to take its bound.
        /// </summary>
        protected override GeoBound GetBoundCore()
        {
            GeoBound bound = null;

            string schemaStr = GetSchemaStr();
            string sql = string.Format("SELECT st_asbinary(ST_EXTENT({0})) FROM {1}{2}", AddQuotation(GeometryColumn), schemaStr, AddQuotation(Table));

            using (var dbObj = CreateDbHelper(sql))
            {
                // ST_EXTENT yields null on an empty table or when all geometries are null; the
                // bound is then empty, as SqliteSource gives for a table with no indexed row.
                var extent = dbObj.Command.ExecuteScalar() as byte[];
                bound = extent == null ? new GeoBound() : Geometry.ParseWkb(extent).GetBound();
            }

            return bound;
        }

        /// <summary>
        /// Selects every row with the requested columns plus geometry and id. Rows whose geometry
        /// is null are dropped by ReadOneFeatureFromDataReader.
        /// </summary>
        protected override IEnumerable<Feature> GetFeaturesCore(IEnumerable<string> columns)
        {
            string schemaStr = GetSchemaStr();
            string query = string.Format("select {0} from {1}{2}", GetSelectColumnStr(columns), schemaStr, AddQuotation(Table));
            var features = new Collection<Feature>();

            using (var dbObj = CreateDbHelper(query))
            {
                var reader = dbObj.Command.ExecuteReader();
                while (reader.Read())
                {
                    Feature feature = ReadOneFeatureFromDataReader(reader, columns);
                    if (feature != null)
                    {
                        features.Add(feature);
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// A null or empty id list returns an empty collection without querying. Otherwise every id
        /// is sent as a quoted literal, e.g. ids 1 and O'Neil give in ('1','O''Neil').
        /// </summary>
        protected override IEnumerable<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> columns)
        {
            var features = new Collection<Feature>();

            if (ids == null || !ids.Any())
            {
                return features;
            }

            var queryBuilder = new StringBuilder();
            string schemaStr = GetSchemaStr();
            queryBuilder.Append(string.Format("select {0} from {1}{2} where ", GetSelectColumnStr(columns), schemaStr, AddQuotation(Table)));
            queryBuilder.Append(string.Format("{0} in ({1})", AddQuotation(IdColumn), string.Join(",", ids.Select(id => string.Format("'{0}'", EscapeLiteral(id))))));
            string query = queryBuilder.ToString();

            using (var dbObj = CreateDbHelper(query))
            {
                using (var reader = dbObj.Command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Feature feature = ReadOneFeatureFromDataReader(reader, columns);
                        if (feature != null)
                        {
                            features.Add(feature);
                        }
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// Drawing uses the intersecting branch and passes the filter and cancellation source
        /// through.
        /// </summary>
        protected override Collection<Feature> GetFeaturesToDrawCore(GeoBound drawingBound,
            IEnumerable<string> columns, DrawingFilter drawingFilter, CancellationTokenSource cancellationTokenSource)
        {
            return GetFeaturesCore(drawingBound, columns, true, drawingFilter, cancellationTokenSource);
        }

        protected override IEnumerable<Feature> GetFeaturesIntersectsBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            return GetFeaturesCore(bound, columns, true);
        }

        /// <summary>
        /// Same query as the intersecting case with the test negated, so it returns the rows whose
        /// geometry box does not overlap the bound.
        /// </summary>
        protected override IEnumerable<Feature> GetFeaturesOutsideBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            return GetFeaturesCore(bound, columns, false);
        }

        /// <summary>
        /// &amp;&amp; compares bounding boxes only, so a feature counts as intersecting when its
        /// box overlaps the bound, even if its shape does not.
        /// </summary>
        private Collection<Feature> GetFeaturesCore(GeoBound bound, IEnumerable<string> columns, bool contains, DrawingFilter drawingFilter = null, CancellationTokenSource cancellationTokenSource = null)
        {
            var features = new Collection<Feature>();

            string opStr = contains ? string.Empty : "not ";
            // Example: Srid 4326, GeometryColumn geom, contains false gives where not
            // (ST_GeomFromWKB(:geometry, 4326) && "geom").
            string boundWhereClause = string.Format("where {0}(ST_GeomFromWKB(:geometry, {1}) && {2})", opStr, Srid, AddQuotation(GeometryColumn));
            string schemaStr = GetSchemaStr();
            string query = "select " + GetSelectColumnStr(columns) + " from " + schemaStr + AddQuotation(Table) + " " + boundWhereClause ?? "";

            using (var dbObj = CreateDbHelper(query))
            {
                dbObj.Command.Parameters.Add("geometry", NpgsqlDbType.Bytea);
                // The bound travels as a bytea parameter, so it is never formatted into the SQL
                // text.
                dbObj.Command.Parameters["geometry"].Value = bound.ToWkb();
                using (var reader = dbObj.Command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Checked before each row. When cancellation is requested the loop stops
                        // without an exception, and the features read so far are returned.
                        if ((cancellationTokenSource != null) && (cancellationTokenSource.IsCancellationRequested))
                        {
                            break;
                        }

                        Feature feature = ReadOneFeatureFromDataReader(reader, columns);
                        if (feature == null)
                        {
                            continue;
                        }

                        // Features the drawing filter does not mark Include are left out, and only
                        // after the geometry has been read and parsed.
                        if ((drawingFilter != null) && (drawingFilter.Filter(feature) != DrawingFilterResult.Include))
                        {
                            continue;
                        }

                        features.Add(feature);
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// Builds one Feature from the current row by matching each field name against IdColumn and
        /// GeometryColumn, ignoring case. The id is stored both as the feature id and as an
        /// attribute, and other fields become strings. A DBNull value gives an empty string.
        /// </summary>
        private Feature ReadOneFeatureFromDataReader(NpgsqlDataReader reader, IEnumerable<string> columns)
        {
            string id = null;
            byte[] geometryBuffer = null;
            var attributes = new Dictionary<string, string>();
            columns = columns ?? new List<string>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var columnName = reader.GetName(i);
                if (columnName.Equals(IdColumn, StringComparison.CurrentCultureIgnoreCase))
                {
                    id = reader[i].ToString();
                    attributes[columnName] = id;
                }
                else if (columnName.Equals(GeometryColumn, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Geometry is taken only when the field's type name is bytea, which is what
                    // st_asbinary in GetSelectColumnStr produces. A null value leaves the buffer
                    // empty and drops the row.
                    if ((reader.GetDataTypeName(i).Equals(NpgsqlDbType.Bytea.ToString(), StringComparison.OrdinalIgnoreCase)) && (reader[i] != DBNull.Value))
                    {
                        geometryBuffer = (byte[])reader[i];
                    }
                }
                else
                {
                    attributes[columnName] = reader[i].ToString();
                }
            }

            if (geometryBuffer != null)
            {
                return new Feature(Geometry.ParseWkb(geometryBuffer), id, attributes);
            }

            // no geometry, can't be draw
            return null;
        }

        #endregion 读取

        #region 编辑

        /// <summary>
        /// Declares that both column changes and feature changes are accepted, which
        /// ApplyEditingCore carries out.
        /// </summary>
        public override EditableTypes EditableTypes
        {
            get { return EditableTypes.AllColumnChanges | EditableTypes.AllFeatureChanges; }
        }

        /// <summary>
        /// Column changes run before feature changes, so inserts and updates can write to columns
        /// added or renamed in the same transaction. One helper is shared, and each step sets its
        /// own command text and clears its parameters.
        /// </summary>
        protected override EditingResult ApplyEditingCore()
        {
            var result = new EditingResult();

            using (var dbObj = CreateDbHelper(string.Empty))
            {
                EditColumns(base.EditingTransaction.GetAddedColumns(), dbObj, result);
                RemoveColumns(base.EditingTransaction.GetRemovedColumns(), dbObj, result);
                UpdateColumns(base.EditingTransaction.GetUpdatedColumns(), dbObj, result);

                InsertFeatures(base.EditingTransaction.GetAddedFeatures(), dbObj, result);
                RemoveFeatures(base.EditingTransaction.GetRemovedFeatureIds(), dbObj, result);
                UpdateFeatures(base.EditingTransaction.GetUpdatedFeatures(), dbObj, result);
            }

            return result;
        }

        /// <summary>
        /// Renames come first, for entries whose key differs from the new name by ordinal
        /// comparison (a change of case alone counts), because the following type change addresses
        /// the column by its new name. A renamed column therefore adds two to SuccessCount.
        /// </summary>
        private void UpdateColumns(Dictionary<string, FeatureColumn> updatedColumns, DBHelper<NpgsqlConnection, NpgsqlCommand> dbObj, EditingResult editingResult)
        {
            if (updatedColumns.Count == 0)
            {
                return;
            }

            dbObj.Command.Parameters.Clear();
            string pType = string.Empty;
            var renamedColumns = updatedColumns.Where(kvp => !kvp.Key.Equals(kvp.Value.Name)).ToList();

            if (renamedColumns.Count > 0)
            {
                foreach (var renamedColumn in renamedColumns)
                {
                    pType = string.Format("alter table {0}{1} rename column {2} to {3}", GetSchemaStr(), AddQuotation(Table), AddQuotation(renamedColumn.Key), AddQuotation(renamedColumn.Value.Name));
                    dbObj.Command.CommandText = pType;
                    try
                    {
                        dbObj.Command.ExecuteNonQuery();
                        editingResult.SuccessCount++;
                    }
                    catch (Exception ex)
                    {
                        editingResult.FailureCount++;
                        editingResult.FailureReasons[string.Format("Rename-Column-{0}", renamedColumn)] = ex.Message;
                    }
                }
            }

            foreach (var updatedColumn in updatedColumns)
            {
                // Example: a column "name" of type "character varying" with MaxLength 40 gives
                // alter column "name" TYPE character varying(40).
                pType = string.Format("alter table {0}{1} alter column {2}", GetSchemaStr(), AddQuotation(Table), GetColumnDefinition(updatedColumn.Value, true));
                dbObj.Command.CommandText = pType;
                try
                {
                    dbObj.Command.ExecuteNonQuery();
                    editingResult.SuccessCount++;
                }
                catch (Exception ex)
                {
                    editingResult.FailureCount++;
                    editingResult.FailureReasons[string.Format("Update-Column-{0}", updatedColumn.Value.Name)] = ex.Message;
                }
            }
        }

        /// <summary>
        /// "if exists" lets dropping a column that is already gone count as a success.
        /// </summary>
        private void RemoveColumns(Collection<string> removedColumns, DBHelper<NpgsqlConnection, NpgsqlCommand> dbObj, EditingResult editingResult)
        {
            if (removedColumns.Count == 0)
            {
                return;
            }

            dbObj.Command.Parameters.Clear();
            foreach (var removedColumn in removedColumns)
            {
                var pNum = string.Format("alter table {0}{1} drop column if exists {2}", GetSchemaStr(), AddQuotation(Table), AddQuotation(removedColumn));
                dbObj.Command.CommandText = pNum;
                try
                {
                    dbObj.Command.ExecuteNonQuery();
                    editingResult.SuccessCount++;
                }
                catch (Exception ex)
                {
                    editingResult.FailureCount++;
                    editingResult.FailureReasons[string.Format("Remove-Column-{0}", removedColumn)] = ex.Message;
                }
            }
        }

        /// <summary>
        /// Adds each new column. "if not exists" means an existing name is left unchanged and still
        /// counts as a success; e.g. ("code", "character", 8) adds "code" character(8).
        /// </summary>
        private void EditColumns(Collection<FeatureColumn> addedColumns, DBHelper<NpgsqlConnection, NpgsqlCommand> dbObj, EditingResult editingResult)
        {
            if (addedColumns.Count == 0)
            {
                return;
            }

            dbObj.Command.Parameters.Clear();
            foreach (var addedColumn in addedColumns)
            {
                var num = string.Format("alter table {0}{1} add column if not exists {2}", GetSchemaStr(), AddQuotation(Table), GetColumnDefinition(addedColumn));
                dbObj.Command.CommandText = num;
                try
                {
                    dbObj.Command.ExecuteNonQuery();
                    editingResult.SuccessCount++;
                }
                catch (Exception ex)
                {
                    editingResult.FailureCount++;
                    editingResult.FailureReasons[string.Format("Add-Column-{0}", addedColumn.Name)] = ex.Message;
                }
            }
        }

        /// <summary>
        /// Each feature is updated with its own statement, so one failure is recorded under
        /// "Update-&lt;id&gt;" and the rest still run.
        /// </summary>
        private void UpdateFeatures(KeyedCollection<Feature> updatedFeatures, DBHelper<NpgsqlConnection, NpgsqlCommand> dbObj, EditingResult editingResult)
        {
            if (updatedFeatures.Count == 0)
            {
                return;
            }

            foreach (var updatedFeature in updatedFeatures)
            {
                try
                {
                    UpdateFeature(updatedFeature, dbObj);
                    editingResult.SuccessCount++;
                }
                catch (Exception ex)
                {
                    editingResult.FailureCount++;
                    editingResult.FailureReasons.Add("Update-" + updatedFeature.Id, ex.Message);
                }
            }
        }

        /// <summary>
        /// Deletes all ids in one statement. SuccessCount grows by the number of requested ids, not
        /// by the number of rows actually deleted.
        /// </summary>
        private void RemoveFeatures(Collection<string> removedFeatureIds, DBHelper<NpgsqlConnection, NpgsqlCommand> dbObj, EditingResult editingResult)
        {
            if (removedFeatureIds.Count == 0)
            {
                return;
            }

            var removeFeaturePattern = string.Format("delete from {0}{1} where {2} in ({3})", GetSchemaStr(), AddQuotation(Table), AddQuotation(IdColumn), string.Join(",", removedFeatureIds.Select(id => string.Format("'{0}'", EscapeLiteral(id)))));
            dbObj.Command.CommandText = removeFeaturePattern;
            dbObj.Command.Parameters.Clear();
            try
            {
                dbObj.Command.ExecuteNonQuery();
                editingResult.SuccessCount += removedFeatureIds.Count;
            }
            catch (Exception ex)
            {
                // The statement failed as a whole, so every requested id counts as a failure.
                editingResult.FailureCount += removedFeatureIds.Count;
                editingResult.FailureReasons["Remove-Features"] = ex.Message;
            }
        }

        /// <summary>
        /// An empty collection simply runs no statements. Each failed insert is recorded under
        /// "Add-&lt;id&gt;".
        /// </summary>
        private void InsertFeatures(KeyedCollection<Feature> addedFeatures, DBHelper<NpgsqlConnection, NpgsqlCommand> dbObj, EditingResult editingResult)
        {
            foreach (var addedFeature in addedFeatures)
            {
                try
                {
                    InsertFeature(addedFeature, dbObj);
                    editingResult.SuccessCount++;
                }
                catch (Exception ex)
                {
                    editingResult.FailureReasons.Add("Add-" + addedFeature.Id, ex.Message);
                    editingResult.FailureCount++;
                }
            }
        }

        /// <summary>
        /// Rewrites the geometry from feature.Geometry and then every field value, matching the row
        /// by id. Keys named "geometry" are skipped, and the id column takes its value from
        /// feature.Id.
        /// </summary>
        private void UpdateFeature(Feature feature, DBHelper<NpgsqlConnection, NpgsqlCommand> dbObj)
        {
            const string geometryParaName = "geometry";

            var updateStringParameters = new Collection<string>();
            var sb = new StringBuilder();
            string schemaStr = GetSchemaStr();
            sb.Append(string.Format("update {0}{1} set ", schemaStr, AddQuotation(Table)));
            sb.Append(string.Format("{0}=ST_GeomFromWKB(:{1},{2})", AddQuotation(GeometryColumn), geometryParaName, Srid));
            foreach (var key in feature.FieldValues.Keys)
            {
                if (key.Equals(geometryParaName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var fieldValue = (key.Equals(IdColumn, StringComparison.OrdinalIgnoreCase)) ? feature.Id : feature.FieldValues[key];
                //如果fieldvalue里面有分隔符，则转为sqlparamer的形式来处理
                if (fieldValue.Contains(","))
                {
                    updateStringParameters.Add(key);
                    sb.Append(string.Format(",{0}=:{1}", AddQuotation(key), key));
                }
                else
                {
                    sb.Append(string.Format(",{0}='{1}'", AddQuotation(key), EscapeLiteral(fieldValue)));
                }
            }

            // The row is found by comparing the id column with the id written as an escaped text
            // literal.
            sb.Append(string.Format(" where {0}='{1}'", AddQuotation(IdColumn), EscapeLiteral(feature.Id)));
            dbObj.Command.CommandText = sb.ToString();
            dbObj.Command.Parameters.Clear();
            dbObj.Command.Parameters.Add(geometryParaName, NpgsqlDbType.Bytea).Value = feature.Geometry.ToWkb();
            foreach (var tmpKey in updateStringParameters)
            {
                dbObj.Command.Parameters.Add(tmpKey, NpgsqlDbType.Varchar).Value = feature.FieldValues[tmpKey];
            }

            dbObj.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Lists the geometry column first, then every non-geometry key in dictionary order. Values
        /// with a comma become parameters. Other values are written as literals only when their key
        /// matches a table column, ignoring case.
        /// </summary>
        private void InsertFeature(Feature feature, DBHelper<NpgsqlConnection, NpgsqlCommand> dbObj)
        {
            const string geometryParaName = "geometry";
            // The column list is read again for every inserted feature, to learn which keys are table columns.
            Collection<FeatureColumn> columns = GetColumns();
            var sb = new StringBuilder();
            string schemaStr = GetSchemaStr();
            sb.Append(string.Format("insert into {0}{1} ({2}", schemaStr, AddQuotation(Table), AddQuotation(GeometryColumn)));

            // Uses the same case-insensitive test as the value loop below, so the geometry column
            // is never listed twice.
            string keys = string.Join(",", feature.FieldValues.Keys.Where(IsNotGeometryColumn).Select(k => AddQuotation(k)));
            sb.Append(keys.Any() ? "," + keys : string.Empty);
            sb.Append(") ");
            sb.Append(string.Format("values(ST_GeomFromWKB(:{0},{1})", geometryParaName, Srid));

            var updateStringParameters = new Collection<string>();
            foreach (var key in feature.FieldValues.Keys)
            {
                var columnName = key;
                if (columnName.Equals(GeometryColumn, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var fieldValue = (columnName.Equals(IdColumn, StringComparison.OrdinalIgnoreCase)) ? feature.Id : feature.FieldValues[columnName];
                // 如果fieldvalue里面有分隔符，则转为sqlparamer的形式来处理
                if (fieldValue.Contains(","))
                {
                    updateStringParameters.Add(columnName);
                    sb.Append(",:" + columnName);
                }
                else
                {
                    var column = columns.FirstOrDefault(c => c.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));
                    if (column != null)
                    {
                        sb.Append(string.Format(",'{0}'", EscapeLiteral(fieldValue)));
                    }

                }
            }

            sb.Append(");");
            dbObj.Command.CommandText = sb.ToString();
            dbObj.Command.Parameters.Clear();
            dbObj.Command.Parameters.Add(geometryParaName, NpgsqlDbType.Bytea);
            dbObj.Command.Parameters[geometryParaName].Value = feature.Geometry.ToWkb();
            foreach (var tmpKey in updateStringParameters)
            {
                dbObj.Command.Parameters.Add(tmpKey, NpgsqlDbType.Varchar);
                dbObj.Command.Parameters[tmpKey].Value = feature.FieldValues[tmpKey];
            }

            dbObj.Command.ExecuteNonQuery();
        }


        #endregion 编辑

        #region helper


        /// <summary>
        /// Fills only the missing values from the first geometry_columns row. A missing SRID has no
        /// fallback and throws. A missing column is searched for once more by its geometry type
        /// before throwing.
        /// </summary>
        private void EnsureSourceInfoCorrect()
        {
            // GeometryColumn需要检验
            var geometryCommandText = string.Format("select f_geometry_column,srid from geometry_columns where f_table_name='{0}'", EscapeLiteral(Table));
            if (!string.IsNullOrEmpty(Schema))
            {
                geometryCommandText += string.Format(" and f_table_schema = '{0}'", EscapeLiteral(Schema));
            }

            using (var dbObj = CreateDbHelper(geometryCommandText))
            {
                using (var reader = dbObj.Command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        if (string.IsNullOrEmpty(GeometryColumn))
                        {
                            GeometryColumn = reader[0].ToString();
                        }

                        if (Srid == UnknownSrid)
                        {
                            var sridInDb = UnknownSrid;
                            // A null or non-numeric srid leaves UnknownSrid in place, which leads
                            // to the exception just below.
                            if (int.TryParse(reader[1].ToString(), out sridInDb))
                            {
                                Srid = sridInDb;
                            }
                        }
                    }
                }

                if (Srid == UnknownSrid)
                {
                    throw new InvalidOperationException("Srid cannot be found or is invalid.");
                }

                // 再根据geometry_columns无法确定GeometryColumn的时候，使用geometry类型查询。
                if (string.IsNullOrEmpty(GeometryColumn))
                {
                    geometryCommandText = string.Format("select column_name from INFORMATION_SCHEMA.columns where table_name = '{0}' and udt_name = 'geometry'", EscapeLiteral(Table));
                    if (!string.IsNullOrEmpty(Schema))
                    {
                        geometryCommandText += string.Format(" and table_schema = '{0}' ", EscapeLiteral(Schema));
                    }

                    dbObj.Command.CommandText = geometryCommandText;
                    // ExecuteScalar takes the first matching column. When no column matches,
                    // Convert.ToString(null) gives an empty string, which triggers the exception
                    // below.
                    GeometryColumn = Convert.ToString(dbObj.Command.ExecuteScalar(), CultureInfo.InvariantCulture);
                }

                if (string.IsNullOrEmpty(GeometryColumn))
                {
                    throw new InvalidOperationException("GeometryColumn cannot be found.");
                }
            }
        }

        /// <summary>
        /// It returns Unknown when the type is missing or is not a WellKnownType name, for example
        /// "GEOMETRY" if the enum has no such member. OpenCore then tries again on the next open.
        /// </summary>
        private WellKnownType EnusreGeometryTypeCorrect()
        {
            // 从数据库中读取该图层的几何类型
            string cmdText = string.Format("SELECT type FROM geometry_columns WHERE f_table_schema = '{0}' AND f_table_name = '{1}' and f_geometry_column = '{2}'", EscapeLiteral(Schema), EscapeLiteral(Table), EscapeLiteral(GeometryColumn));
            // With a null Schema, EscapeLiteral returns null and the filter becomes f_table_schema
            // = '', so no row matches and Unknown comes back.
            using (var dbObj = CreateDbHelper(cmdText))
            {
                var geometryType = dbObj.Command.ExecuteScalar() as string;
                if (string.IsNullOrEmpty(geometryType))
                {
                    return WellKnownType.Unknown;
                }
                else
                {
                    var geometryTypeValue = WellKnownType.Unknown;
                    // The match ignores case, so a stored "POINT" maps to a member named Point if
                    // the enum has one.
                    if (Enum.TryParse(geometryType, true, out geometryTypeValue))
                    {
                        return geometryTypeValue;
                    }
                    else
                    {
                        return WellKnownType.Unknown;
                    }
                }
            }
        }

        /// <summary>
        /// Each call opens a fresh helper on ConnectionString. Every caller wraps it in using so it
        /// is disposed.
        /// </summary>
        private DBHelper<NpgsqlConnection, NpgsqlCommand> CreateDbHelper(string sql)
        {
            return new DBHelper<NpgsqlConnection, NpgsqlCommand>(ConnectionString, sql, CommandTimeout);
        }

        /// <summary>
        /// Always adds the geometry and id columns. Distinct is case-sensitive, so "ID" and "id"
        /// would both be selected. Example: ["name"] with geom and id gives
        /// "name",st_asbinary("geom") as "geom","id".
        /// </summary>
        private string GetSelectColumnStr(IEnumerable<string> columns)
        {
            if (columns == null)
            {
                columns = new string[0];
            }

            var columnList = columns.Concat(new[] { GeometryColumn, IdColumn }).Distinct().ToList();
            return string.Join(",", columnList.Select(AddQuotationForGeometryColumn));
        }

        private string AddQuotationForGeometryColumn(string columnName)
        {
            // This is an exact, case-sensitive match, unlike the case-insensitive comparisons in
            // ReadOneFeatureFromDataReader.
            if (columnName.Equals(GeometryColumn))
            {
                var quotedColumn = AddQuotation(GeometryColumn);
                // The alias keeps the column's own name so the reader can recognise it, and
                // st_asbinary yields the bytea that the reader requires.
                return string.Format("st_asbinary({0}) as {1}", quotedColumn, quotedColumn);
            }

            return AddQuotation(columnName);
        }

        /// <summary>
        /// Example: Schema gis gives "gis".; with an empty schema the name stays unqualified and
        /// PostgreSQL's search_path decides the table.
        /// </summary>
        private string GetSchemaStr()
        {
            if (!string.IsNullOrEmpty(Schema))
            {
                return AddQuotation(Schema) + ".";
            }

            return string.Empty;
        }

        private static void EnsureConnectionStringNotEmpty(string cnn)
        {
            if (string.IsNullOrEmpty(cnn))
            {
                throw new InvalidOperationException("Connection string is empty.");
            }
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any inner quote, e.g. my"col becomes
        /// "my""col"; null becomes "". Quoted names are case-sensitive in PostgreSQL.
        /// </summary>
        private static string AddQuotation(string item)
        {
            return string.Format("\"{0}\"", (item ?? string.Empty).Replace("\"", "\"\""));
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside '...'. A null is returned as null,
        /// which string.Format renders as empty text.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion helper

        #region SQL Translate

        /// <summary>
        /// A length is appended only for types beginning with CHARACTER in any case, e.g.
        /// "character varying" becomes character varying(40); "varchar" gets no length. alter adds
        /// TYPE for ALTER COLUMN syntax.
        /// </summary>
        private static string GetColumnDefinition(FeatureColumn fieldInfo, bool alter = false)
        {
            var pType = fieldInfo.DataType;
            if (fieldInfo.DataType.ToUpperInvariant().StartsWith("CHARACTER"))
            {
                pType += string.Format("({0})", fieldInfo.MaxLength);
            }

            string operatorString = alter ? " TYPE" : string.Empty;
            return string.Format("{0}{1} {2}", AddQuotation(fieldInfo.Name), operatorString, pType);
        }

        /// <summary>
        /// Used as the Where predicate in InsertFeature to keep the geometry column out of the key
        /// list.
        /// </summary>
        private bool IsNotGeometryColumn(string columnName)
        {
            return !columnName.Equals(GeometryColumn, StringComparison.OrdinalIgnoreCase);
        }

        #endregion SQL Translate
    }
}
