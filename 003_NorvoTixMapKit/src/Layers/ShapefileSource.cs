/*
 * Exposes a shapefile on disk as an editable feature source: geometry comes from the .shp through
 * Shapefile, attributes from the matching .dbf through DbfFile, and spatial lookups from an R-tree
 * in .rdx/.rds files beside it, with an optional .prj giving the source projection. OpenCore
 * creates the shapefile and dbf objects and CloseCore releases them, so most members need the
 * source open first. Features carry 1-based record numbers as string ids, and attribute row id - 1
 * holds each feature's fields. Pending edits are written by ApplyEditingCore: column changes
 * first, then added, removed and updated features, then both files are flushed. The class is also
 * its own single-cursor enumerator over all records.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a shape file source.
    /// </summary>
    /// <summary>
    /// 矢量数据文件数据源
    /// </summary>
    public class ShapefileSource : FeatureSource, ISpatialIndexBuildable, IEnumerator<Feature>, IEnumerable<Feature>
    {
        #region Private Fields

        /// <summary>
        /// The _dbf file.
        /// </summary>
        /// <summary>
        /// 属性文件(dbf)
        /// </summary>
        [NonSerialized]
        private DbfFile dbfFile;

        /// <summary>
        /// The _encoding.
        /// </summary>
        /// <summary>
        /// 编码
        /// </summary>
        private Encoding encoding;

        /// <summary>
        /// The _shape file.
        /// </summary>
        /// <summary>
        /// 矢量数据文件(shp)
        /// </summary>
        [NonSerialized]
        private Shapefile shapefile;

        /// <summary>
        /// The _file path.
        /// </summary>
        /// <summary>
        /// 文件路径
        /// </summary>
        private string filePath;

        /// <summary>
        /// The _shapefile type.
        /// </summary>
        /// <summary>
        /// 矢量类型
        /// </summary>
        private ShapefileType shapefileType;

        /// <summary>
        /// The _file access.
        /// </summary>
        /// <summary>
        /// 文件访问方式
        /// </summary>
        private FileAccess fileAccess;

        /// <summary>
        /// The _r tree index.
        /// </summary>
        /// <summary>
        /// 空间索引文件(rdx)
        /// </summary>
        private RtreeIndex rtreeIndex;

        // for IEnumerator<Feature>
        /// <summary>
        /// 得到下一个要素
        /// </summary>
        private int recordIndexForEnumerator;
        /// <summary>
        /// Number of records captured by Reset; MoveNext stops once the cursor passes it.
        /// </summary>
        private int recordCountForEnumerator;
        /// <summary>
        /// Names of every column, captured by Reset, so each enumerated feature carries all
        /// attribute values.
        /// </summary>
        private string[] recordColumnsForEnumerator;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// A source with no file yet; a feature layer creates its source this way before loading
        /// its state, which brings the path.
        /// </summary>
        public ShapefileSource()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="T:NorvoTix.MapKit.Layers.ShapeFileSource"/> with a file path.
        /// </summary>
        /// <param name="filePath">File path.</param>
        public ShapefileSource(string filePath)
            : this(filePath, FileAccess.Read)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="T:NorvoTix.MapKit.Layers.ShapeFileSource"/> with a file path and <see cref="T:System.IO.FileAccess">FileAccess</see>.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="fileAccess">The file access mode.</param>
        public ShapefileSource(string filePath, FileAccess fileAccess)
        {
            // NullShape means the type has not been read yet; GetShapefileType fills it in lazily.
            shapefileType = ShapefileType.NullShape;
            this.fileAccess = fileAccess;
            this.filePath = filePath;
            // The base Index and the private field point to the same index object, stored beside
            // the shapefile, e.g. "roads.shp" gives "roads.rdx". With a null path,
            // Path.ChangeExtension returns null, so the index has no path until FilePath is set.
            Index = rtreeIndex = new RtreeIndex(Path.ChangeExtension(filePath, ".rdx"), fileAccess);
        }

        #endregion Public Constructors

        #region Public Events

        /// <summary>
        /// The building spatial index progress changed.
        /// </summary>
        /// <summary>
        /// 建立空间索引过程中发生改变时触发
        /// </summary>
        public event EventHandler<BuildingSpatialIndexProgressChangedEventArgs> BuildingSpatialIndexProgressChanged
        {
            // Handlers are attached straight to the R-tree index, so progress is reported by the
            // index itself while it builds.
            add { rtreeIndex.BuildingSpatialIndexProgressChanged += value; }

            remove { rtreeIndex.BuildingSpatialIndexProgressChanged -= value; }
        }

        #endregion Public Events

        #region Public Properties

        /// <inheritdoc/>
        public override EditableTypes EditableTypes
        {
            // Adding, removing and updating features, and column changes, are all allowed; they
            // are written to disk by ApplyEditingCore.
            get { return EditableTypes.All; }
        }

        /// <summary>
        /// Gets or sets file access mode.
        /// </summary>
        public FileAccess FileAccess
        {
            get
            {
                return fileAccess;
            }

            set
            {
                // Setting the same value returns early and leaves the index untouched.
                if (fileAccess == value)
                {
                    return;
                }

                fileAccess = value;
                // The index is kept on the same access mode so that edits to the shapefile can
                // also update the index.
                rtreeIndex.FileAccess = value;
            }
        }

        /// <summary>
        /// Gets or sets file path.
        /// </summary>
        public string FilePath
        {
            get
            {
                return filePath;
            }

            set
            {
                // Setting the same path returns early and leaves the index path as it is.
                if (filePath == value)
                {
                    return;
                }

                filePath = value;
                // The index path follows the shapefile path, with only the extension changed.
                rtreeIndex.FilePath = Path.ChangeExtension(value, ".rdx");
            }
        }

        /// <summary>
        /// Gets or sets encoding.
        /// </summary>
        public Encoding Encoding
        {
            get { return encoding; }

            set { encoding = value; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Gets shape file type.
        /// </summary>
        /// <returns>Shape file type.</returns>
        public ShapefileType GetShapefileType()
        {
            // The shapefile object exists only after OpenCore, so it is opened before it is
            // queried.
            Open();

            // The type is read from the file once per open; CloseCore resets it to NullShape so a
            // reopened file is read again.
            if (shapefileType == ShapefileType.NullShape)
            {
                shapefileType = shapefile.GetShapefileType();
            }

            return shapefileType;
        }

        #endregion Public Methods

        #region Protected Methods

        /// <inheritdoc/>
        /// <summary>
        /// 得到列字段信息
        /// </summary>
        /// <returns>返回一个存有列字段信息的集合</returns>
        protected override Collection<FeatureColumn> GetColumnsCore()
        {
            // Each header column is returned in header order as its own DbfColumn object.
            Collection<FeatureColumn> columns = new Collection<FeatureColumn>();
            Collection<string> columnNames = new Collection<string>();

            for (int i = 0, maxCount = dbfFile.Header.ColumnCount; i < maxCount; i++)
            {
                DbfColumn fieldDescriptor = dbfFile.Header[i];
                // Each name is run through GetColumnNameAlias against the names seen so far, and
                // the result is recorded in columnNames.
                string columnNameAlias = GetColumnNameAlias(fieldDescriptor.Name, columnNames);
                columnNames.Add(columnNameAlias);
                columns.Add(fieldDescriptor);
            }

            return columns;
        }

        /// <inheritdoc/>
        /// <summary>
        /// 得到列字段中的不相同的值
        /// </summary>
        /// <param name="columnName">需要处理的列名</param>
        /// <returns>不相同的值</returns>
        protected override Collection<string> GetUniqueFieldValuesCore(string columnName)
        {
            List<string> values = new List<string>();
            // The count comes from the shapefile, and dbf rows are read by 0-based position, so
            // row i belongs to the feature with id i + 1.
            int featureCount = GetCount();
            for (int i = 0; i < featureCount; i++)
            {
                DbfRecord record = dbfFile.Read(i);
                // Rows that can't be read or are flagged as deleted are skipped, and each kept
                // value is trimmed of surrounding whitespace.
                if (record != null && !record.IsDeleted)
                {
                    values.Add(record[columnName].Trim());
                }
            }

            return new Collection<string>(values);
        }

        /// <inheritdoc/>
        public override Collection<UnifiedColumn> ConvertToUnifiedColumns(IEnumerable<FeatureColumn> featureColumns)
        {
            Collection<UnifiedColumn> uniformColumns = new Collection<UnifiedColumn>();

            foreach (FeatureColumn featureColumn in featureColumns)
            {
                // Columns from other sources are first turned into DbfColumn so that their dbf
                // type can be mapped.
                DbfColumn column = featureColumn as DbfColumn;
                if (!(featureColumn is DbfColumn))
                {
                    column = ConvertFeatureColumnToDbfColumn(featureColumn);
                }

                UnifiedColumnType uniformDataType;
                // Number, Float and Integer all map to Number, and Memo and Binary both map to
                // Memo; any type not listed falls back to Text.
                switch (column.DbfDataType)
                {
                    case DbfColumnType.Character:
                        uniformDataType = UnifiedColumnType.Text;
                        break;

                    case DbfColumnType.Number:
                    case DbfColumnType.Float:
                    case DbfColumnType.Integer:
                        uniformDataType = UnifiedColumnType.Number;
                        break;

                    case DbfColumnType.Boolean:
                        uniformDataType = UnifiedColumnType.Boolean;
                        break;

                    case DbfColumnType.Date:
                        uniformDataType = UnifiedColumnType.Date;
                        break;

                    case DbfColumnType.Memo:
                    case DbfColumnType.Binary:
                        uniformDataType = UnifiedColumnType.Memo;
                        break;

                    default:
                        uniformDataType = UnifiedColumnType.Text;
                        break;
                }

                // The name and maximum length are taken from the column that was passed in, not
                // from the converted one.
                uniformColumns.Add(new UnifiedColumn(featureColumn.Name, uniformDataType, featureColumn.MaxLength));
            }

            return uniformColumns;
        }

        /// <inheritdoc/>
        public override Collection<FeatureColumn> ConvertToFeatureColumns(IEnumerable<UnifiedColumn> unifiedColumns)
        {
            Collection<FeatureColumn> dbfColumns = new Collection<FeatureColumn>();

            foreach (UnifiedColumn uniformColumn in unifiedColumns)
            {
                // Number columns get half their length as decimal places using integer division,
                // e.g. MaxLength 10 gives 5 decimals and 7 gives 3; every other type gets 0.
                DbfColumn dbfColumn = new DbfColumn(
                    uniformColumn.ColumnName,
                    ConvertToDbfColumnType(uniformColumn.ColumnType),
                    uniformColumn.MaxLength,
                    uniformColumn.ColumnType == UnifiedColumnType.Number ? uniformColumn.MaxLength / 2 : 0);
                dbfColumns.Add(dbfColumn);
            }

            return dbfColumns;
        }

        /// <summary>
        /// Create a shape file source.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="shapefileType">Shape file type.</param>
        /// <param name="columns">Columns.</param>
        /// <returns>Shape file source.</returns>
        public static ShapefileSource Create(string filePath, ShapefileType shapefileType, IEnumerable<FeatureColumn> columns)
        {
            // Uses the platform's default encoding for the attribute file.
            Encoding defaultEncoding = PlatformSharedHelper.DefaultEncoding;
            return Create(filePath, shapefileType, columns, defaultEncoding);
        }

        /// <summary>
        /// Creates a shape file source.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="shapefileType">Shape file type.</param>
        /// <param name="columns">columns</param>
        /// <param name="encoding">Specifies the character encoding and string format to use</param>
        /// <returns>Shape file source.</returns>
        public static ShapefileSource Create(string filePath, ShapefileType shapefileType, IEnumerable<FeatureColumn> columns, Encoding encoding)
        {
            // Writes the empty geometry files first; the .dbf and .rdx next to them are derived
            // from the same path.
            Shapefile.Create(filePath, shapefileType);

            string dbfFilePath = Path.ChangeExtension(filePath, ".dbf");
            DbfFile dbfFile = new DbfFile(encoding);
            dbfFile.Open(dbfFilePath, FileMode.Create);
            // A null column list gives an attribute file with no columns.
            if (columns != null)
            {
                foreach (FeatureColumn column in columns)
                {
                    var dbfColumn = column as DbfColumn;
                    // Columns that are not DbfColumn are converted by their data type name; see
                    // ConvertFeatureColumnToDbfColumn.
                    dbfColumn = dbfColumn ?? ConvertFeatureColumnToDbfColumn(column);

                    dbfFile.Header.AddColumn(dbfColumn);
                }
            }

            // The dbf file is closed so that the returned source can open it again in OpenCore.
            dbfFile.Close();

            // Point files get a point index and every other shape type gets a rectangle index, the
            // same rule that OpenCore and BuildIndex use.
            RtreeIndexDataType rtreeIndexDataType =
                shapefileType == ShapefileType.Point
                    ? RtreeIndexDataType.Point
                    : RtreeIndexDataType.Rectangle;
            RtreeIndex.CreateEmptyIndexFile(Path.ChangeExtension(filePath, ".rdx"), rtreeIndexDataType);

            // The new source is read-write so that features can be added to it at once.
            return new ShapefileSource(filePath, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Build spatial index with default options.
        /// </summary>
        public void BuildIndex()
        {
            BuildIndex(false);
        }

        /// <summary>
        /// Build spatial index.
        /// </summary>
        /// <param name="overwrite">Whether overwrite the existing spatial index.</param>
        public void BuildIndex(bool overwrite)
        {
            // The source is opened first because the index is built from the shapefile's record
            // bounds.
            Open();
            string rdxFilePath = Path.ChangeExtension(filePath, ".rdx");
            string rdsFilePath = Path.ChangeExtension(filePath, ".rds");

            // The index is rebuilt only when the rdx or rds file is missing, or when overwrite is
            // set. Its data type follows the file's shape type.
            if ((File.Exists(rdxFilePath) && File.Exists(rdsFilePath)) == false || overwrite)
            {
                // The data type is set before Build so that points and rectangles are stored
                // correctly.
                rtreeIndex.DataType = GetShapefileType() == ShapefileType.Point ? RtreeIndexDataType.Point : RtreeIndexDataType.Rectangle;
                rtreeIndex.Build(shapefile.GetRecordBounds());
                // Build writes the files, and reopening the index loads the new tree so queries
                // can use it.
                rtreeIndex.Open(true);
            }
        }

        /// <inheritdoc/>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // The property setters pass the access and path on to the spatial index.
            FileAccess = StorageHelper.ReadEnum<FileAccess>(state, "FileAccess");
            FilePath = StorageHelper.ReadText(state, "FilePath");
            Encoding = StorageHelper.ReadEncoding(state, "Encoding");
        }

        /// <inheritdoc/>
        public override XElement SaveAsXml()
        {
            // Writes the same three values, under the same names, that LoadFromXml reads back.
            XElement state = base.SaveAsXml();
            StorageHelper.AppendEnum(state, "FileAccess", FileAccess);
            StorageHelper.AppendText(state, "FilePath", FilePath);
            StorageHelper.AppendEncoding(state, "Encoding", Encoding);
            return state;
        }

        /// <summary>
        /// Open a specific file access.
        /// </summary>
        /// <param name="fileAccess">File access mode.</param>
        public void Open(FileAccess fileAccess)
        {
            // Going through the property also switches the index to the new access mode before the
            // files are reopened.
            FileAccess = fileAccess;
            Open(true);
        }

        /// <inheritdoc/>
        public override void AddFeature(Feature feature)
        {
            // The caller's feature is cloned, so the id assigned here does not change it.
            Feature newFeature = feature.Clone();
            // New ids continue after the stored records and the pending additions, e.g. 10 records
            // and 2 pending adds give "13"; ProcessAddBuffer later takes the id from the record
            // count after each append.
            newFeature.Id = (GetCount() + EditingTransaction.GetAddedFeatures().Count + 1).ToString(CultureInfo.InvariantCulture);
            base.AddFeature(newFeature);
        }

        /// <inheritdoc/>
        public override ValidationResult Validate()
        {
            // Only these three files are required; .prj and the index files are optional.
            string[] extensions = new[] { ".shp", ".shx", ".dbf" };
            ValidationResult validationResult = new ValidationResult();
            // Each extension is applied to FilePath, and the file names that don't exist are
            // collected, e.g. "roads.shx,roads.dbf not exist(s)."
            string[] missingFileNames = extensions
                .Select(ChangeFilePathExtension)
                .Where(f => !File.Exists(f))
                .Select(f => Path.GetFileName(f))
                .ToArray();

            if (missingFileNames.Length != 0)
            {
                validationResult.Error = string.Join(",", missingFileNames) + " not exist(s).";
                validationResult.IsValid = false;
            }

            return validationResult;
        }

        #endregion Protected Methods

        #region Private Methods

        /// <inheritdoc/>
        protected override void OpenCore()
        {
            base.OpenCore();

            string prjFilePath = Path.ChangeExtension(filePath, ".prj");

            // A projection object always exists after opening, so the source reference can be
            // assigned below.
            if (Projection == null)
            {
                Projection = new Proj4Projection();
            }

            // A .prj file is read only when no source reference has been set yet, so one set
            // earlier by the caller is kept.
            if (File.Exists(prjFilePath) && Projection.SourceSpatialReference == null)
            {
                Projection.SourceSpatialReference = SpatialReference.ParseWkt(File.ReadAllText(prjFilePath));
            }

            // A new DbfFile is built on each open using the current Encoding, so changing Encoding
            // only takes effect at the next open.
            dbfFile = new DbfFile(encoding);
            string dbfFilePath = Path.ChangeExtension(filePath, ".dbf");
            // The attribute file is opened with the source's access mode and other readers are
            // allowed to share it.
            dbfFile.Open(dbfFilePath, FileMode.Open, fileAccess, FileShare.Read);

            shapefile = new Shapefile(filePath, fileAccess);
            shapefile.Open();

            // The index data type follows the opened file's shape type, even when the index is
            // empty.
            rtreeIndex.DataType = shapefile.GetShapefileType() == ShapefileType.Point ? RtreeIndexDataType.Point : RtreeIndexDataType.Rectangle;
        }

        /// <inheritdoc/>
        protected override void CloseCore()
        {
            // Clears the index type and the cached shape type so nothing from this file remains
            // for the next open.
            rtreeIndex.DataType = null;
            shapefileType = ShapefileType.NullShape;
            // Both files may still be null if opening failed partway, so each close is
            // null-conditional.
            shapefile?.Close();
            shapefile = null;

            dbfFile?.Close();
            dbfFile = null;

            base.CloseCore();
        }

        /// <inheritdoc/>
        protected override GeoBound GetBoundCore()
        {
            // The extent comes from the shapefile's own data.
            return shapefile.GetBound();
        }

        /// <inheritdoc/>
        protected override int GetCountCore()
        {
            // The count is the shapefile's record count, including records whose dbf rows are
            // flagged as deleted.
            return shapefile.GetCount();
        }

        /// <inheritdoc/>
        public override int GetDiscardedCount()
        {
            string shxFilePath = Path.ChangeExtension(filePath, ".shx");
            int discardedCount = 0;

            // Reads the .shx index file directly, without opening the source.
            Stream fileStream = File.OpenRead(shxFilePath);
            BinaryReader br = new BinaryReader(fileStream);

            try
            {
                // Skips the fixed 100-byte .shx header; after it, each record is described by an
                // 8-byte entry.
                br.BaseStream.Seek(100, SeekOrigin.Begin);
                byte[] buffer = new byte[1024];
                int offset = br.Read(buffer, 0, buffer.Length);
                while (offset > 0)
                {
                    // Each entry holds a 4-byte offset followed by a 4-byte content length; the
                    // length is read at i + 4. A zero reads the same in either byte order, so only
                    // zero lengths are counted.
                    for (int i = 0; i < offset; i += 8)
                    {
                        if (BitConverter.ToInt32(buffer, i + 4) == 0)
                        {
                            discardedCount++;
                        }
                    }

                    offset = br.Read(buffer, 0, buffer.Length);
                }
            }
            finally
            {
                fileStream.Close();
                br.Close();
            }

            return discardedCount;
        }

        /// <inheritdoc/>
        protected override IEnumerable<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> columns)
        {
            // This is a lazy iterator, so the files are read only as the result is enumerated and
            // must still be open then.
            foreach (string id in ids)
            {
                int index;
                // Ids that don't parse as integers are skipped rather than failing the whole
                // query.
                if (!int.TryParse(id, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out index))
                {
                    continue;
                }

                ShapefileRecord shapeFileRecord = shapefile.GetRecord(index);
                // Ids with no shapefile record are skipped as well.
                if (shapeFileRecord == null)
                {
                    continue;
                }

                // The attributes come from dbf row index - 1; see GetDataFromDbf.
                Dictionary<string, string> fieldValues = GetDataFromDbf(index, columns);
                Feature feature = new Feature(shapeFileRecord.Geometry, id, fieldValues);

                yield return feature;
            }
        }

        /// <inheritdoc/>
        protected override Collection<Feature> GetFeaturesToDrawCore(GeoBound drawingBound, IEnumerable<string> columns, DrawingFilter drawingFilter, CancellationTokenSource cancellationTokenSource)
        {
            Collection<Feature> features = new Collection<Feature>();

            // An enabled, non-empty index lets the helper choose candidates through the tree;
            // otherwise every record is scanned through the shapefile.
            if (rtreeIndex.IsEnabled && !rtreeIndex.IsEmpty)
            {
                return FeatureLayerHelper.GetFeaturesToDrawEx(this, rtreeIndex, drawingBound, columns, drawingFilter, cancellationTokenSource);
            }

            foreach (ShapefileRecord record in shapefile.GetRecordsToDraw(drawingBound, drawingFilter))
            {
                // Cancelling returns the features gathered so far rather than throwing.
                if (cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested)
                {
                    return features;
                }

                // Record ids are 1-based, and GetDataFromDbf turns them into the 0-based row.
                Dictionary<string, string> fieldValues = GetDataFromDbf(record.Id, columns);
                Feature feature = new Feature(record.Geometry, record.Id.ToString(CultureInfo.InvariantCulture), fieldValues);
                features.Add(feature);
            }
            return features;
        }

        /// <inheritdoc/>
        protected override IEnumerable<Feature> GetFeaturesCore(IEnumerable<string> columns)
        {
            // The records are projected lazily, so each feature is built while the result is being
            // enumerated.
            IEnumerable<ShapefileRecord> records = shapefile.GetRecords();
            // With no columns requested, the dbf file is never read and each feature gets an empty
            // field dictionary.
            bool hasColumns = columns != null && columns.Any();

            return records.Select(r =>
            {
                Dictionary<string, string> fieldValues =
                    hasColumns
                        ? GetDataFromDbf(r.Id, columns)
                        : new Dictionary<string, string>();
                Feature feature = new Feature(r.Geometry, r.Id.ToString(CultureInfo.InvariantCulture), fieldValues);
                return feature;
            });
        }

        /// <inheritdoc/>
        protected override EditingResult ApplyEditingCore()
        {
            EditingResult editingResult = new EditingResult();

            // Column changes run first, since they can rebuild the .dbf; records are then written
            // against the new header.
            CommitColumnChanges(EditingTransaction, editingResult);

            // Column names are read after the column commit, so new columns are included and
            // removed ones are left out.
            string[] columns = GetColumns().Select(c => c.Name).ToArray();

            // Additions, removals and updates run in that order, and each counts its own successes
            // and failures in editingResult.
            ProcessAddBuffer(EditingTransaction, editingResult, columns);
            ProcessRemoveBuffer(EditingTransaction, editingResult);
            ProcessEditBuffer(EditingTransaction, editingResult, columns);

            // Both files are flushed only after all buffers are done; the index is flushed only
            // when it holds data.
            shapefile.Flush();
            if (!rtreeIndex.IsEmpty)
            {
                rtreeIndex.Flush();
            }

            return editingResult;
        }

        /// <inheritdoc/>
        protected override IEnumerable<Feature> GetFeaturesIntersectsBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            // The bound is used as the query geometry for both bound queries.
            return GetFeaturesFromSpatialQuery(bound, SpatialQueryMode.Intersecting, columns);
        }

        /// <inheritdoc/>
        protected override IEnumerable<Feature> GetFeaturesOutsideBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            return GetFeaturesFromSpatialQuery(bound, SpatialQueryMode.Disjointed, columns);
        }

        /// <summary>
        /// Processes the edit buffer.
        /// </summary>
        /// <param name="editingTransaction">The editing transaction.</param>
        /// <param name="transactionResult">The transaction result.</param>
        /// <param name="columns">The columns.</param>
        private void ProcessEditBuffer(EditingTransaction editingTransaction, EditingResult transactionResult, string[] columns)
        {
            // A failure on one feature is recorded under its id and does not stop the remaining
            // updates.
            foreach (Feature feature in editingTransaction.GetUpdatedFeatures())
            {
                try
                {
                    // The feature id is the 1-based record number, so it is used directly as the
                    // shapefile index.
                    int recordIndex = int.Parse(feature.Id, NumberFormatInfo.InvariantInfo);
                    shapefile.EditRecord(recordIndex, feature.Geometry);
                    WriteRecordToDbfFile(columns, feature.Id, feature);

                    // The old entry is removed and the feature is inserted again, so the index
                    // holds the new bounds; an empty index is left alone.
                    if (!rtreeIndex.IsEmpty)
                    {
                        rtreeIndex.Remove(feature.Id);
                        rtreeIndex.Insert(feature);
                    }

                    transactionResult.SuccessCount++;
                }
                catch (Exception ex)
                {
                    transactionResult.FailureCount++;
                    transactionResult.FailureReasons.Add(feature.Id, ex.Message);
                }
            }
        }

        /// <summary>
        /// Processes the remove buffer.
        /// </summary>
        /// <param name="editingTransaction">The editing transaction.</param>
        /// <param name="transactionResult">The transaction result.</param>
        private void ProcessRemoveBuffer(EditingTransaction editingTransaction, EditingResult transactionResult)
        {
            foreach (string id in editingTransaction.GetRemovedFeatureIds())
            {
                try
                {
                    int recordIndex = int.Parse(id, NumberFormatInfo.InvariantInfo);
                    // The shapefile takes the 1-based id, while the dbf row sits one below it,
                    // e.g. id "5" removes shapefile record 5 and dbf row 4.
                    shapefile.RemoveRecord(recordIndex);

                    dbfFile.RemoveRecord(recordIndex - 1);

                    if (!rtreeIndex.IsEmpty)
                    {
                        rtreeIndex.Remove(id);
                    }

                    transactionResult.SuccessCount++;
                }
                catch (Exception ex)
                {
                    transactionResult.FailureCount++;
                    transactionResult.FailureReasons.Add(id, ex.Message);
                }
            }
        }

        /// <summary>
        /// Processes the add buffer.
        /// </summary>
        /// <param name="editingTransaction">The editing transaction.</param>
        /// <param name="transactionResult">The transaction result.</param>
        /// <param name="columns">The columns.</param>
        private void ProcessAddBuffer(EditingTransaction editingTransaction, EditingResult transactionResult, string[] columns)
        {
            // Each added feature gets its id from the record count after the append, not from the
            // id that AddFeature gave it.
            foreach (Feature feature in editingTransaction.GetAddedFeatures())
            {
                try
                {
                    string recordIndex;
                    shapefile.AppendRecord(feature.Geometry);
                    int count = shapefile.GetCount();
                    // After appending to a file of 10 records the count is 11, which becomes the
                    // new record's id.
                    recordIndex = count.ToString(CultureInfo.InvariantCulture);

                    if (!rtreeIndex.IsEmpty)
                    {
                        // The feature's bounds are stored under the new record id, so index hits
                        // map back to the right record.
                        GeoBound geoBound = feature.GetBound();
                        geoBound.Id = recordIndex;
                        rtreeIndex.Insert(geoBound);
                    }

                    // The attribute row is written at the new id minus one, which keeps it lined
                    // up with the shapefile record.
                    WriteRecordToDbfFile(columns, recordIndex, feature);
                    transactionResult.SuccessCount++;
                }
                catch (Exception ex)
                {
                    transactionResult.FailureCount++;
                    // Failures are reported under the feature's pending id, since a new id may not
                    // have been assigned yet.
                    transactionResult.FailureReasons.Add(feature.Id, ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes the record to database file.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="featureId">The feature identifier.</param>
        /// <param name="feature">The feature.</param>
        private void WriteRecordToDbfFile(string[] columns, string featureId, Feature feature)
        {
            // The row position is the 1-based feature id minus one, e.g. id "13" writes dbf row
            // 12.
            DbfRecord dbfRecord = new DbfRecord(dbfFile.Header)
            {
                RecordIndex = Convert.ToInt32(featureId, CultureInfo.InvariantCulture) - 1
            };

            // Only fields that are named in the file's current columns are written; any other keys
            // on the feature are ignored.
            foreach (string fieldKey in feature.FieldValues.Keys.Where(c => columns.Contains(c)).ToArray())
            {
                dbfRecord[fieldKey] = feature.FieldValues[fieldKey];
            }

            dbfFile.Write(dbfRecord);
        }

        /// <summary>
        /// Commits the column changes.
        /// </summary>
        /// <param name="editingTransaction">The editing transaction.</param>
        /// <param name="transactionResult">The transaction result.</param>
        private void CommitColumnChanges(EditingTransaction editingTransaction, EditingResult transactionResult)
        {
            // unlock the .dbf header so that its columns can be changed
            dbfFile.Header.Unlock();

            // columns that the dataType or maxLength properties have been changed
            Collection<FeatureColumn> sizeChangedFeatureColumns = new Collection<FeatureColumn>();

            // handles updated columns firstly.
            foreach (KeyValuePair<string, FeatureColumn> updatedColumn in editingTransaction.GetUpdatedColumns())
            {
                try
                {
                    // The header column is looked up by its old name and renamed in place; the
                    // next branch decides whether a rename alone is enough.
                    DbfColumn originalDbfColumn = dbfFile.Header[updatedColumn.Key];
                    originalDbfColumn.Name = updatedColumn.Value.Name;

                    // A change of length or data type can't be applied to existing rows in place,
                    // so such columns are kept for the rebuild below.
                    if (originalDbfColumn.MaxLength != updatedColumn.Value.MaxLength || !Equals(originalDbfColumn.DataType, updatedColumn.Value.DataType))
                    {
                        // these columns should be processed at next steps
                        sizeChangedFeatureColumns.Add(updatedColumn.Value);
                    }
                    else
                    {
                        // other columns can be changed with .dbf file attributes directly
                        transactionResult.SuccessCount++;
                    }
                }
                catch (Exception ex)
                {
                    transactionResult.FailureCount++;
                    transactionResult.FailureReasons.Add(updatedColumn.Key, ex.Message);
                }
            }

            // Writes the renames to disk before any rebuild, so a rebuild copies the data under
            // the new names.
            dbfFile.WriteHeader();

            // whether new columns has been deleted, the dbf should be recreated to remove the space that has been allocated by to these columns
            bool needRecreate = editingTransaction.GetAddedColumns().Count > 0
                || sizeChangedFeatureColumns.Count > 0
                || editingTransaction.GetRemovedColumns().Count > 0;

            if (needRecreate)
            {
                // The new column layout is worked out before the old file is closed, because it
                // reads the current header.
                Collection<DbfColumn> newDbfColumns = GetNewColumns(editingTransaction, sizeChangedFeatureColumns);

                try
                {
                    string originalDbfFile = dbfFile.FileName;
                    // All rows are copied into a temporary file that has the new layout while the
                    // original stays open for reading.
                    string tempDbfFileName = CreateTempDbfFile(newDbfColumns);

                    // note the sequence of transaction result: removed, added, updated
                    transactionResult.SuccessCount += editingTransaction.GetRemovedColumns().Count;
                    transactionResult.SuccessCount += editingTransaction.GetAddedFeatures().Count;
                    transactionResult.SuccessCount += sizeChangedFeatureColumns.Count;

                    // The original must be closed before the temporary file is copied over it.
                    dbfFile.Close();

                    File.Copy(tempDbfFileName, originalDbfFile, true);
                    File.Delete(tempDbfFileName);

                    // Reopens with the same access and sharing as OpenCore, so the later record
                    // writes go to the rebuilt file.
                    dbfFile.Open(originalDbfFile, FileMode.Open, fileAccess, FileShare.Read);
                }
                catch (Exception ex)
                {
                    transactionResult.FailureCount += editingTransaction.GetRemovedColumns().Count;
                    transactionResult.FailureCount += editingTransaction.GetAddedFeatures().Count;
                    transactionResult.FailureCount += sizeChangedFeatureColumns.Count;
                    // A failed rebuild is reported once under the key "All", since it affects
                    // every change in this step.
                    transactionResult.FailureReasons.Add("All", ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the new columns.
        /// </summary>
        /// <param name="editingTransaction">The editing transaction.</param>
        /// <param name="sizeChangedFeatureColumns">The size changed feature columns.</param>
        /// <returns>the column info to be inserted</returns>
        private Collection<DbfColumn> GetNewColumns(EditingTransaction editingTransaction, Collection<FeatureColumn> sizeChangedFeatureColumns)
        {
            // Names of added and size-changed columns, compared against the header's names, which
            // already include any renames made in CommitColumnChanges.
            string[] addedColumnNames = editingTransaction.GetAddedColumns().Select(c => c.Name).ToArray();
            string[] recrestedColumnNames = sizeChangedFeatureColumns.Select(c => c.Name).ToArray();
            Collection<DbfColumn> newDbfColumns = new Collection<DbfColumn>();

            // Every existing column is copied unless it is being rebuilt, added or removed.
            for (int i = 0, maxCount = dbfFile.Header.ColumnCount; i < maxCount; i++)
            {
                DbfColumn originalDbfColumn = dbfFile.Header[i];

                // the column should not be added in the next steps, so we need process it firstly
                DbfColumn newDbfColumn = new DbfColumn(
                    originalDbfColumn.Name,
                    originalDbfColumn.DbfDataType,
                    originalDbfColumn.MaxLength,
                    originalDbfColumn.DecimalLength);

                if (
                    !recrestedColumnNames.Contains(newDbfColumn.Name)
                    && !addedColumnNames.Contains(newDbfColumn.Name)
                    && !editingTransaction.GetRemovedColumns().Contains(newDbfColumn.Name))
                {
                    newDbfColumns.Add(newDbfColumn);
                }
            }

            // Added and rebuilt columns are appended after the kept ones, so a column whose type
            // or length changed moves to the end of the column order.
            foreach (FeatureColumn featureColumn in editingTransaction.GetAddedColumns().Concat(sizeChangedFeatureColumns))
            {
                var dbfColumn = featureColumn as DbfColumn;
                newDbfColumns.Add(dbfColumn ?? ConvertFeatureColumnToDbfColumn(featureColumn));
            }

            return newDbfColumns;
        }

        /// <summary>
        /// Creates the temporary database file.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <returns>file path of the temp file.</returns>
        private string CreateTempDbfFile(IEnumerable<DbfColumn> columns)
        {
            // Picks a free file name beside the original; see GetTempDbfFilePath.
            string tempDbfFilePath = GetTempDbfFilePath(dbfFile.FileName);

            DbfFile tempDbfFile = new DbfFile(encoding);
            tempDbfFile.Open(tempDbfFilePath, FileMode.Create);
            // The header is unlocked so that columns can be added before it is written.
            tempDbfFile.Header.Unlock();
            foreach (DbfColumn column in columns)
            {
                tempDbfFile.Header.AddColumn(column);
            }

            tempDbfFile.WriteHeader();

            // Rows are read in order from row 0 until a read returns null.
            DbfRecord record = dbfFile.Read(0);
            while (record != null)
            {
                // Each new row starts with an empty value for every new column and keeps the old
                // row's deleted flag.
                var newRecord = new DbfRecord(tempDbfFile.Header, new string[tempDbfFile.Header.ColumnCount], -1, record.IsDeleted);

                // only copy the existed columns, ignore columns that should be deleted.
                for (int i = 0; i < record.ColumnCount; i++)
                {
                    DbfColumn column = record.Header[i];
                    // Values are matched by column name, so removed columns are dropped and new
                    // columns stay empty.
                    if (newRecord.ContainsColumn(column.Name))
                    {
                        // A column whose type or length changed gets the old trimmed text as its
                        // value.
                        newRecord[column.Name] = record[i].Trim();
                    }
                }

                tempDbfFile.Write(newRecord);
                record = dbfFile.ReadNext();
            }

            tempDbfFile.Close();

            return tempDbfFilePath;
        }

        /// <summary>
        /// Gets the temporary database file path.
        /// </summary>
        /// <param name="dbfFilePath">The database file path.</param>
        /// <returns>a temp file path</returns>
        private static string GetTempDbfFilePath(string dbfFilePath)
        {
            // The temporary file sits in the same folder as the original, e.g. "roads.dbf" gives
            // "roads_tmp.dbf".
            string pathWithExtension = GetFullPathWithoutExtension(dbfFilePath);
            string tmpFilePath = string.Format("{0}_tmp.dbf", pathWithExtension);
            int num = 1;
            // If that name is taken, numbers are tried in turn: "roads_tmp1.dbf", then
            // "roads_tmp2.dbf", and so on.
            while (File.Exists(tmpFilePath))
            {
                tmpFilePath = string.Format("{0}_tmp{1}.dbf", pathWithExtension, num);
                num++;
            }

            return tmpFilePath;
        }

        /// <summary>
        /// gets the full path, excluding the extension.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The filepath without extesions.</returns>
        private static string GetFullPathWithoutExtension(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            // Keeps the directory and drops only the extension, e.g. "data/roads.dbf" becomes
            // "data/roads".
            return Path.Combine(directory, fileName);
        }

        /// <summary>
        /// Gets data from database file.
        /// </summary>
        /// <param name="id">Feature id.</param>
        /// <param name="returningColumnNames">Column names.</param>
        /// <returns>Feature field values.</returns>
        private Dictionary<string, string> GetDataFromDbf(int id, IEnumerable<string> returningColumnNames)
        {
            Dictionary<string, string> fieldValues = new Dictionary<string, string>();

            // Without requested columns the dbf file is not read at all and an empty dictionary is
            // returned.
            if (returningColumnNames == null || returningColumnNames.Count() == 0)
            {
                return fieldValues;
            }

            // Feature ids are 1-based and dbf rows 0-based, so id 1 reads row 0.
            DbfRecord dbfRecord = dbfFile.Read(id - 1);
            // A row flagged as deleted gives null rather than an empty dictionary, so callers get
            // features with null field values.
            if (dbfRecord.IsDeleted)
            {
                return null;
            }

            foreach (string attributeName in returningColumnNames)
            {
                // A requested column that the file lacks gets an empty string, and values are
                // trimmed of padding spaces and null characters.
                fieldValues.Add(
                    attributeName,
                    dbfRecord.ContainsColumn(attributeName) ? dbfRecord[attributeName].Trim(new[] { ' ', '\0' }) : string.Empty);
            }

            return fieldValues;
        }

        /// <summary>
        /// Converts feature column to database file column.
        /// </summary>
        /// <param name="column">The Feature column.</param>
        /// <returns>The database file column.</returns>
        private static DbfColumn ConvertFeatureColumnToDbfColumn(FeatureColumn column)
        {
            DbfColumn dbfColumn;

            DbfColumnType dbfColumnType = DbfColumnType.Character;
            UnifiedColumnType unifiedColumnType = UnifiedColumnType.Text;
            // The type name is first tried as a unified type, then as a dbf type, and Character is
            // used if neither matches; a name that is valid in both enums, such as "Number", takes
            // the first branch.
            if (Enum.TryParse(column.DataType, out unifiedColumnType))
            {
                DbfColumnType convertedColumnType = ConvertToDbfColumnType(unifiedColumnType);

                // For a unified Number column, half the length becomes decimal places, e.g.
                // MaxLength 12 gives 6.
                dbfColumn = new DbfColumn(column.Name, convertedColumnType, column.MaxLength, unifiedColumnType == UnifiedColumnType.Number ? column.MaxLength / 2 : 0);
            }
            else if (Enum.TryParse(column.DataType, out dbfColumnType))
            {
                // Float and Number dbf types also get half the length as decimals; the other dbf
                // types get 0.
                dbfColumn = new DbfColumn(column.Name, dbfColumnType, column.MaxLength, dbfColumnType == DbfColumnType.Float || dbfColumnType == DbfColumnType.Number ? column.MaxLength / 2 : 0);
            }
            else
            {
                dbfColumn = new DbfColumn(column.Name, DbfColumnType.Character, column.MaxLength, 0);
            }

            return dbfColumn;
        }

        /// <summary>
        /// Converts unified column type to dbf column type.
        /// </summary>
        /// <param name="uniformColumnType">The Unified column type.</param>
        /// <returns>The dbf column type.</returns>
        private static DbfColumnType ConvertToDbfColumnType(UnifiedColumnType uniformColumnType)
        {
            DbfColumnType convertedColumnType;
            // Number, Boolean, Date and Memo keep their type, and everything else, Text included,
            // becomes Character.
            switch (uniformColumnType)
            {
                case UnifiedColumnType.Number:
                    convertedColumnType = DbfColumnType.Number;
                    break;

                case UnifiedColumnType.Boolean:
                    convertedColumnType = DbfColumnType.Boolean;
                    break;

                case UnifiedColumnType.Date:
                    convertedColumnType = DbfColumnType.Date;
                    break;

                case UnifiedColumnType.Memo:
                    convertedColumnType = DbfColumnType.Memo;
                    break;

                default:
                    convertedColumnType = DbfColumnType.Character;
                    break;
            }
            return convertedColumnType;
        }

        /// <summary>
        /// Gets column name alias.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="columnNames">Column name collection.</param>
        /// <returns>Column name alias.</returns>
        private static string GetColumnNameAlias(string columnName, ICollection<string> columnNames)
        {
            // Numbered aliases start at 2, so the first repeat of a name gets suffix 2.
            return GetColumnNameAlias(columnName, columnNames, 2);
        }

        /// <summary>
        /// Gets column name alias.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="columnNames">Column name collection.</param>
        /// <param name="alias">Alias.</param>
        /// <returns>Column name alias.</returns>
        private static string GetColumnNameAlias(string columnName, ICollection<string> columnNames, int alias)
        {
            string columnAlias = columnName;
            // A name that isn't taken yet is returned unchanged, which ends the recursion.
            if (columnNames.Contains(columnAlias))
            {
                string aliasStr = alias.ToString(CultureInfo.InvariantCulture);
                // Trace with "NAME" already taken: it becomes "NAME2"; if that is taken too, its
                // last digit 2 is raised to 3, giving "NAME3", and alias moves to 3.
                if (columnAlias.EndsWith(aliasStr))
                {
                    // Only the last character is read as the number being raised.
                    int index = int.Parse(columnAlias.Substring(columnAlias.Length - 1, 1), NumberFormatInfo.InvariantInfo);
                    index++;
                    columnAlias = columnAlias.Substring(0, columnAlias.Length - 1) + index.ToString(CultureInfo.InvariantCulture);
                    alias++;
                }
                else
                {
                    columnAlias += aliasStr;
                }

                // The candidate is checked again until it is no longer taken.
                columnAlias = GetColumnNameAlias(columnAlias, columnNames, alias);
            }

            return columnAlias;
        }

        /// <summary>
        /// Converts shape file type to geometry type.
        /// </summary>
        /// <param name="shapefileType">The shape file type.</param>
        /// <returns>The geometry type.</returns>
        private WellKnownType ConvertToWellKnownType(ShapefileType shapefileType)
        {
            // Line and polygon files map to the multi-part types; NullShape and any type not
            // listed stay Unknown.
            WellKnownType wellKnownType = WellKnownType.Unknown;

            switch (shapefileType)
            {
                case ShapefileType.Point:
                    wellKnownType = WellKnownType.Point;
                    break;

                case ShapefileType.PolyLine:
                    wellKnownType = WellKnownType.MultiLineString;
                    break;

                case ShapefileType.Polygon:
                    wellKnownType = WellKnownType.MultiPolygon;
                    break;

                case ShapefileType.MultiPoint:
                    wellKnownType = WellKnownType.MultiPoint;
                    break;

                case ShapefileType.NullShape:
                    break;
            }

            return wellKnownType;
        }

        /// <summary>
        /// Gets the features from spatial query.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <param name="spatialQueryMode">The spatial query mode.</param>
        /// <param name="columns">The columns.</param>
        /// <returns>The features.</returns>
        private IEnumerable<Feature> GetFeaturesFromSpatialQuery(Geometry geometry, SpatialQueryMode spatialQueryMode, IEnumerable<string> columns)
        {
            // An enabled, non-empty index hands the whole query to the helper; the scan below runs
            // only otherwise.
            if (rtreeIndex.IsEnabled && !rtreeIndex.IsEmpty)
            {
                return FeatureLayerHelper.SpatialQueryEx(this, rtreeIndex, geometry, spatialQueryMode, columns);
            }

            // Each mode is tested as the record's shape against the query geometry, in that order.
            Func<Geometry, Geometry, bool> matchRelation = null;
            switch (spatialQueryMode)
            {
                case SpatialQueryMode.Containing:
                    matchRelation = (s, t) => s.Contains(t);
                    break;
                case SpatialQueryMode.Crossing:
                    matchRelation = (s, t) => s.Crosses(t);
                    break;
                case SpatialQueryMode.Disjointed:
                    matchRelation = (s, t) => s.Disjoints(t);
                    break;
                case SpatialQueryMode.Intersecting:
                    matchRelation = (s, t) => s.Intersects(t);
                    break;
                case SpatialQueryMode.Overlapping:
                    matchRelation = (s, t) => s.Overlaps(t);
                    break;
                case SpatialQueryMode.Touching:
                    matchRelation = (s, t) => s.Touches(t);
                    break;
                case SpatialQueryMode.Within:
                    matchRelation = (s, t) => s.Within(t);
                    break;
            }

            // Without a usable index, every record's bounding box is tested first and only the
            // matching records are loaded and tested on their full geometry. An unhandled query
            // mode leaves matchRelation null, so the query throws once it is enumerated.
            // A box that meets the query can hold a disjoint shape: Disjointed keeps every box not inside it.
            return shapefile.GetRecordBounds()
                .Where(b => spatialQueryMode == SpatialQueryMode.Disjointed ? !geometry.Contains(b) : matchRelation.Invoke(b, geometry))
                .Select(b => shapefile.GetRecord(int.Parse(b.Id, NumberFormatInfo.InvariantInfo)))
                .Where(r => matchRelation.Invoke(r.Geometry, geometry))
                .Select(r => new Feature(r.Geometry, r.Id.ToString(CultureInfo.InvariantCulture), GetDataFromDbf(r.Id, columns)));
        }

        /// <summary>
        /// Changes the extension of the file path.
        /// </summary>
        /// <param name="extension">The new extension.</param>
        /// <returns>The file path with the new extension.</returns>
        private string ChangeFilePathExtension(string extension)
        {
            // Uses the public FilePath, so Validate checks the same path that the other members
            // use.
            return Path.ChangeExtension(FilePath, extension);
        }

        #endregion Private Methods

        #region IEnumerator<Feature> Implement

        /// <summary>
        /// Builds the feature fresh on each read from the record at the cursor, with all columns
        /// captured by Reset.
        /// </summary>
        public Feature Current
        {
            get
            {
                ShapefileRecord shapefileRecord = shapefile.GetRecord(recordIndexForEnumerator);
                var fieldValues = GetDataFromDbf(shapefileRecord.Id, recordColumnsForEnumerator);
                return new Feature(shapefileRecord.Geometry, shapefileRecord.Id.ToString(CultureInfo.InvariantCulture), fieldValues);
            }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        /// Nothing to release here, since the enumerator shares the source's open files.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the source itself after rewinding it, so every enumeration of the same source
        /// shares one cursor and starting a new one restarts any in progress.
        /// </summary>
        public IEnumerator<Feature> GetEnumerator()
        {
            Reset();
            return this;
        }

        /// <summary>
        /// Starting from 0, the first call moves to record 1; with 5 records it returns true for 1
        /// to 5 and false when the cursor reaches 6.
        /// </summary>
        public bool MoveNext()
        {
            recordIndexForEnumerator++;
            return recordIndexForEnumerator <= recordCountForEnumerator;
        }

        /// <summary>
        /// The count and column names are read here, so the source must be open and records added
        /// later are not seen until the next Reset.
        /// </summary>
        public void Reset()
        {
            recordIndexForEnumerator = 0;
            recordCountForEnumerator = GetCount();
            recordColumnsForEnumerator = GetColumns().Select(c => c.Name).ToArray();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerator<Feature> Implement
    }
}
