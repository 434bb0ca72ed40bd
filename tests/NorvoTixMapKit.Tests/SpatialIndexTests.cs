/*
 * Checks the on-disk R-tree index and the in-memory quadtree index by inserting named boxes,
 * querying them by bound, nearness and containment, and removing, moving or rebuilding them. Each
 * test gets its own temporary folder: the constructor creates it and Dispose deletes it with every
 * index file written there. The Bound helper tags each GeoBound with an Id, and the queries return
 * that Id so results can be compared as sorted id lists.
 */
using System;
using System.IO;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    public class SpatialIndexTests : IDisposable
    {
        /// <summary>
        /// The "N" format writes the GUID as 32 hex digits with no hyphens, so each test instance
        /// gets a folder name no other run shares.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ntx-index-" + Guid.NewGuid().ToString("N"));

        public SpatialIndexTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive flag is needed because the folder still holds index files; without it
            // Delete throws on a non-empty directory.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RtreeIndexFileFindsIdsByBoundAndNearestAfterReopening()
        {
            string path = Path.Combine(folder, "parcels.rdx");
            // The file is created empty and has to be opened before anything can be inserted.
            using (RtreeIndex index = RtreeIndex.CreateEmptyIndexFile(path, RtreeIndexDataType.Rectangle))
            {
                index.Open();
                // Insert returns how many records it added, here all 3.
                Assert.Equal(3, index.Insert(new[] { Bound("1", 0, 0, 1, 1), Bound("2", 5, 5, 6, 6), Bound("3", 9, 9, 10, 10) }));
                // Flush before Close so that, on reopening, the three records are read back from
                // the file.
                index.Flush();
                index.Close();

                index.Open();
                // The query 0..5.5 holds box 1 whole and overlaps box 2 (5..6) from 5 to 5.5; box
                // 3 at 9..10 lies outside. The ids are sorted because the index gives no fixed
                // order.
                Assert.Equal(new[] { "1", "2" }, index.GetRecordsIntersecting(new GeoBound(0, 0, 5.5, 5.5)).Select(r => r.Id).OrderBy(id => id));
                // Box 3 contains the point (9.5, 9.5), so it is the single nearest record.
                Assert.Equal("3", index.GetIdsNearestTo(new GeoPoint(9.5, 9.5), 1).Single().Id);
                // Remove returns the number of records removed; the count then drops from 3 to 2.
                Assert.Equal(1, index.Remove("2"));
                Assert.Equal(2, index.GetCount());
                Assert.Equal(new[] { "1" }, index.GetRecordsIntersecting(new GeoBound(0, 0, 5.5, 5.5)).Select(r => r.Id));
            }
        }

        [Fact]
        public void RtreeIndexBuildKeepsPageSizeAndDoublePrecision()
        {
            // The page size and the double-precision format are chosen when the file is created.
            using (RtreeIndex index = RtreeIndex.CreateEmptyIndexFile(Path.Combine(folder, "fine.rdx"), RtreeIndexDataType.Rectangle, RtreePageSize.KB4, RtreeIndexDataFormat.Double))
            {
                index.Open();
                RtreePageSize pageSize = index.PageSize;
                // The page size is read before Build, so the next assert shows that rebuilding
                // keeps it.
                index.Build(new[] { Bound("1", 0, 0, 1, 1) });
                Assert.Equal(pageSize, index.PageSize);
                Assert.Equal(RtreeIndexDataFormat.Double, index.DataFormat);
            }
        }

        [Fact]
        public void RtreeIndexStaysUsableAfterACancelledBuild()
        {
            using (RtreeIndex index = RtreeIndex.CreateEmptyIndexFile(Path.Combine(folder, "kept.rdx"), RtreeIndexDataType.Rectangle))
            {
                index.Open();
                index.Insert(Bound("1", 0, 0, 1, 1));
                // The handler cancels at the first progress report, so record 2 is never built in
                // and record 1, inserted earlier, must still be found.
                index.BuildingSpatialIndexProgressChanged += (sender, e) => e.Cancel = true;
                index.Build(new[] { Bound("2", 5, 5, 6, 6) });
                Assert.Equal(new[] { "1" }, index.GetRecordsIntersecting(new GeoBound(0, 0, 10, 10)).Select(r => r.Id));
            }
        }

        [Fact]
        public void RtreeIndexReturnsALongId()
        {
            // An id of 600 characters must come back whole from a query.
            string id = new string('x', 600);
            using (RtreeIndex index = RtreeIndex.CreateEmptyIndexFile(Path.Combine(folder, "long.rdx"), RtreeIndexDataType.Rectangle))
            {
                index.Open();
                index.Insert(Bound(id, 0, 0, 1, 1));
                Assert.Equal(id, index.GetRecordsIntersecting(new GeoBound(0, 0, 1, 1)).Single().Id);
            }
        }

        [Theory]
        [InlineData(RtreeIndexDataType.Rectangle)]
        [InlineData(RtreeIndexDataType.Point)]
        public void RtreeIndexUpdateMovesAFeatureToItsNewBound(RtreeIndexDataType dataType)
        {
            using (RtreeIndex index = RtreeIndex.CreateEmptyIndexFile(Path.Combine(folder, "moved.rdx"), dataType))
            {
                index.Open();
                index.Insert(new[] { Bound("1", 0, 0, 1, 1), Bound("2", 5, 5, 6, 6) });
                // Update returns 1 for the one record moved; its old box 0..1 must then match
                // nothing.
                Assert.Equal(1, index.Update(Bound("1", 8, 8, 9, 9)));
                index.Flush();
                Assert.Equal(new[] { "1" }, index.GetRecordsIntersecting(new GeoBound(7, 7, 10, 10)).Select(r => r.Id));
                Assert.Empty(index.GetRecordsIntersecting(new GeoBound(-1, -1, 2, 2)));
            }
        }

        [Fact]
        public void RtreeIndexRemovesARecordByIdStoredAfterALongerId()
        {
            using (RtreeIndex index = RtreeIndex.CreateEmptyIndexFile(Path.Combine(folder, "byid.rdx"), RtreeIndexDataType.Rectangle))
            {
                index.Open();
                // The longer id is stored first, and removing the short id "b" after it must leave
                // the longer record intact.
                index.Insert(new[] { Bound("a-longer-feature-id", 0, 0, 1, 1), Bound("b", 5, 5, 6, 6) });
                index.RemoveRecordById(new GeoBound(5, 5, 6, 6), "b");
                Assert.Equal(new[] { "a-longer-feature-id" }, index.GetRecordsIntersecting(new GeoBound(0, 0, 10, 10)).Select(r => r.Id));
            }
        }

        [Fact]
        public void RtreeIndexRemovesARecordByIdFromALeafBelowTheRoot()
        {
            // 400 half-unit boxes on a 20 x 20 grid: box i sits at column i % 20 and row i / 20,
            // so box 7 is (7, 0, 7.5, 0.5), the bound passed at removal.
            var bounds = Enumerable.Range(0, 400).Select(i => Bound(i.ToString(), i % 20, i / 20, i % 20 + 0.5, i / 20 + 0.5)).ToArray();
            using (RtreeIndex index = RtreeIndex.CreateEmptyIndexFile(Path.Combine(folder, "deep.rdx"), RtreeIndexDataType.Rectangle))
            {
                index.Open();
                index.Insert(bounds);
                index.RemoveRecordById(new GeoBound(7, 0, 7.5, 0.5), "7");
                // The query -1..21 covers the whole grid, so every id but "7" must remain.
                Assert.Equal(bounds.Select(b => b.Id).Where(id => id != "7").OrderBy(id => id), index.GetRecordsIntersecting(new GeoBound(-1, -1, 21, 21)).Select(r => r.Id).OrderBy(id => id));
            }
        }

        [Theory]
        // The query holds the whole tree: every record lies inside it.
        [InlineData(0, 0, 20, 20)]
        // The query lies within one node's box: that node's records are still outside it.
        [InlineData(3.2, 3.2, 3.8, 3.8)]
        public void RtreeIndexFindsTheRecordsNotInsideABound(double minX, double minY, double maxX, double maxY)
        {
            // With the bound 0..20 every box (at most 19.5) lies inside and none is returned. The
            // bound 3.2..3.8 holds no box, because box (3, 3) ends at 3.5, so all 400 are
            // returned. The expected list is built with Contains, the same rule the index must
            // keep.
            var bounds = Enumerable.Range(0, 400).Select(i => Bound(i.ToString(), i % 20, i / 20, i % 20 + 0.5, i / 20 + 0.5)).ToArray();
            var query = new GeoBound(minX, minY, maxX, maxY);
            using (RtreeIndex index = RtreeIndex.CreateEmptyIndexFile(Path.Combine(folder, "grid.rdx"), RtreeIndexDataType.Rectangle))
            {
                index.Open();
                index.Insert(bounds);
                Assert.Equal(bounds.Where(b => !query.Contains(b)).Select(b => b.Id).OrderBy(id => id), index.GetRecordsDisjointed(query).Select(r => r.Id).OrderBy(id => id));
            }
        }

        [Fact]
        public void QuadtreeIndexFindsPointsAndBoundsAndSurvivesSaving()
        {
            var index = new QuadtreeIndex();
            // "point" has zero size and "line" zero width; both must still be found.
            index.Build(new[] { Bound("point", 3, 3, 3, 3), Bound("line", 2, 0, 2, 8), Bound("box", 6, 6, 9, 9), Bound("far", -50, -50, -40, -40) });
            var search = new GeoBound(1, 1, 4, 4);

            // Point (3, 3) lies inside 1..4 and the line x = 2, y 0..8 crosses it; "box" and "far"
            // lie outside.
            Assert.Equal(new[] { "line", "point" }, index.GetRecordsIntersecting(search).Select(r => r.Id).OrderBy(id => id));
            // Records reaching outside the search bound count as not within it.
            Assert.Equal(new[] { "box", "far", "line" }, index.GetRecordsDisjointed(search).Select(r => r.Id).OrderBy(id => id));

            string path = Path.Combine(folder, "quad.idx");
            // The saved file is loaded into a new instance, and the removal below changes only
            // that copy.
            index.Save(path);
            var loaded = new QuadtreeIndex();
            loaded.Load(path);
            Assert.Equal(new[] { "line", "point" }, loaded.GetRecordsIntersecting(search).Select(r => r.Id).OrderBy(id => id));
            // Remove returns 1, the one id it found.
            Assert.Equal(1, loaded.Remove(new[] { "point" }));
            Assert.Equal(new[] { "line" }, loaded.GetRecordsIntersecting(search).Select(r => r.Id));

            var stream = new MemoryStream();
            // Saving to a stream must load back the same records as saving to a file.
            index.Save(stream);
            var fromStream = new QuadtreeIndex();
            fromStream.Load(stream);
            Assert.Equal(new[] { "line", "point" }, fromStream.GetRecordsIntersecting(search).Select(r => r.Id).OrderBy(id => id));
        }

        [Fact]
        public void QuadtreeIndexBuildSkipsFeaturesWithoutGeometry()
        {
            var index = new QuadtreeIndex();
            // The feature made without geometry is left out of the build, and only "point" is
            // indexed.
            index.Build(new[] { new Feature(), new Feature(new GeoPoint(3, 3), "point") });
            Assert.Equal(new[] { "point" }, index.GetRecordsIntersecting(new GeoBound(1, 1, 4, 4)).Select(r => r.Id));
        }

        private static GeoBound Bound(string id, double minX, double minY, double maxX, double maxY)
        {
            // The Id set here is what each index record carries and gives back.
            return new GeoBound(minX, minY, maxX, maxY) { Id = id };
        }
    }
}
