using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;

using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using Path = System.IO.Path;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a rtree index.
    /// </summary>
    public partial class RtreeIndex : IdentifierIndex, IDisposable
    {
        /// <summary>
        /// Minimum share of a node's record capacity that must stay filled; 0.5 means a node of
        /// capacity 40 should hold at least 20 records.
        /// </summary>
        internal static readonly double m_FillFactor = 0.5;// this value is a ratio indicates the Nodes' minimum fill factor according to it's Node Capacity Attribute 

        private RtreeIndex()
            : this(null, FileAccess.ReadWrite)
        { }

        /// <summary>
        /// Open the rtree's index file.
        /// </summary>
        /// <param name="filePath">The path to open.</param>
        public RtreeIndex(string filePath)
            : this(filePath, FileAccess.Read)
        { }

        /// <summary>
        /// Initializes a new instance of the RtreeIndex class. 
        /// </summary>
        /// <param name="filePath">The path of the index file.</param>
        /// <param name="fileAccess">The File Access.</param>
        public RtreeIndex(string filePath, FileAccess fileAccess)
        {
            // The constructor only records settings; no file is touched until the index is opened,
            // so the index reports empty until OpenCore succeeds.
            this.filePath = filePath;
            this.fileAccess = fileAccess;
            this.isEmpty = true;
            this.rTreeFile = new RTFile();
            this.idsEngine = new RTIdsEngine();
        }

        private bool isEmpty;
        /// <summary>
        /// Gets a value indicating whether the index is empty. 
        /// </summary>
        public override bool IsEmpty
        {
            get { return isEmpty; }
        }

        private string filePath;
        /// <summary>
        /// Gets or sets the index file path.
        /// </summary>
        public string FilePath
        {
            get { return this.filePath; }
            set { this.filePath = value; }
        }

        private RTFile rTreeFile;

        private RTIdsEngine idsEngine;

        private FileAccess fileAccess;
        /// <summary>
        /// Gets or sets the file access.
        /// </summary>
        public FileAccess FileAccess
        {
            get { return fileAccess; }
            set { fileAccess = value; }
        }      

        /// <summary>
        /// Gets the page size.
        /// </summary>
        public RtreePageSize PageSize
        {
            get
            {
                return (RtreePageSize)this.rTreeFile.PageSize;
            }
        }

        /// <summary>
        /// Gets the data format.
        /// </summary>
        public RtreeIndexDataFormat DataFormat
        {
            get
            {
                return this.rTreeFile.IsFloat ? RtreeIndexDataFormat.Float : RtreeIndexDataFormat.Double;
            }
        }

        private RtreeIndexDataType? dataType;
        /// <summary>
        /// Gets the index data type.
        /// </summary>
        public RtreeIndexDataType? DataType
        {
            get { return this.dataType; }
            set { this.dataType = value; }
        }

        /// <summary>
        /// Open rtree index file.
        /// </summary>
        protected override void OpenCore()
        {
            // Anything other than read-only access opens the tree file for writing, so ReadWrite
            // and Write are treated alike here.
            var idxOpenea = this.rTreeFile.Open(filePath, (fileAccess == FileAccess.Read));
            // The id file sits beside the tree file and is found from its extension; ".rdx" pairs
            // with ".rds" and ".mrdx" with ".mrds".
            string rdsFilename = GetRdsFilename(filePath);
            var idsOpened = this.idsEngine.Open(rdsFilename, fileAccess);

            // A data type set by the caller takes precedence; otherwise it is read from the root
            // page so inserts can choose point or rectangle records.
            if (!dataType.HasValue)
            {
                dataType = this.rTreeFile.GetRootNodePage().GetFileType();
            }

            // The index counts as non-empty only when both the tree file and the id file opened;
            // if either fails, IsEmpty stays true.
            if (idxOpenea & idsOpened)
            {
                if (idxOpenea)
                {
                    isEmpty = false;
                }
            }
        }

        /// <summary>
        /// Close the index file.
        /// </summary>
        protected override void CloseCore()
        {
            // Clearing the data type makes the next open read it again from the file instead of
            // keeping the type of a file opened earlier.
            this.dataType = null;
            this.rTreeFile.Close();
            this.idsEngine.Close();
        }

        /// <summary>
        /// Flush the index
        /// </summary>
        public void Flush()
        {
            // Only the tree file's result decides success; the id file is flushed as well, but its
            // outcome is not checked.
            bool flushed = false;

            if (this.rTreeFile != null)
            {
                flushed = this.rTreeFile.Flush();
                this.idsEngine.Flush();
            }

            // A missing tree file also ends up here, because flushed keeps its false starting
            // value.
            if (!flushed)
            {
                throw new InvalidOperationException("Error on Flush.");
            }
        }

        /// <summary>
        /// Build the rtree index.
        /// </summary>
        /// <param name="bounds">The items which want to add spatial index.</param>
        public override void Build(IEnumerable<GeoBound> bounds)
        {
            ValidationHelper.CheckParamIsNotNull(bounds, "bounds");

            // The build writes into "temp_" copies in the same folder, so the live files are
            // untouched until every bound has been inserted.
            string idxFilename = Path.Combine(new FileInfo(filePath).Directory.FullName, string.Format("temp_{0}", Path.GetFileName(filePath)));
            string rdsFilename = Path.Combine(new FileInfo(filePath).Directory.FullName, string.Format("temp_{0}", Path.GetFileName(GetRdsFilename(filePath))));
            // The bounds are buffered once so the progress events can report a total count and the
            // sequence is enumerated only one time.
            var boundsArray = bounds.ToArray();
            // The new temporary file takes this instance's data type, and falls back to rectangles
            // when no type has been set. An open index also keeps its page size (held in bytes,
            // so mapped back to its member) and data format.
            CreateEmptyIndexFile(idxFilename, this.dataType ?? RtreeIndexDataType.Rectangle,
                this.IsOpened ? (RtreePageSize)(Array.IndexOf(new[] { 4096, 8192, 16384, 32768 }, this.rTreeFile.PageSize) + 1) : RtreePageSize.Default,
                this.IsOpened ? this.DataFormat : RtreeIndexDataFormat.Float);

            // Both files are closed before reopening so the inserts below go into the temporary
            // files and not into the live ones.
            this.rTreeFile.Close();
            this.idsEngine.Close();
            var indexFileOpend = this.rTreeFile.Open(idxFilename, false);
            var idsEngineOpend = this.idsEngine.Open(rdsFilename, FileAccess.ReadWrite);

            if (indexFileOpend & idsEngineOpend)
            {
                for (int i = 0; i < boundsArray.Length; i++)
                {
                    GeoBound bound = boundsArray[i];
                    // Two progress events go out for each bound; only the first event's Cancel
                    // flag is checked, and its CurrentBound is what gets inserted, so a handler
                    // can replace the bound.
                    var eArgs = new BuildingSpatialIndexProgressChangedEventArgs(bound, (i + 1), boundsArray.Length);
                    this.OnBuildingSpatialIndexProgressChanged(eArgs);
                    var e2 = new BuildingIndexProgressChangedEventArgs(bound, (i + 1), boundsArray.Length);
                    this.OnBuildingIndexProgressChanged(e2);
                    if (eArgs.Cancel)
                    {
                        // On cancel the temporary files are closed before deleting them; the live
                        // index files keep their previous contents and are opened again.
                        this.CloseCore();
                        File.Delete(idxFilename);
                        File.Delete(rdsFilename);
                        this.Open(true);
                        return;
                    }

                    this.Insert(eArgs.CurrentBound);
                }

                // The temporary files must be closed before copying, so everything written during
                // insertion is in the copies.
                this.CloseCore();

                // Overwriting copies replace the live files, then the temporaries are removed.
                File.Copy(idxFilename, this.filePath, true);
                File.Copy(rdsFilename, GetRdsFilename(this.filePath), true);
                File.Delete(idxFilename);
                File.Delete(rdsFilename);
            }
            // The index is reopened after the build whether or not the temporary files opened.
            this.Open(true);
        }

        /// <summary>
        /// Remove items from index.<paramref name="featureIds"/>
        /// </summary>
        /// <param name="featureIds">The items which want to remove spatial index.</param>
        public override int Remove(IEnumerable<string> featureIds)
        {
            int successCount = 0;
            foreach (var id in featureIds)
            {
                // The record is looked up by its id and then removed as stored, point or
                // rectangle, because the tree finds entries by location and not by id.
                ArrayList records = new ArrayList();
                GetRoot().GetAllRecordsIDSetInThisNode(ref records);
                RTRecord record = records.Cast<RTRecord>().FirstOrDefault(r => this.idsEngine.GetId((int)r.Data) == id);
                if (record != null)
                {
                    if (GetRoot().Remove(record))
                    {
                        successCount++;
                    }
                }
            }
            return successCount;
        }

        /// <summary>
        /// Insert items to the index file.<paramref name="bounds"/>
        /// </summary>
        /// <param name="bounds">The items which want to add spatial index.</param>
        public override int Insert(IEnumerable<GeoBound> bounds)
        {
            int successCount = 0;
            if (bounds != null)
            {
                bounds.ForEach(bound =>
                {
                    // Point indexes store only the upper-left corner of each bound as a point
                    // record; every other data type, including an unset one, stores the full
                    // rectangle.
                    switch (this.dataType)
                    {
                        case RtreeIndexDataType.Point:
                            if (this.Insert(new GeoPoint(bound.UpperLeft), bound.Id))
                            {
                                successCount++;
                            }
                            break;
                        case RtreeIndexDataType.Rectangle:
                        default:
                            if (this.Insert(bound, bound.Id))
                            {
                                successCount++;
                            }
                            break;
                    }
                });
            }
            return successCount;
        }

        /// <summary>
        /// Update items to the index. It does not require reindex. <paramref name="bounds"/>
        /// </summary>
        /// <param name="bounds">The items which want to update.</param>
        public override int Update(IEnumerable<GeoBound> bounds)
        {            
            int successCount = 0;
            foreach (var bound in bounds)
            {
                // An update deletes the entry stored for the bound's id and inserts the new one,
                // as a point or rectangle by the data type, only if that delete succeeded; bounds
                // with no match are skipped and not counted.
                bool deleteResult = this.Remove(bound.Id) > 0;
                if (deleteResult)
                {
                    // The result of the insert is not checked, so the count reflects successful
                    // deletes.
                    this.Insert(bound);
                    successCount++;
                }
            }
            return successCount;
        }

        /// <summary>
        /// Gets the ids of the spatial filter within the BoundingBox
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <returns></returns>
        public override Collection<IndexRecord> GetRecordsIntersecting(Geometry geometry)
        {
            // Any non-bound geometry is reduced to its bounding box, so the result can include
            // records that touch the box but not the shape.
            var bound = geometry as GeoBound;
            if (bound == null)
            {
                bound = geometry.GetBound();
            }

            Collection<IndexRecord> idList = new Collection<IndexRecord>();

            if (!this.IsOpened)
            {
                return idList;
            }

            double upperLeftX = bound.MinX;
            double upperLeftY = bound.MaxY;
            double lowerRightX = bound.MaxX;
            double lowerRightY = bound.MinY;
            RTNode rootNode = this.GetRoot();

            // Upper-left takes MinX and MaxY, lower-right takes MaxX and MinY, so y grows upward.
            RTRectangle rectangle = new RTRectangle(upperLeftX, upperLeftY, lowerRightX, lowerRightY);
            // In a single-precision file the query box is rounded to float so its edges match the
            // rounded coordinates that were stored.
            if (this.rTreeFile.IsFloat)
            {
                rectangle = new RTRectangle((float)upperLeftX, (float)upperLeftY, (float)lowerRightX, (float)lowerRightY);
            }

            ArrayList records = new ArrayList();

            rootNode.Overlaps(rectangle, ref records);

            // Results are sorted before their ids are looked up, so callers get records in the
            // order RTRecord's comparison gives.
            records.Sort();

            idList = new Collection<IndexRecord>();

            foreach (RTRecord record in records)
            {
                // A record's Data holds the slot returned by WriteId, which is turned back into
                // the feature id string here.
                string featureId = this.idsEngine.GetId((int)record.Data);
                GeoBound featureBounding = RTHelpFunc.ToBound(record.GetRectangle());
                var indexRecord = new IndexRecord(featureId, featureBounding);
                idList.Add(indexRecord);
            }
            return idList;
        }

        /// <summary>
        /// Get Records to Draw.
        /// </summary>
        /// <param name="bound">The geometry.</param>
        /// <returns>The collection of record.</returns>
        public override Collection<IndexRecord> GetRecordsToDraw(GeoBound bound)
        {
            // Unlike the other queries, this one opens the index itself instead of returning an
            // empty result when the index is closed.
            this.Open();

            Collection<IndexRecord> idList = new Collection<IndexRecord>();

            double upperLeftX = bound.MinX;
            double upperLeftY = bound.MaxY;
            double lowerRightX = bound.MaxX;
            double lowerRightY = bound.MinY;
            RTNode rootNode = this.GetRoot();

            RTRectangle rectangle = new RTRectangle(upperLeftX, upperLeftY, lowerRightX, lowerRightY);
            if (this.rTreeFile.IsFloat)
            {
                rectangle = new RTRectangle((float)upperLeftX, (float)upperLeftY, (float)lowerRightX, (float)lowerRightY);
            }

            ArrayList records = new ArrayList();

            rootNode.Overlaps(rectangle, ref records);

            records.Sort();

            idList = new Collection<IndexRecord>();

            foreach (RTRecord record in records)
            {
                string featureId = this.idsEngine.GetId((int)record.Data);
                GeoBound featureBounding = RTHelpFunc.ToBound(record.GetRectangle());
                // The feature id is also copied onto the returned bound, so drawing code can read
                // it straight from the bound.
                featureBounding.Id = featureId;
                var indexRecord = new IndexRecord(featureId, featureBounding);
                idList.Add(indexRecord);
            }
            return idList;
        }

        /// <summary>
        ///  Get records disjointed.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <returns>The collection of record.</returns>
        public override Collection<IndexRecord> GetRecordsDisjointed(Geometry geometry)
        {
            var bound = geometry as GeoBound ?? geometry.GetBound();
            double upperLeftX = bound.MinX;
            double upperLeftY = bound.MaxY;
            double lowerRightX = bound.MaxX;
            double lowerRightY = bound.MinY;
            var recordsCollction = new Collection<IndexRecord>();
            if (!this.IsOpened)
            {
                return recordsCollction;
            }

            RTNode rootNode = this.GetRoot();
            // The query rectangle is not rounded to float here, unlike in the intersecting query.
            RTRectangle rectangle = new RTRectangle(upperLeftX, upperLeftY, lowerRightX, lowerRightY);

            ArrayList records = new ArrayList();

            // Collects records that are not contained in the rectangle.
            rootNode.NotContained(rectangle, ref records);
            foreach (RTRecord record in records)
            {
                string featureId = this.idsEngine.GetId((int)record.Data);
                GeoBound featureBounding = RTHelpFunc.ToBound(record.GetRectangle());
                recordsCollction.Add(new IndexRecord(featureId, featureBounding));
            }

            return recordsCollction;
        }

        /// <summary>
        /// Gets the ids of the spatial filter contained by the BoundingBox
        /// </summary>
        /// <param name="bound">The geometry bound.</param>
        /// <returns></returns>
        public Collection<IndexRecord> GetIdsWithin(GeoBound bound)
        {
            double upperLeftX = bound.MinX;
            double upperLeftY = bound.MaxY;
            double lowerRightX = bound.MaxX;
            double lowerRightY = bound.MinY;
          
            var recordCollection = new Collection<IndexRecord>();
            if (!this.IsOpened)
            {
                return recordCollection;
            }

            RTNode rootNode = this.GetRoot();
            RTRectangle rectangle = new RTRectangle(upperLeftX, upperLeftY, lowerRightX, lowerRightY);

            ArrayList records = new ArrayList();
            // Collects only records lying inside the rectangle.
            rootNode.Contained(rectangle, ref records);
            foreach (RTRecord record in records)
            {
                string featureId = this.idsEngine.GetId((int)record.Data);
                GeoBound featureBounding = RTHelpFunc.ToBound(record.GetRectangle());
                recordCollection.Add(new IndexRecord(featureId, featureBounding));
            }

            return recordCollection;
        }

        /// <summary>
        /// Get IDs of the records in the index file that are closest to the spatial filter.
        /// </summary>
        /// <param name="point">The GeoPoint.</param>
        /// <param name="maxReturningCount">The maximum count to return.</param>
        /// <returns>The IDs.</returns>
        public Collection<IndexRecord> GetIdsNearestTo(GeoPoint point, int maxReturningCount)
        {
            var recordCollection = new Collection<IndexRecord>();
            if (!this.IsOpened)
            {
                return recordCollection;
            }

            RTPoint rtPoint = new RTPoint(point.X, point.Y);
            // Builds the root node from its page; the other queries do this through GetRoot.
            RTNode rootNode = RTNode.CreateBytype(this.rTreeFile.GetRootNodePage());
            int featureCount = rootNode.GetTotalRecordCount();
            // The requested count is capped at the number of stored records, so asking for more
            // than there are returns them all.
            if (featureCount < maxReturningCount)
            {
                maxReturningCount = featureCount;
            }

            ArrayList nearestRecords = rootNode.GetNearest(rtPoint, rootNode, maxReturningCount);

            foreach (RTRecord record in nearestRecords)
            {
                string featureId = this.idsEngine.GetId((int)record.Data);
                GeoBound featureBounding = RTHelpFunc.ToBound(record.GetRectangle());
                var indexRecord = new IndexRecord(featureId, featureBounding);
                recordCollection.Add(indexRecord);
            }

            return recordCollection;
        }

        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <returns></returns>
        internal RTNode GetRoot()
        {
            RTDataPage rootPage = rTreeFile.GetRootNodePage();
            RTNode rootNode;

            // A root at level 1 is a leaf holding records directly; any other level is an inner
            // node whose entries point to child pages.
            if (rootPage.GetLevel() == 1)
            {
                rootNode = new RTLeaf((RTLeafPage)rootPage);
            }
            else
            {
                rootNode = new RTChild((RTChildPage)rootPage);
            }

            return rootNode;
        }

        /// <summary>
        /// Gets the total count in the rtree index.
        /// </summary>
        /// <returns>The count.</returns>
        public int GetCount()
        {
            if (!IsOpened)
            {
                return 0;
            }
            return GetRoot().GetTotalRecordCount();
        }

        /// <summary>
        /// Set the page size
        /// </summary>
        /// <param name="pageSize">RtreePageSize</param>
        private void SetPageSize(RtreePageSize pageSize)
        {
            // Unknown values fall back to the Default size of 8192 bytes.
            switch (pageSize)
            {
                case RtreePageSize.KB4: 
                    rTreeFile.PageSize = 4096;
                    break;
                case RtreePageSize.KB16: 
                    rTreeFile.PageSize = 16384;
                    break;
                case RtreePageSize.KB32: 
                    rTreeFile.PageSize = 32768;
                    break;
                case RtreePageSize.Default:
                default: 
                    rTreeFile.PageSize = 8192;
                    break;
            }
        }

        /// <summary>
        /// To check the index is valid.
        /// </summary>
        /// <returns>True for valid.</returns>
        private bool IsValid()
        {
            return GetRoot().Check();
        }

        /// <summary>
        /// Insert point into RTree.
        /// </summary>
        /// <param name="point">Point to insert.</param>
        /// <param name="pointId">PointId to be mapped to Point.</param>
        /// <returns>Whether the point and pointId have been inserted to RTree index file.</returns>
        private bool Insert(GeoPoint point, string pointId)
        {
            double pointX = point.X;
            double pointY = point.Y;

            // the RTree file is single percious data type type
            if (this.rTreeFile.IsFloat)
            {
                // Values are rounded through float but kept in doubles, so later comparisons see
                // exactly the stored single-precision values.
                pointX = Convert.ToSingle(pointX);
                pointY = Convert.ToSingle(pointY);
            }
            // 4 bytes length
            int pointInfoId = idsEngine.WriteId(pointId);

            RTRecordHeader header = new RTRecordHeader();
            header.keyLength = (ushort)RTPoint.GetSize(rTreeFile.IsFloat);
            header.elementLength = 4; // point id value
            // A child node id of 0 marks a leaf record that carries data and not a link to a child
            // page.
            header.childNodeId = 0;

            RTPoint pointValue = new RTPoint(pointX, pointY);

            RTPointRecord record = new RTPointRecord(header, pointValue, pointInfoId);

            RTNode rootNode = this.GetRoot();
            // The changed array is handed to InsertRecord by reference; its contents afterwards
            // are not used.
            RTNode[] changed = new RTNode[] { };

            return rootNode.InsertRecord(record, ref changed);
        }

        /// <summary>
        /// Insert rectangle into RTree.
        /// </summary>
        /// <param name="rectangle">Rectangle to insert.</param>
        /// <param name="rectangleId">RectangleId to be mapped to Rectangle.</param>
        /// <returns>Whether the rectangle and rectangleId have  been inserted the RTree Index File.</returns>
        private bool Insert(GeoBound rectangle, string rectangleId)
        {
            double upperLeftX = rectangle.MinX;
            double upperLeftY = rectangle.MaxY;
            double lowerRightX = rectangle.MaxX;
            double lowerRightY = rectangle.MinY;

            // the RTree file is single percious data type type
            if (this.rTreeFile.IsFloat)
            {
                upperLeftX = Convert.ToSingle(upperLeftX);
                upperLeftY = Convert.ToSingle(upperLeftY);
                lowerRightX = Convert.ToSingle(lowerRightX);
                lowerRightY = Convert.ToSingle(lowerRightY);
            } 

            // 4 bytes length
            int rectInfoId = idsEngine.WriteId(rectangleId);

            RTRecordHeader header = new RTRecordHeader();
            header.keyLength = (ushort)RTRectangle.GetSize(rTreeFile.IsFloat);
            header.elementLength = 4; // rectangle id value
            header.childNodeId = 0; // not a child

            RTRectangle rectValue = new RTRectangle(upperLeftX, upperLeftY, lowerRightX, lowerRightY);

            RTRectangleRecord record = new RTRectangleRecord(header, rectValue, rectInfoId);

            RTNode rootNode = this.GetRoot();
            RTNode[] changed = new RTNode[] { };

            return rootNode.InsertRecord(record, ref changed);
        }

        /// <summary>
        /// Remove the point
        /// </summary>
        /// <param name="point">Point wanting to remove</param>
        /// <returns>Whether the point has been removed from RTree index file.</returns>
        private bool Remove(GeoPoint point)
        {      
            double pointX = point.X;
            double pointY = point.Y;

            // the RTree file is single percious data type type
            if (this.rTreeFile.IsFloat)
            {
                pointX = Convert.ToSingle(pointX);
                pointY = Convert.ToSingle(pointY);
            }

            RTNode rootNode = this.GetRoot();
            RTPoint pointValue = new RTPoint(pointX, pointY);

       
            // The record to remove is matched only by its point, because the id field is left
            // unset.
            RTPointRecord src = new RTPointRecord();
            src.Point = pointValue;
            return rootNode.Remove(src);
        }

        /// <summary>
        /// Remove the rectangle
        /// </summary>
        /// <param name="rectangle">Rectangle wanting to remove.</param>
        /// <returns>Whether the rectangle has been removed from RTree index file.</returns>
        private bool Delete(GeoBound rectangle)
        {
            double upperLeftX = rectangle.MinX;
            double upperLeftY = rectangle.MaxY;
            double lowerRightX = rectangle.MaxX;
            double lowerRightY = rectangle.MinY;

            // the RTree file is single percious data type type
            if (this.rTreeFile.IsFloat)
            {
                upperLeftX = Convert.ToSingle(upperLeftX);
                upperLeftY = Convert.ToSingle(upperLeftY);
                lowerRightX = Convert.ToSingle(lowerRightX);
                lowerRightY = Convert.ToSingle(lowerRightY);
            }

            RTNode rootNode = this.GetRoot();
            RTRectangle rectValue = new RTRectangle(upperLeftX, upperLeftY, lowerRightX, lowerRightY);

            // Matching is only by rectangle, so this can remove a different feature whose
            // rectangle is identical.
            RTRectangleRecord src = new RTRectangleRecord();
            src.Rectangle_D = rectValue;
            return rootNode.Remove(src);
        }

        /// <summary>
        /// Create the rtree index file
        /// </summary>
        /// <param name="indexFilename">The file to create</param>
        /// <param name="isFloat">True for single precision coordinates</param>
        /// <param name="pageSizeLevel">Page size level</param>
        /// <param name="compatibleGeometryType">Rectangle or Point</param>
        /// <returns>Whether the file has been Created</returns>
        private bool CreateIdxFile(string indexFilename, bool isFloat, RtreePageSize pageSizeLevel, RtreeIndexDataType compatibleGeometryType)
        {
            SetPageSize(pageSizeLevel);
            bool ret = rTreeFile.Create(indexFilename, compatibleGeometryType, isFloat);
            // The tree file is closed straight after creation, so callers must open the index
            // again before using it.
            rTreeFile.Close();
            return ret;
        }

        /// <summary>
        /// Remove record by id
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <param name="id">The record's id</param>
        internal void RemoveRecordById(Geometry geometry, string id)
        {
            if (geometry.WellKnownType == WellKnownType.Point)
            {
                this.RemovePoint((GeoPoint)geometry, new[] { id }, this.idsEngine);
            }
            else
            {
                var bound = geometry.GetBound();
                this.RemoveRectangle(bound, new[] { id }, this.idsEngine);
            }
        }

        /// <summary>
        /// Remove the point with id
        /// </summary>
        /// <param name="point">Point wanting to remove</param>
        /// <param name="ids">IDs wanting to remove</param>
        /// <param name="idsEngine">The instance of RTIdsEngine</param>
        private void RemovePoint(GeoPoint point, IEnumerable<string> ids, RTIdsEngine idsEngine)
        {
            RemovePoint(point.X, point.Y, ids, idsEngine);
        }

        /// <summary>
        /// Remove the point with id
        /// </summary>
        /// <param name="x">Point value of x</param>
        /// <param name="y">Point value of y</param>
        /// <param name="ids">IDs wanting to remove</param>
        /// <param name="idsEngine">The instance of RTIdsEngine</param>
        private void RemovePoint(double x, double y, IEnumerable<string> ids, RTIdsEngine idsEngine)
        {
            double pointX = x;
            double pointY = y;

            // the RTree file is single percious data type type
            if (this.rTreeFile.IsFloat)
            {
                pointX = Convert.ToSingle(pointX);
                pointY = Convert.ToSingle(pointY);
            }

            RTNode rootNode = this.GetRoot();
            RTPoint pointValue = new RTPoint(pointX, pointY);

            RTPointRecord src = new RTPointRecord();
            src.Point = pointValue;

            // This overload also receives the ids, so only entries with those ids at this location
            // are removed.
            rootNode.Remove(src, ids, idsEngine);
        }

        /// <summary>
        /// Remove the rectangle with id
        /// </summary>
        /// <param name="rectangle">Rectangle wanting to remove</param>
        /// <param name="ids">IDs wanting to remove</param>
        /// <param name="idsEngine">The instance of RTIdsEngine</param>
        private void RemoveRectangle(GeoBound rectangle, IEnumerable<string> ids, RTIdsEngine idsEngine)
        {
            double upperLeftX = rectangle.MinX;
            double upperLeftY = rectangle.MaxY;
            double lowerRightX = rectangle.MaxX;
            double lowerRightY = rectangle.MinY;
            RemoveRectangle(upperLeftX, upperLeftY, lowerRightX, lowerRightY, ids, idsEngine);
        }

        /// <summary>
        /// Remove the rectangle with id
        /// </summary>
        /// <param name="upperLeftX">Rectangle value of upperLeftX</param>
        /// <param name="upperLeftY">Rectangle value of upperLeftY</param>
        /// <param name="lowerRightX">Rectangle value of lowerRightX</param>
        /// <param name="lowerRightY">Rectangle value of lowerRightY</param>
        /// <param name="ids">IDs wanting to remove</param>
        /// <param name="idsEngine">The instance of RTIdsEngine</param>
        private void RemoveRectangle(double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY, IEnumerable<string> ids, RTIdsEngine idsEngine)
        {
            // the RTree file is single percious data type type
            if (this.rTreeFile.IsFloat)
            {
                upperLeftX = Convert.ToSingle(upperLeftX);
                upperLeftY = Convert.ToSingle(upperLeftY);
                lowerRightX = Convert.ToSingle(lowerRightX);
                lowerRightY = Convert.ToSingle(lowerRightY);
            }

            RTNode rootNode = this.GetRoot();
            RTRectangle rectValue = new RTRectangle(upperLeftX, upperLeftY, lowerRightX, lowerRightY);

            RTRectangleRecord src = new RTRectangleRecord();
            src.Rectangle_D = rectValue;

            rootNode.Remove(src, ids, idsEngine);
        }

        /// <summary>
        /// Finalizes an instance of the RtreeIndex class.
        /// </summary>
        ~RtreeIndex()
        {
            // The finalizer passes false, so it never closes files; only an explicit Dispose does.
            Dispose(false);
        }

        /// <summary>
        /// Dispose the instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the instance.
        /// </summary>
        /// <param name="disposing">Whether is disposing.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }
        }

        /// <summary>
        /// To check the index file is valid.
        /// </summary>
        /// <param name="filePath">The index file path.</param>
        /// <returns>The validation result.</returns>
        public static ValidationResult IsValid(string filePath)
        {
            // The index is opened read-only, so checking validity cannot change the file.
            using (RtreeIndex rtree = new RtreeIndex(filePath))
            {
                rtree.Open();
                return new ValidationResult(rtree.IsValid(), string.Empty);
            }
        }

        /// <summary>
        /// Create an empty instance of the RtreeIndex class.
        /// </summary>
        /// <param name="filePath">The index file path.</param>
        /// <param name="dataType">The data type use by the index.</param>
        /// <returns>The instance of the empty RtreeIndex class.</returns>
        public static RtreeIndex CreateEmptyIndexFile(string filePath, RtreeIndexDataType dataType)
        {
            return CreateEmptyIndexFile(filePath, dataType, RtreePageSize.Default);
        }

        /// <summary>
        /// Create an empty instance of the RtreeIndex class.
        /// </summary>
        /// <param name="filePath">The index file path.</param>
        /// <param name="dataType">The data type use by the index.</param>
        /// <param name="pageSize">The page size use by the index.</param>
        /// <returns>The instance of the empty RtreeIndex class.</returns>
        public static RtreeIndex CreateEmptyIndexFile(string filePath, RtreeIndexDataType dataType, RtreePageSize pageSize)
        {
            // If no format is given, new files use single-precision coordinates.
            return CreateEmptyIndexFile(filePath, dataType, pageSize, RtreeIndexDataFormat.Float);
        }

        /// <summary>
        /// Create an empty instance of the RtreeIndex class.
        /// </summary>
        /// <param name="filePath">The path of the spatial index file.</param>
        /// <param name="dataType">The data type use by the spatial index.</param>
        /// <param name="pageSize">The page size use by the spatial index.</param>
        /// <param name="dataFormat">The data format use by the spatial index.</param>
        /// <returns>The instance of the empty RtreeIndex class.</returns>
        public static RtreeIndex CreateEmptyIndexFile(string filePath, RtreeIndexDataType dataType, RtreePageSize pageSize, RtreeIndexDataFormat dataFormat)
        {
            // The parameterless constructor is used only to write the file; the instance returned
            // afterwards is a separate, unopened one with read-write access.
            using (var rtreeCreate = new RtreeIndex())
            {
                bool isFloat = dataFormat == RtreeIndexDataFormat.Float;
                if (!rtreeCreate.CreateIdxFile(filePath, isFloat, pageSize, dataType))
                {
                    throw new InvalidOperationException("Create index file failure.");
                }
            }
            // The companion id file is created only after the tree file was created successfully.
            RTIdsEngine.Create(GetRdsFilename(filePath));

            return new RtreeIndex(filePath, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Gets the rds file name.
        /// </summary>
        /// <param name="idxFilename">The index file name.</param>
        /// <returns>The rds file name.</returns>
        private static string GetRdsFilename(string idxFilename)
        {
            // For any other extension this returns an empty name, so the id file cannot be found.
            string rdsFilename = string.Empty;
            if (idxFilename.EndsWith(".rdx", StringComparison.OrdinalIgnoreCase))
            {
                rdsFilename = Path.ChangeExtension(idxFilename, ".rds");
            }
            else if (idxFilename.EndsWith(".mrdx", StringComparison.OrdinalIgnoreCase))
            {
                rdsFilename = Path.ChangeExtension(idxFilename, ".mrds");
            }

            return rdsFilename;
        }
    }
}
