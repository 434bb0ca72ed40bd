/*
 * Keeps feature bounding boxes in a quadtree so records can be found, replaced and removed by
 * feature id or by rectangle, and saved to or loaded from a file or stream. Build or Load must run
 * first: while the tree is null, IsEmpty is true and Insert, Remove and Update return zero. Each
 * stored item is an IndexRecord pairing a feature id with its bound, and deletes pass that
 * record's own bound back to the tree. Queries test bounding boxes only, so results are candidates
 * rather than exact geometric matches.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System.IO;
using System.Collections;
namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents the quad-tree spatial index.
    /// </summary>
    public class QuadtreeIndex : IdentifierIndex
    {
        /// <summary>
        /// Null until Build or Load runs, and set back to null when a Build is cancelled; IsEmpty
        /// tests exactly this.
        /// </summary>
        private Quadtree tree;
        public QuadtreeIndex()
        {
        }
        protected override void OpenCore()
        {
        }
        protected override void CloseCore()
        {
        }
        /// <summary>
        /// Builds a new spatial index using the specified bounds.
        /// </summary>
        /// <param name="bounds">
        /// The bounds.
        /// </param>
        public override void Build(IEnumerable<GeoBound> bounds)
        {
            ValidationHelper.InputIsNotNull(bounds, "bounds");

            // A fresh tree replaces any earlier one, so Build always reindexes from scratch rather
            // than adding to existing records.
            this.tree = new Quadtree();
            // Materialised once so the total used in the progress events is known up front.
            GeoBound[] boundsArray = bounds.ToArray();
            for (int i = 0; i < boundsArray.Length; i++)
            {
                GeoBound featureBound = boundsArray[i];

                this.Insert(featureBound);

                // Progress is 1-based: for the third of ten bounds both event args carry 3 and 10.
                BuildingSpatialIndexProgressChangedEventArgs spatialEventArgs = new BuildingSpatialIndexProgressChangedEventArgs(featureBound, i + 1, boundsArray.Length);
                this.OnBuildingSpatialIndexProgressChanged(spatialEventArgs);

                BuildingIndexProgressChangedEventArgs eventArgs = new BuildingIndexProgressChangedEventArgs(featureBound, i + 1, boundsArray.Length);
                this.OnBuildingIndexProgressChanged(eventArgs);

                // Only the spatial event's Cancel flag is checked, after the bound is inserted and
                // both events are raised; the partly built tree is then discarded so the index
                // reads as empty.
                if (spatialEventArgs.Cancel)
                {
                    this.tree = null;
                    return;
                }
            }
        }

        /// <summary>
        /// Inserts the bounds.
        /// </summary>
        /// <param name="bounds">The bounds collection.</param>
        /// <returns>The count of successful operation.</returns>
        public override int Insert(IEnumerable<GeoBound> bounds)
        {
            int successCount = 0;

            // Insert never creates a tree; it only adds to one made by Build or Load.
            if (this.IsEmpty)
            {
                return successCount;
            }
            bounds?.ForEach(bound =>
            {
                // A bound whose insertion throws is skipped without notice, so the returned count
                // can be lower than the number of bounds given.
                try
                {
                    this.tree.Insert(bound, new IndexRecord(bound.Id, bound));
                    successCount++;
                }
                catch
                {
                }
            });
            return successCount;
        }

        /// <summary>
        /// Removes the records with the specified feature ids.
        /// </summary>
        /// <param name="featureIds">The feature ids.</param>
        /// <returns>The count of successful operation.</returns>
        public override int Remove(IEnumerable<string> featureIds)
        {
            int result = 0;

            if (this.IsEmpty)
            {
                return result;
            }

            // Lookup by id is a linear scan over every record, so removing k ids from n records
            // takes about k times n comparisons.
            IList list = this.tree.GetAllTreeNodes();
            IndexRecord removeNode = null;
            foreach (var id in featureIds)
            {
                foreach (IndexRecord item in list)
                {
                    if (item.Id == id)
                    {
                        removeNode = item;
                        break;
                    }
                }
                // Dropping the matched record from the local list stops a repeated id from
                // matching the same, already deleted record.
                list.Remove(removeNode);//将查找到的节点,从中删除
                if (removeNode != null)
                {
                    // The tree is searched under the record's stored bound, so the record must
                    // still sit where it was inserted.
                    if (this.tree.Delete(removeNode.Bound, removeNode))
                        result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Updates the records of the specified bounds.
        /// </summary>
        /// <param name="bounds">The bounds of features updated.</param>
        /// <returns>The count of successful operation.</returns>
        public override int Update(IEnumerable<GeoBound> bounds)
        {
            int result = 0;

            if (this.IsEmpty)
            {
                return result;
            }
            IList list = this.tree.GetAllTreeNodes();
            IndexRecord removeNode = null;
            bounds?.ForEach(bound =>
            {
                foreach (IndexRecord item in list)
                {
                    if (item.Id == bound.Id)
                    {
                        removeNode = item;
                        break;
                    }
                }
                // An update deletes the old record and inserts a new one built from the new bound;
                // the count rises only when the delete succeeded.
                if (removeNode != null && this.tree.Delete(removeNode.Bound, removeNode) == true)
                {
                    this.tree.Insert(bound, new IndexRecord(bound.Id, bound));
                    result++;
                }
            });
            return result;
        }

        /// <summary>
        /// Gets a value indicating whether the index has no tree.
        /// </summary>
        public override bool IsEmpty => this.tree == null;
        /// <summary>
        /// Removes the records intersecting the specified geometry.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        public int Remove(Geometry geometry)
        {
            int result = 0;
            // Other geometries are reduced to their bounding box, so every record whose bound
            // meets that box is removed, even one not touching the geometry itself.
            var treeBound = geometry as GeoBound;
            if (treeBound == null)
                treeBound = geometry.GetBound();

            var nodeCollection = this.tree.QueryIntersecting(treeBound);

            foreach (IndexRecord node in nodeCollection)
            {
                result += this.Remove(node);

            }
            return result;
        }

        /// <summary>
        /// Returns 1 when the tree deleted the record, 0 for null or a record not found under its
        /// bound.
        /// </summary>
        public int Remove(IndexRecord indexRecord)
        {
            int result = 0;
            if (indexRecord != null && this.tree.Delete(indexRecord.Bound, indexRecord))
            {
                result++;
            }
            return result;
        }
        /// <summary>
        /// 加载一个现有的空间索引。
        /// </summary>
        public void Load(string filePath)
        {
            // A missing file leaves the current tree, empty or not, as it was.
            if (File.Exists(filePath))
            {
                this.tree = new Quadtree();
                this.tree.LoadQuadNodes(filePath, this.ReadIndexRecord);
            }
        }
        /// <summary>
        /// 加载一个现有的空间索引。
        /// </summary>
        public void Load(Stream stream)
        {
            // Reading always starts at the beginning of the stream whatever its current position,
            // so the stream must be seekable.
            stream.Seek(0, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(stream);
            this.tree = new Quadtree();
            this.tree.LoadQuadNodes(reader, this.ReadIndexRecord);
        }
        /// <summary>
        /// 将当前的空间索引进行存储。
        /// </summary>
        public void Save(string filePath)
        {
            this.tree.SaveQuadNodes(filePath, this.WriteIndexRecord);
        }
        /// <summary>
        /// 将当前的空间索引进行存储。
        /// </summary>
        public void Save(Stream stream)
        {
            // Writing starts at position zero, matching Load(Stream), which also rewinds before
            // reading.
            stream.Seek(0, SeekOrigin.Begin);
            BinaryWriter writer = new BinaryWriter(stream);
            this.tree.SaveQuadNodes(writer, this.WriteIndexRecord);
        }
        /// <summary>
        /// Each record is written as MinX, MaxX, MinY, MaxY and then the id as a length-prefixed
        /// BinaryWriter string; ReadIndexRecord must read the same fields in the same order.
        /// </summary>
        private void WriteIndexRecord(BinaryWriter writer, object node)
        {
            IndexRecord record = (IndexRecord)node;
            writer.Write(record.Bound.MinX);
            writer.Write(record.Bound.MaxX);
            writer.Write(record.Bound.MinY);
            writer.Write(record.Bound.MaxY);
            writer.Write(record.Id);
        }
        private object ReadIndexRecord(BinaryReader reader)
        {
            // Values are assigned into the Bound of a newly constructed record, so a default
            // IndexRecord must already carry a Bound object.
            IndexRecord record = new IndexRecord();
            record.Bound.MinX = reader.ReadDouble();
            record.Bound.MaxX = reader.ReadDouble();
            record.Bound.MinY = reader.ReadDouble();
            record.Bound.MaxY = reader.ReadDouble();
            record.Id = reader.ReadString();
            return record;
        }

        #region 查询
        /// <summary>
        /// Gets the records intersecting the specified geometry.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        public override Collection<IndexRecord> GetRecordsIntersecting(Geometry geometry)
        {
            Collection<IndexRecord> result = null;
            // As in Remove(Geometry), other geometries are queried by their bounding box, so the
            // result can include records that only touch the box.
            if (geometry is GeoBound)
                result = this.tree.QueryIntersecting((GeoBound)geometry);
            else
                result = this.tree.QueryIntersecting(geometry.GetBound());
            return result;
        }

        /// <summary>
        /// Gets the records disjointed from the specified geometry.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        public override Collection<IndexRecord> GetRecordsDisjointed(Geometry geometry)
        {
            Collection<IndexRecord> result = null;
            // Disjointness is judged against the bounding box too, so a record outside the
            // geometry but inside its box is not returned.
            if (geometry is GeoBound)
                result = this.tree.QueryDisjointed((GeoBound)geometry);
            else
                result = this.tree.QueryDisjointed(geometry.GetBound());
            return result;
        }

        /// <summary>
        /// Gets the records to draw.
        /// </summary>
        /// <param name="bound">
        /// The bound.
        /// </param>
        /// <returns>
        /// The records to draw.
        /// </returns>
        public override Collection<IndexRecord> GetRecordsToDraw(GeoBound bound)
        {
            Collection<IndexRecord> query = this.tree.QueryIntersecting(bound);
            return query;
        }
        #endregion

    }

}
