/*
 * Keeps a quadtree of index records, each pairing a feature id with its bounding box, and answers
 * box queries against it. The tree field is the shared state: null means the index is empty, so
 * Insert, Update and Remove by ids do nothing until Build or Load has created a tree. Build fills
 * a new tree and reports progress for each bound. Insert, Update and Remove then edit that tree in
 * place. Save and Load store each record as four doubles followed by the id string.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System.Collections.Generic;

namespace NorvoTix.MapKit.Layers
{
    public class QuadtreeIndex : IdentifierIndex
    {
        /// <summary>
        /// Null until Build or Load runs, and set back to null when Build is cancelled; IsEmpty
        /// reads only this null check, not the record count.
        /// </summary>
        private Quadtree concrete;

        public QuadtreeIndex()
        {
        }

        protected override void OpenCore()
        {
        }

        protected override void CloseCore()
        {
        }

        public override void Build(IEnumerable<GeoBound> bounds)
        {
            ValidationHelper.CheckParamIsNotNull(bounds, "bounds");

            concrete = new Quadtree();
            // Copied to an array so the total count is known for the progress events, for example
            // 3 bounds report 1/3, 2/3 and 3/3.
            GeoBound[] boundsArr = bounds.ToArray();
            for (int i = 0; i < boundsArr.Length; i++)
            {
                GeoBound bound = boundsArr[i];

                Insert(bound);

                BuildingSpatialIndexProgressChangedEventArgs args = new BuildingSpatialIndexProgressChangedEventArgs(bound, i + 1, boundsArr.Length);
                // Both events are raised before any cancel check, so listeners of either one see
                // the item that was just inserted.
                OnBuildingSpatialIndexProgressChanged(args);

                BuildingIndexProgressChangedEventArgs e = new BuildingIndexProgressChangedEventArgs(bound, i + 1, boundsArr.Length);
                OnBuildingIndexProgressChanged(e);

                // Only the spatial index event's Cancel flag is checked. A cancel discards the
                // whole tree, including bounds already inserted, and leaves the index empty.
                if (args.Cancel)
                {
                    concrete = null;
                    break;
                }
            }
        }

        public override int Insert(IEnumerable<GeoBound> bounds)
        {
            int successCount = 0;
            if (IsEmpty)
            {
                return successCount;
            }

            if (bounds != null)
            {
                bounds.ForEach(bound =>
                {
                    // A bound whose insert throws is skipped silently and not counted, so the
                    // return value can be lower than the number of bounds passed in.
                    try
                    {
                        concrete.Insert(bound, new IndexRecord(bound.Id, bound));
                        successCount++;
                    }
                    catch
                    {
                    }
                });
            }
            return successCount;
        }

        public override int Remove(IEnumerable<string> featureIds)
        {
            var result = 0;
            if (IsEmpty)
            {
                return result;
            }

            // Takes one snapshot of all records, and each id is matched against it with a linear
            // scan.
            var list = concrete.QueryAll();
            IndexRecord node = null;
            foreach (var id in featureIds)
            {
                foreach (IndexRecord nd in list)
                {
                    if (nd.Id == id)
                    {
                        node = nd;
                        break;
                    }
                }
                // A matched record is dropped from the snapshot, so later scans are shorter and a
                // repeated id does not match the same record again.
                list.Remove(node);
                if (node != null)
                {
                    // Only removals that the tree reports as successful are counted.
                    if (concrete.Remove(node.Bound, node))
                    {
                        result += 1;
                    }
                }
            }
            return result;
        }

        public override int Update(System.Collections.Generic.IEnumerable<GeoBound> bounds)
        {
            var result = 0;
            if (IsEmpty) { return result; }
            var list = concrete.QueryAll();
            IndexRecord removeNode = null;
            if (bounds != null)
                bounds.ForEach(bound =>
                {
                    // Finds the existing record whose id matches the incoming bound.
                    foreach (IndexRecord node in list)
                    {
                        if (node.Id == bound.Id)
                        {
                            removeNode = node;
                            break;
                        }
                    }
                    if (removeNode != null)
                    {
                        // The new record is inserted only after the old one has been removed. An
                        // id with no match adds nothing, so Update never creates new entries.
                        if (concrete.Remove(removeNode.Bound, removeNode))
                        {
                            concrete.Insert(bound, new IndexRecord(bound.Id, bound));
                            result++;
                        }
                    }
                });
            return result;
        }

        public override bool IsEmpty
        {
            get { return concrete == null; }
        }

        public int Remove(Geometry geometry)
        {
            var result = 0;
            // A GeoBound is used as the query box directly; any other geometry is reduced to its
            // bounding box first.
            var bound = geometry as GeoBound;
            if (bound == null)
            {
                bound = geometry.GetBound();
            }
            // Every record whose box the tree returns for this query is removed, not only one
            // record.
            foreach (var record in concrete.Query(bound))
            {
                result += Remove(record);
            }
            return result;
        }

        public int Remove(IndexRecord indexRecord)
        {
            var result = 0;
            if (indexRecord != null && concrete.Remove(indexRecord.Bound, indexRecord))
            {
                result++;
            }
            return result;
        }

        public void Load(string filePath)
        {
            // When the file does not exist, the current tree is kept unchanged.
            if (File.Exists(filePath))
            {
                concrete = new Quadtree();
                concrete.ReadFrom(filePath, ReadSpatialIndexNode);
            }
        }
        /// <summary>
        /// Reads from the start of the stream whatever its position, so the stream must be
        /// seekable. Replaces any existing tree, as Load from a file does.
        /// </summary>
        public void Load(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            var reader = new BinaryReader(stream);
            concrete = new Quadtree();
            concrete.ReadFrom(reader, ReadSpatialIndexNode);
        }
        public void Save(string filePath)
        {
            concrete.SaveTo(filePath, SaveSpatialIndexNode);
        }
        public void Save(Stream stream)
        {
            // Like Load, this writes from position zero whatever the stream's current position, so
            // the stream must be seekable.
            stream.Seek(0, SeekOrigin.Begin);
            var writer = new BinaryWriter(stream);
            concrete.SaveTo(writer, SaveSpatialIndexNode);
        }

        private void SaveSpatialIndexNode(BinaryWriter writer, object node)
        {
            IndexRecord indexRecord = (IndexRecord)node;
            // The field order here, MinX, MaxX, MinY, MaxY and then Id, must match
            // ReadSpatialIndexNode, or loaded bounds will be read into the wrong fields.
            writer.Write(indexRecord.Bound.MinX); 
            writer.Write(indexRecord.Bound.MaxX); 
            writer.Write(indexRecord.Bound.MinY); 
            writer.Write(indexRecord.Bound.MaxY); 
            writer.Write(indexRecord.Id);
        }

        private object ReadSpatialIndexNode(BinaryReader reader)
        {
            // The record starts with a null id and an empty bound, then each field is filled in
            // the same order that SaveSpatialIndexNode wrote it.
            var indexRecord = new IndexRecord(null, new GeoBound());
            indexRecord.Bound.MinX = reader.ReadDouble();
            indexRecord.Bound.MaxX = reader.ReadDouble();
            indexRecord.Bound.MinY = reader.ReadDouble();
            indexRecord.Bound.MaxY = reader.ReadDouble();
            indexRecord.Id = reader.ReadString();
            return indexRecord;
        }

        public override Collection<IndexRecord> GetRecordsIntersecting(Geometry geometry)
        {
            Collection<IndexRecord> innerIds = null;
            // The match is by bounding box only, so the results are records whose boxes meet the
            // geometry's box, not an exact shape test.
            if (geometry is GeoBound)
                innerIds = concrete.Query((GeoBound)geometry);
            else
                innerIds = concrete.Query(geometry.GetBound());
            return innerIds;
        }

        public override Collection<IndexRecord> GetRecordsDisjointed(Geometry geometry)
        {
            Collection<IndexRecord> outerIds = null;
            // Like GetRecordsIntersecting, this works from the geometry's bounding box, and the
            // tree's NotWithin decides which records are returned.
            if (geometry is GeoBound)
                outerIds = concrete.NotWithin((GeoBound)geometry);
            else
                outerIds = concrete.NotWithin(geometry.GetBound());
            return outerIds;
        }

        public override Collection<IndexRecord> GetRecordsToDraw(GeoBound bound)
        {
            // Runs the same box query that GetRecordsIntersecting uses for a GeoBound.
            return concrete.Query(bound);
        }
    }
}
