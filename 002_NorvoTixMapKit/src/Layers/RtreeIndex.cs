/*
 * Keeps a spatial R-tree in a paged rdx file, paired with an rds id file whose path comes from the
 * rdx extension and which maps the tree's integer record keys to string feature ids. Every edit
 * and query starts by wrapping the first data page as the root node. The caller's bound becomes an
 * RTRectangle with top = MaxY and bottom = MinY, and in float files the coordinates are rounded to
 * single precision. Inserts register the string id first and store the returned integer in the
 * record, and queries resolve it back into IndexRecord pairs. Build writes a fresh tree into temp
 * files and copies them over the originals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Globalization;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Rtree索引。
    /// </summary>
    public partial class RtreeIndex : IdentifierIndex, IDisposable
    {
        /// <summary>
        /// 半径系数。
        /// </summary>
        internal static readonly double Coefficient = 0.5;

        /// <summary>
        /// 是否为空。
        /// </summary>
        private bool isEmptyValue;

        /// <summary>
        /// 文件路径。
        /// </summary>
        private string filePath;

        /// <summary>
        /// Rtree文件标识。
        /// </summary>
        private RTFile rtreeFile;

        /// <summary>
        /// Rtree文件标识。
        /// </summary>
        private RTIdsEngine rtreeIdsFile;

        /// <summary>
        /// 文件访问方式。
        /// </summary>
        private FileAccess fileAccessValue;

        /// <summary>
        /// 索引数据类型。
        /// </summary>
        private RtreeIndexDataType? dataType;

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        public RtreeIndex(string filePath)
            : this(filePath, FileAccess.Read)
        {
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <param name="fileAccess">文件访问方式。</param>
        public RtreeIndex(string filePath, FileAccess fileAccess)
        {
            // The path and access mode are only stored here. No file is opened until OpenCore
            // runs, and both values can still be changed through the properties before that.
            this.filePath = filePath;
            this.fileAccessValue = fileAccess;
            // Only OpenCore changes this, setting it to false once both files report being open.
            this.isEmptyValue = true;

            this.rtreeFile = new RTFile();
            this.rtreeIdsFile = new RTIdsEngine();
        }

        /// <summary>
        /// 是否为空。
        /// </summary>
        public override bool IsEmpty
        {
            get { return this.isEmptyValue; }
        }

        /// <summary>
        /// 文件路径。
        /// </summary>
        public string FilePath
        {
            get { return this.filePath; }
            set { this.filePath = value; }
        }

        /// <summary>
        /// 文件访问方式。
        /// </summary>
        public FileAccess FileAccess
        {
            get { return this.fileAccessValue; }
            set { this.fileAccessValue = value; }
        }

        /// <summary>
        /// 页尺寸。
        /// </summary>
        public RtreePageSize PageSize
        {
            // The page size held by the file object is cast directly to the enum, whereas Build
            // first maps the byte size through a list.
            get { return (RtreePageSize)this.rtreeFile.PageSize; }
        }

        /// <summary>
        /// 数据格式。
        /// </summary>
        public RtreeIndexDataFormat DataFormat
        {
            get { return this.rtreeFile.IsFloat ? RtreeIndexDataFormat.Float : RtreeIndexDataFormat.Double; }
        }

        /// <summary>
        /// 索引数据类型。
        /// </summary>
        public RtreeIndexDataType? DataType
        {
            get { return this.dataType; }
            set { this.dataType = value; }
        }

        /// <summary>
        /// 打开文件。
        /// </summary>
        protected override void OpenCore()
        {
            // 获取文件共享方式
            var share = this.fileAccessValue == FileAccess.Read;

            // 打开rdx文件
            bool isOpen1 = this.rtreeFile.OpenFile(this.filePath, share);

            // 打开rds文件
            string rdsFilePath = GetRdsFilePath(this.filePath);
            // The id file is opened with the same access mode as the index, at the path derived
            // from the rdx extension.
            bool isOpen2 = this.rtreeIdsFile.OpenFile(rdsFilePath, this.fileAccessValue);

            // The data type is read from the first data page's header only when none is set, so a
            // value assigned before opening is kept.
            if (!this.dataType.HasValue)
            {
                // 获取索引数据类型
                RTDataPage firstPage = this.rtreeFile.GetFirstDataPage();
                this.dataType = (RtreeIndexDataType)firstPage.DataPageHeaderReadFirstData();
            }

            if (isOpen1 && isOpen2 && isOpen1)
            {
                this.isEmptyValue = false;
            }
        }

        /// <summary>
        /// 关闭文件。
        /// </summary>
        protected override void CloseCore()
        {
            // Clearing the data type makes the next OpenCore read it again from the file.
            this.dataType = null;

            this.rtreeFile.CloseFile();
            this.rtreeIdsFile.CloseFile();
        }

        /// <summary>
        /// Flush操作。
        /// </summary>
        public void Flush()
        {
            bool flushResult = false;

            // Only the rdx flush result decides whether this throws; a null rtreeFile leaves the
            // flag false and also throws.
            if (this.rtreeFile != null)
            {
                flushResult = this.rtreeFile.RTFileFlush();
                this.rtreeIdsFile.RTFlush();
            }

            if (!flushResult)
            {
                throw new InvalidOperationException("Error on Flush.");
            }
        }

        /// <summary>
        /// 通过空间数据构建索引。
        /// </summary>
        /// <param name="bounds">边界范围。</param>
        public override void Build(IEnumerable<GeoBound> bounds)
        {
            ValidationHelper.NotNull(bounds, "bounds");

            // The rebuilt tree goes to temp_ copies beside the index, so the live files stay
            // untouched until every bound is inserted. Example: roads.rdx gives temp_roads.rdx and
            // temp_roads.rds.
            string tempRdxPath = Path.Combine(new FileInfo(this.filePath).Directory.FullName, string.Format("temp_{0}", Path.GetFileName(this.filePath)));
            string tempRdsPath = Path.Combine(new FileInfo(this.filePath).Directory.FullName, string.Format("temp_{0}", Path.GetFileName(GetRdsFilePath(this.filePath))));

            // The input is enumerated once so that the progress events can report the total count.
            var array = bounds.ToArray();

            // 创建文件.
            CreateEmptyIndexFile(tempRdxPath, this.dataType.HasValue ? this.dataType.Value : RtreeIndexDataType.Rectangle, this.IsOpened ? (RtreePageSize)(Array.IndexOf(new[] { 4096, 8192, 16384, 32768 }, this.rtreeFile.PageSize) + 1) : RtreePageSize.Default, this.IsOpened ? this.DataFormat : RtreeIndexDataFormat.Float);
            // The current files are closed so the same file objects can be reopened on the temp
            // paths; every insert below goes to the temp tree.
            this.rtreeFile.CloseFile();
            this.rtreeIdsFile.CloseFile();

            // If either temp file fails to open, nothing is inserted or copied, and the index is
            // only reopened on its original path at the end.
            bool isOpen1 = this.rtreeFile.OpenFile(tempRdxPath, false);
            bool isOpen2 = this.rtreeIdsFile.OpenFile(tempRdsPath, FileAccess.ReadWrite);
            if (isOpen1 & isOpen2)
            {
                // Inserting.
                for (int i = 0; i < array.Length; i++)
                {
                    GeoBound bound = array[i];

                    // Both progress events carry the same bound and a one-based position, for
                    // example 3 of 10, but only the spatial-index event's Cancel flag is checked.
                    BuildingSpatialIndexProgressChangedEventArgs e = new BuildingSpatialIndexProgressChangedEventArgs(bound, i + 1, array.Length);
                    this.OnBuildingSpatialIndexProgressChanged(e);

                    BuildingIndexProgressChangedEventArgs indexProgressChangedEventArgs = new BuildingIndexProgressChangedEventArgs(bound, i + 1, array.Length);
                    this.OnBuildingIndexProgressChanged(indexProgressChangedEventArgs);

                    // On cancel the temp files are closed and deleted. The original files, whose
                    // path was never changed, are then reopened, so the old index stays as it was.
                    if (e.Cancel)
                    {
                        this.CloseCore();
                        File.Delete(tempRdxPath);
                        File.Delete(tempRdsPath);

                        this.Open(true);
                        return;
                    }

                    // The bound that gets inserted is read back from the event args, not from the
                    // array.
                    this.Insert(e.CurrentBound);
                }

                // The temp files must be closed before File.Copy overwrites the originals; the
                // copies replace both the rdx and the rds file.
                this.CloseCore();

                File.Copy(tempRdxPath, this.filePath, true);
                File.Copy(tempRdsPath, GetRdsFilePath(this.filePath), true);

                File.Delete(tempRdxPath);
                File.Delete(tempRdsPath);
            }

            // Whether or not the build ran, the index ends reopened on this.filePath.
            this.Open(true);
        }

        #region Edit

        /// <summary>
        /// 删除个多个边界范围。
        /// </summary>
        /// <param name="featureIds">待删除对象的Id集合。</param>
        /// <returns>成功删除的数量。</returns>
        public override int Remove(IEnumerable<string> featureIds)
        {
            int successCount = 0;
            // Each id triggers a fresh walk that collects all records of the tree, so removing n
            // ids reads the whole tree n times.
            foreach (var featureId in featureIds)
            {
                // The record is looked up by its feature id and then removed as stored, point or
                // rectangle, because the tree finds entries by location and not by id.
                ArrayList records = new ArrayList();
                this.GetRooteDataPage().CollectRecords(ref records);
                // A record's Data holds the integer key that AddToIndex returned at insert, and
                // QueryById turns it back into the string id. Only the first match is removed, so
                // a duplicated id loses one entry per call.
                RTRecord resultRecord = records.Cast<RTRecord>().FirstOrDefault(r => this.rtreeIdsFile.QueryById((int)r.Data) == featureId);
                if (resultRecord != null)
                {
                    // The count rises only when the root reports success; an id that is not found
                    // adds nothing.
                    bool flag = this.GetRooteDataPage().Remove(resultRecord);
                    if (flag)
                    {
                        successCount++;
                    }
                }
            }

            return successCount;
        }

        /// <summary>
        /// 在索引中插入新的边界范围。
        /// </summary>
        /// <param name="bounds">待插入的边界范围。</param>
        /// <returns>插入成功的个数。</returns>
        public override int Insert(IEnumerable<GeoBound> bounds)
        {
            int successCount = 0;
            // A null sequence is accepted and yields 0.
            if (bounds != null)
            {
                bounds.ForEach(bound =>
                {
                    // A null data type falls to the default branch, so the bound is stored as a
                    // rectangle.
                    switch (this.dataType)
                    {
                        case RtreeIndexDataType.Point:
                            // Point indexes keep only the bound's UpperLeft corner, so a bound of
                            // any size becomes a single point.
                            bool isOneElement = this.RTreeInsertOnlyOne(new GeoPoint(bound.UpperLeft), bound.Id);
                            if (isOneElement)
                            {
                                successCount++;
                            }

                            break;

                        case RtreeIndexDataType.Rectangle:
                        default:
                            bool isTwoElement = this.RTreeInsertOnlyOne(bound, bound.Id);
                            if (isTwoElement)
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
        /// 更新边界范围。
        /// </summary>
        /// <param name="bounds">边界范围。</param>
        /// <returns>更新成功的数量。</returns>
        public override int Update(IEnumerable<GeoBound> bounds)
        {
            int updateCount = 0;
            foreach (var bound in bounds)
            {
                // The bound is reinserted, as a point or rectangle by the data type, only when the
                // entry stored for its id was removed; the reinsert's result is not checked, and
                // the count still goes up.
                bool isOneElement = this.Remove(bound.Id) > 0;

                if (isOneElement)
                {
                    this.Insert(bound);
                    updateCount++;
                }
            }

            return updateCount;
        }

        /// <summary>
        /// 索引插入对象核心实现。
        /// </summary>
        /// <param name="x">x坐标。</param>
        /// <param name="y">y坐标。</param>
        /// <param name="ids">ID的集合。</param>
        /// <param name="autoFillFileSpace">Id索引引擎。</param>
        private void RInsertImpl(double x, double y, IEnumerable<string> ids, RTIdsEngine autoFillFileSpace)
        {
            // In a float file the coordinates are rounded to single precision but kept in doubles,
            // so the record matches the file's precision.
            if (this.rtreeFile.IsFloat)
            {
                x = Convert.ToSingle(x);
                y = Convert.ToSingle(y);
            }

            RTNode rootNode = this.GetRooteDataPage();

            RTPoint point = new RTPoint(x, y);
            RTPointRecord newRecord = new RTPointRecord();
            newRecord.Point = point;

            // This path passes the id strings and the id engine to the node's Insert, instead of
            // first calling AddToIndex and storing the key in the record as RTreeInsertOnlyOne
            // does.
            rootNode.Insert(newRecord, ids, autoFillFileSpace);
        }

        /// <summary>
        /// 索引插入对象核心实现。
        /// </summary>
        /// <param name="left">左x坐标。</param>
        /// <param name="up">上y坐标。</param>
        /// <param name="right">右x坐标。</param>
        /// <param name="bottom">下y坐标。</param>
        /// <param name="autoFillFileSpace">Id索引引擎。</param>
        /// <param name="ids">ID的集合。</param>
        private void RInsertImpl(double left, double up, double right, double bottom, IEnumerable<string> ids, RTIdsEngine autoFillFileSpace)
        {
            if (this.rtreeFile.IsFloat)
            {
                left = Convert.ToSingle(left);
                up = Convert.ToSingle(up);
                right = Convert.ToSingle(right);
                bottom = Convert.ToSingle(bottom);
            }

            RTNode rootNode = this.GetRooteDataPage();

            // The rectangle takes left, top, right, bottom, and its callers pass MinX, MaxY, MaxX,
            // MinY.
            RTRectangle rectangle = new RTRectangle(left, up, right, bottom);

            RTRectangleRecord newRecord = new RTRectangleRecord();
            newRecord.Rectangle_D = rectangle;

            rootNode.Insert(newRecord, ids, autoFillFileSpace);
        }

        #endregion

        /// <summary>
        /// 查询所有与指定geometry相交的Id、几何对象对。
        /// </summary>
        /// <param name="geometry">查询边框。</param>
        /// <returns>符合条件的Id、几何对象对。</returns>
        public override Collection<IndexRecord> GetRecordsIntersecting(Geometry geometry)
        {
            // Any geometry other than a GeoBound is reduced to its bounding box, so the test
            // compares box against box.
            GeoBound bound = geometry as GeoBound;
            if (bound == null)
            {
                bound = geometry.GetBound();
            }

            Collection<IndexRecord> returnCollection = new Collection<IndexRecord>();
            // A closed index returns an empty collection, but the bound has already been computed
            // from the geometry by this point.
            if (!this.IsOpened)
            {
                return returnCollection;
            }

            // Example: a bound with MinX 1, MinY 2, MaxX 3, MaxY 4 gives RTRectangle(1, 4, 3, 2),
            // with top above bottom.
            double left = bound.MinX;
            double top = bound.MaxY;
            double right = bound.MaxX;
            double bottom = bound.MinY;

            RTNode root = this.GetRooteDataPage();
            //// non_floating
            RTRectangle rectangle = new RTRectangle(left, top, right, bottom);

            //// floating
            if (this.rtreeFile.IsFloat)
            {
                // In float files the query corners are narrowed to float, the same rounding that
                // inserts apply to stored coordinates.
                rectangle = new RTRectangle((float)left, (float)top, (float)right, (float)bottom);
            }

            ArrayList idArray = new ArrayList();
            // Overlaps appends each matching record to idArray. The list is then sorted by the
            // records' own comparison before the ids are looked up.
            root.Overlaps(rectangle, ref idArray);
            idArray.Sort();

            returnCollection = new Collection<IndexRecord>();
            foreach (RTRecord item in idArray)
            {
                // Each record's integer key is turned back into its string id, and its stored
                // geometry is reported as a GeoBound through GetRectangle.
                var id = this.rtreeIdsFile.QueryById((int)item.Data);
                var whole_left = RTHelpFunc.ConvertToBound(item.GetRectangle());
                IndexRecord record = new IndexRecord(id, whole_left);
                returnCollection.Add(record);
            }

            return returnCollection;
        }

        /// <summary>
        /// 根据可视范围边框，计算在此范围内显示的要素Id。
        /// </summary>
        /// <param name="bound">查询边框。</param>
        /// <returns>返回符合条件的Id、几何对象对。</returns>
        public override Collection<IndexRecord> GetRecordsToDraw(GeoBound bound)
        {
            // This query opens the index itself, whereas the other queries return an empty result
            // when the index is closed.
            this.Open();

            Collection<IndexRecord> returnCollection = new Collection<IndexRecord>();
            double left = bound.MinX;
            double top = bound.MaxY;
            double right = bound.MaxX;
            double bottom = bound.MinY;
            RTNode root = this.GetRooteDataPage();

            RTRectangle rectangle = new RTRectangle(left, top, right, bottom);

            if (this.rtreeFile.IsFloat)
            {
                rectangle = new RTRectangle((float)left, (float)top, (float)right, (float)bottom);
            }

            ArrayList idArray = new ArrayList();
            root.Overlaps(rectangle, ref idArray);
            idArray.Sort();
            returnCollection = new Collection<IndexRecord>();
            foreach (RTRecord item in idArray)
            {
                string id = this.rtreeIdsFile.QueryById((int)item.Data);
                var whole_left = RTHelpFunc.ConvertToBound(item.GetRectangle());
                // Only this query also writes the id onto the returned bound.
                whole_left.Id = id;
                IndexRecord record = new IndexRecord(id, whole_left);
                returnCollection.Add(record);
            }

            return returnCollection;
        }

        /// <summary>
        /// 查询所有与指定geometry相离的Id、几何对象对。
        /// </summary>
        /// <param name="geometry">查询边框。</param>
        /// <returns>返回查询结果的Id、几何对象对。</returns>
        public override Collection<IndexRecord> GetRecordsDisjointed(Geometry geometry)
        {
            // The disjoint query uses the double corners as given, with no float narrowing and no
            // sorting, so results come in the order Disjointed produced them.
            GeoBound bound = geometry as GeoBound != null ? (GeoBound)geometry : geometry.GetBound();

            double left = bound.MinX;
            double top = bound.MaxY;
            double right = bound.MaxX;
            double bottom = bound.MinY;

            Collection<IndexRecord> returnCollection = new Collection<IndexRecord>();

            if (!this.IsOpened)
            {
                return returnCollection;
            }

            RTNode root = this.GetRooteDataPage();
            //// non_floating
            RTRectangle rectangle = new RTRectangle(left, top, right, bottom);
            ArrayList idArray = new ArrayList();
            root.Disjointed(rectangle, ref idArray);
            foreach (RTRecord item in idArray)
            {
                var id = this.rtreeIdsFile.QueryById((int)item.Data);
                var whole_left = RTHelpFunc.ConvertToBound(item.GetRectangle());
                returnCollection.Add(new IndexRecord(id, whole_left));
            }

            return returnCollection;
        }

        /// <summary>
        /// Contains returns a list of all items in this rtree that are contained by rect.
        /// </summary>
        /// <param name="bound">查询边框。</param>
        /// <returns>符合条件的Id、几何对象对。</returns>
        public Collection<IndexRecord> GetIdsWithin(GeoBound bound)
        {
            double left = bound.MinX;
            double top = bound.MaxY;
            double right = bound.MaxX;
            double bottom = bound.MinY;
            Collection<IndexRecord> returnCollection = new Collection<IndexRecord>();
            if (!this.IsOpened)
            {
                return returnCollection;
            }

            RTNode root = this.GetRooteDataPage();
            //// non_floating
            RTRectangle rectangle = new RTRectangle(left, top, right, bottom);

            ArrayList idArray = new ArrayList();
            // Within fills the list, and like the disjoint query this one skips float narrowing
            // and sorting.
            root.Within(rectangle, ref idArray);
            foreach (RTRecord item in idArray)
            {
                var id = this.rtreeIdsFile.QueryById((int)item.Data);
                var whole_left = RTHelpFunc.ConvertToBound(item.GetRectangle());
                returnCollection.Add(new IndexRecord(id, whole_left));
            }

            return returnCollection;
        }

        /// <summary>
        /// 根据点对象查询最近邻的索引。
        /// </summary>
        /// <param name="point">指定点对象。</param>
        /// <param name="maxReturningCount">最大返回数量。</param>
        /// <returns>返回结果集。</returns>
        public Collection<IndexRecord> GetIdsNearestTo(GeoPoint point, int maxReturningCount)
        {
            Collection<IndexRecord> returnCollection = new Collection<IndexRecord>();
            if (!this.IsOpened)
            {
                return returnCollection;
            }

            RTPoint rtPoint = new RTPoint(point.X, point.Y);
            // The root is loaded through RTNode.RTreeLoadNode rather than GetRooteDataPage.
            // NearestQuery is then called on it and also receives it as an argument.
            RTDataPage rootPage = this.rtreeFile.GetFirstDataPage();
            RTNode rootPageAsNode = RTNode.RTreeLoadNode(rootPage);

            // The result count is capped by the number of records, the same value GetCount
            // returns.
            int levelCount = rootPageAsNode.GetRecordCount();
            if (levelCount < maxReturningCount)
            {
                // Example: with 3 records and a request for 10, NearestQuery is asked for 3.
                maxReturningCount = levelCount;
            }

            ArrayList arrayList = rootPageAsNode.NearestQuery(rtPoint, rootPageAsNode, maxReturningCount);
            foreach (RTRecord item in arrayList)
            {
                var id = this.rtreeIdsFile.QueryById((int)item.Data);
                var whole_left = RTHelpFunc.ConvertToBound(item.GetRectangle());
                IndexRecord record = new IndexRecord(id, whole_left);
                returnCollection.Add(record);
            }

            return returnCollection;
        }

        /// <summary>
        /// 获得根节点。
        /// </summary>
        /// <returns>根节点.</returns>
        internal RTNode GetRooteDataPage()
        {
            // The first data page is the root. The node wrapper is built fresh on every call and
            // never cached.
            RTDataPage root = this.rtreeFile.GetFirstDataPage();

            RTNode rootNode;
            // An indicator of 1 wraps the page as an RTLeaf; any other value wraps it as an
            // RTChild.
            if (root.DataPageHeaderReadndicator() == 1)
            {
                rootNode = new RTLeaf((RTLeafPage)root);
            }
            else
            {
                rootNode = new RTChild((RTChildPage)root);
            }

            return rootNode;
        }

        /// <summary>
        /// 获得索引中的Id个数。
        /// </summary>
        /// <returns>索引Id个数。</returns>
        public int GetCount()
        {
            if (!this.IsOpened)
            {
                return 0;
            }

            RTNode root = this.GetRooteDataPage();
            // The count comes from the root node's GetRecordCount, and a closed index reports 0.
            int count = root.GetRecordCount();
            return count;
        }

        /// <summary>
        /// 设置页尺寸。
        /// </summary>
        /// <param name="pageSize">页尺寸。</param>
        private void SetPageSize(RtreePageSize pageSize)
        {
            // Sizes are in bytes: KB4 is 4096, KB16 is 16384 and KB32 is 32768, while Default or
            // any other value gives 8192. Only the file object's field is set, and
            // CreateEmptyIndexFile calls this before creating the file.
            switch (pageSize)
            {
                case RtreePageSize.KB4: this.rtreeFile.PageSize = 4 * 1024; break;
                case RtreePageSize.KB16: this.rtreeFile.PageSize = 16 * 1024; break;
                case RtreePageSize.KB32: this.rtreeFile.PageSize = 32 * 1024; break;
                case RtreePageSize.Default:
                default: this.rtreeFile.PageSize = 8 * 1024; break;
            }
        }

        /// <summary>
        /// 检查当前树的合法性。
        /// </summary>
        /// <returns>树的合法性。</returns>
        private bool RTreeIsValid()
        {
            RTNode root = this.GetRooteDataPage();
            bool result = root.IsValid();
            return result;
        }

        /// <summary>
        /// 插入点集合边界。
        /// </summary>
        /// <param name="point">节点对象。</param>
        /// <param name="fileId">id。</param>
        /// <returns>插入结果。</returns>
        private bool RTreeInsertOnlyOne(GeoPoint point, string fileId)
        {
            double x = point.X;
            double y = point.Y;
            if (this.rtreeFile.IsFloat)
            {
                x = Convert.ToSingle(x);
                y = Convert.ToSingle(y);
            }

            // The string id is registered in the id file first. The returned integer is what the
            // record stores and what queries later resolve with QueryById.
            int id = this.rtreeIdsFile.AddToIndex(fileId);
            RTRecordHeader header;
            // The header size is the point struct's size for the file's format, float or double.
            header.Size = (ushort)RTPoint.GetStructSize(this.rtreeFile.IsFloat);
            header.EmbeddedPointersCount = 4;
            header.PersonalDataSize = 0;

            RTPoint newPoint = new RTPoint(x, y);
            RTPointRecord record = new RTPointRecord(header, newPoint, id);

            RTNode root = this.GetRooteDataPage();
            RTNode[] nodes = new RTNode[0];
            // The upsert starts at the root with an empty node array passed by reference, and its
            // success flag becomes this method's result.
            return root.RTreePageUpsert(record, ref nodes);
        }

        /// <summary>
        /// 插入区域集合边界。
        /// </summary>
        /// <param name="bound">边界对象。</param>
        /// <param name="fileId">文件Id。</param>
        /// <returns>插入结果。</returns>
        private bool RTreeInsertOnlyOne(GeoBound bound, string fileId)
        {
            double left = bound.MinX;
            double top = bound.MaxY;
            double right = bound.MaxX;
            double bottom = bound.MinY;
            if (this.rtreeFile.IsFloat)
            {
                left = Convert.ToSingle(left);
                top = Convert.ToSingle(top);
                right = Convert.ToSingle(right);
                bottom = Convert.ToSingle(bottom);
            }

            int id = this.rtreeIdsFile.AddToIndex(fileId);
            RTRecordHeader header;
            header.Size = (ushort)RTRectangle.GetStructSize(this.rtreeFile.IsFloat);
            header.EmbeddedPointersCount = 4;
            header.PersonalDataSize = 0;
            RTRectangle newRectangle = new RTRectangle(left, top, right, bottom);
            RTRectangleRecord record = new RTRectangleRecord(header, newRectangle, id);

            RTNode root = this.GetRooteDataPage();
            RTNode[] nodes = new RTNode[0];
            return root.RTreePageUpsert(record, ref nodes);
        }

        /// <summary>
        /// 从当前树中删除一个point。
        /// </summary>
        /// <param name="point">节点对象。</param>
        /// <returns>删除结果。</returns>
        private bool RTreeRemoveOnlyOne(GeoPoint point)
        {
            double x = point.X;
            double y = point.Y;
            if (this.rtreeFile.IsFloat)
            {
                x = Convert.ToSingle(x);
                y = Convert.ToSingle(y);
            }

            RTNode root = this.GetRooteDataPage();
            RTPoint newPoint = new RTPoint(x, y);
            // Only the geometry is set on the removal record; no id key is given to Remove.
            RTPointRecord aRecord = new RTPointRecord();
            aRecord.Point = newPoint;

            bool result = root.Remove(aRecord);
            return result;
        }

        /// <summary>
        /// 从当前树中删除一个范围。
        /// </summary>
        /// <param name="bound">待删除范围。</param>
        /// <returns>删除结果。</returns>
        private bool RTreeRemoveOnlyOne(GeoBound bound)
        {
            double left = bound.MinX;
            double top = bound.MaxY;
            double right = bound.MaxX;
            double bottom = bound.MinY;

            if (this.rtreeFile.IsFloat)
            {
                left = Convert.ToSingle(left);
                top = Convert.ToSingle(top);
                right = Convert.ToSingle(right);
                bottom = Convert.ToSingle(bottom);
            }

            RTNode root = this.GetRooteDataPage();
            RTRectangle rect = new RTRectangle(left, top, right, bottom);
            RTRectangleRecord aRecord = new RTRectangleRecord();
            aRecord.Rectangle_D = rect;

            bool result = root.Remove(aRecord);
            return result;
        }

        /// <summary>
        /// 创建空索引文件.
        /// </summary>
        /// <param name="filePath">文件路径.</param>
        /// <param name="pageSize">页尺寸.</param>
        /// <param name="dataType">数据类型.</param>
        /// <param name="dataFormat">数据格式.</param>
        /// <returns>创建是否成功.</returns>
        private bool CreateEmptyIndexFile(string filePath, RtreePageSize pageSize, RtreeIndexDataType dataType, RtreeIndexDataFormat dataFormat)
        {
            // The page size goes onto this instance's file object before creation, and the file is
            // closed afterwards, so it ends closed.
            this.SetPageSize(pageSize);
            bool result = this.rtreeFile.CreateRtreeFile(filePath, dataType, dataFormat == RtreeIndexDataFormat.Float);
            this.rtreeFile.CloseFile();

            return result;
        }

        /// <summary>
        /// 分析添加对象类型，执行相应操作。
        /// </summary>
        /// <param name="geometry">待添加的对象。</param>
        /// <param name="id">id。</param>
        internal void AddGeometryDependingOnType(Geometry geometry, string id)
        {
            // Points are inserted as points, and every other geometry type by its bounding box,
            // each with a one-element id array.
            WellKnownType type = geometry.WellKnownType;
            if (type == WellKnownType.Point)
            {
                this.RInsertImpl((GeoPoint)geometry, new string[] { id }, this.rtreeIdsFile);
            }
            else
            {
                GeoBound bound = geometry.GetBound();
                this.RInsertImpl(bound, new string[] { id }, this.rtreeIdsFile);
            }
        }

        /// <summary>
        /// 索引插入对象核心实现。
        /// </summary>
        /// <param name="point">待插入的点对象。</param>
        /// <param name="ids">ID的集合。</param>
        /// <param name="autoFillFileSpace">Id索引引擎。</param>
        private void RInsertImpl(GeoPoint point, IEnumerable<string> ids, RTIdsEngine autoFillFileSpace)
        {
            this.RInsertImpl(point.X, point.Y, ids, autoFillFileSpace);
        }

        /// <summary>
        /// 索引插入对象核心实现。
        /// </summary>
        /// <param name="bounds">边界范围。</param>
        /// <param name="ids">ID的集合。</param>
        /// <param name="autoFillFileSpace">Id索引引擎。</param>
        private void RInsertImpl(GeoBound bounds, IEnumerable<string> ids, RTIdsEngine autoFillFileSpace)
        {
            double left = bounds.MinX;
            double top = bounds.MaxY;
            double right = bounds.MaxX;
            double bottom = bounds.MinY;

            this.RInsertImpl(left, top, right, bottom, ids, autoFillFileSpace);
        }

        /// <summary>
        /// GetRDSPath.
        /// </summary>
        /// <param name="rdxPath">RTREE索引文件路径.</param>
        /// <returns>RDS路径.</returns>
        private static string GetRdsFilePath(string rdxPath)
        {
            string rdsPath = string.Empty;
            // Example: roads.rdx becomes roads.rds and roads.mrdx becomes roads.mrds. The match
            // ignores case, and any other extension leaves the result empty.
            if (rdxPath.EndsWith(".rdx", StringComparison.OrdinalIgnoreCase))
            {
                rdsPath = Path.ChangeExtension(rdxPath, ".rds");
            }

            if (rdxPath.EndsWith(".mrdx", StringComparison.OrdinalIgnoreCase))
            {
                rdsPath = Path.ChangeExtension(rdxPath, ".mrds");
            }

            return rdsPath;
        }

        #region 实现 IDisposable

        /// <summary>
        /// Finalizes an instance of the <see cref="RtreeIndex"/> class.
        /// </summary>
        ~RtreeIndex()
        {
            // The finalizer passes false, so it does not call Close; only an explicit Dispose
            // closes the files.
            this.Dispose(false);
        }

        /// <summary>
        /// 资源处理。
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///  资源处理。
        /// </summary>
        /// <param name="disposing">是否执行处理。</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }
        }
        #endregion

        #region 验证数据库有效性
        /// <summary>
        /// 验证Rtree数据是否合法。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <returns>数据合法状态。</returns>
        public static ValidationResult IsValid(string filePath)
        {
            // The single-argument constructor opens the files read-only, and the using block
            // closes them. The message in the result is always empty.
            using (RtreeIndex index = new RtreeIndex(filePath))
            {
                index.Open();
                bool flag = index.RTreeIsValid();
                return new ValidationResult(flag, string.Empty);
            }
        }
        #endregion

        #region 创建空数据文件

        /// <summary>
        /// 创建空索引文件。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <param name="dataType">索引数据类型。</param>
        /// <returns>Rtree索引对象。</returns>
        public static RtreeIndex CreateEmptyIndexFile(string filePath, RtreeIndexDataType dataType)
        {
            // The defaults chain down the overloads: Default page size here, then Float format in
            // the next overload.
            return CreateEmptyIndexFile(filePath, dataType, RtreePageSize.Default);
        }

        /// <summary>
        /// 创建空索引文件。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <param name="dataType">索引数据类型。</param>
        /// <param name="pageSize">页尺寸。</param>
        /// <returns>Rtree索引对象。</returns>
        public static RtreeIndex CreateEmptyIndexFile(string filePath, RtreeIndexDataType dataType, RtreePageSize pageSize)
        {
            return CreateEmptyIndexFile(filePath, dataType, pageSize, RtreeIndexDataFormat.Float);
        }

        /// <summary>
        /// 创建空索引文件。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <param name="dataType">索引数据类型。</param>
        /// <param name="pageSize">页尺寸。</param>
        /// <param name="dataFormat">数据格式。</param>
        /// <returns>Rtree索引对象。</returns>
        public static RtreeIndex CreateEmptyIndexFile(string filePath, RtreeIndexDataType dataType, RtreePageSize pageSize, RtreeIndexDataFormat dataFormat)
        {
            // A temporary index writes and closes the rdx file, and a failed creation throws
            // before the rds file is made.
            using (RtreeIndex index = new RtreeIndex())
            {
                bool result = index.CreateEmptyIndexFile(filePath, pageSize, dataType, dataFormat);
                if (!result)
                {
                    throw new InvalidOperationException("Create index file failure.");
                }
            }

            //// Create Rtree Ids Reference File
            string rdsPath = GetRdsFilePath(filePath);
            // The id file is created at the matching rds or mrds path.
            RTIdsEngine.CreateRtreeIdsFile(rdsPath);

            // The returned index is set for ReadWrite but is not opened by this method.
            return new RtreeIndex(filePath, FileAccess.ReadWrite);
        }

        #endregion
    }
}
