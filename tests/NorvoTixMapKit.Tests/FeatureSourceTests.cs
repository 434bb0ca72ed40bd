/*
 * Tests the feature sources and their helpers. The shapefile tests cover reading and spatial
 * queries, the R-tree index, low-level record edits and dbf column type mapping. The in-memory
 * source tests cover its quadtree index, hidden features and transactions. Most shapefile tests
 * start from CreateCities, which writes three points into a fresh temporary folder per test
 * instance. Edits are queued with AddFeature, UpdateFeature, RemoveFeature or UpdateColumn and
 * take effect on ApplyEditing. ApplyEditing returns an EditingResult with success and failure
 * counts and failure reasons keyed by feature id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    public class FeatureSourceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ntx-features-" + Guid.NewGuid().ToString("N"));

        public FeatureSourceTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ShapefileWrittenThroughTheCoreReadsBackFeaturesColumnsAndQueries()
        {
            var source = new ShapefileSource(CreateCities());
            source.Open();

            Assert.Equal(new[] { "NAME", "POP" }, source.GetColumns().Select(c => c.Name));
            List<Feature> all = source.GetFeatures(RequireColumnsType.All).ToList();
            // Features were added without ids, and they come back numbered "1", "2", "3" in the
            // order written.
            Assert.Equal(new[] { "1", "2", "3" }, all.Select(f => f.Id));
            Assert.Equal(new[] { "a", "b", "c" }, all.Select(f => f.FieldValues["NAME"]));
            Feature second = source.GetFeatureById("2", RequireColumnsType.All);
            Assert.Equal("200", second.FieldValues["POP"]);
            Assert.Equal(2, ((GeoPoint)second.Geometry).X);
            // The box (0, 0)-(5, 5) holds a (1, 1) and b (2, 2) but not c (10, 10).
            Assert.Equal(new[] { "1", "2" }, Ids(source.GetFeaturesIntersectsBound(new GeoBound(0, 0, 5, 5))));
            Assert.Equal(new[] { "3" }, Ids(source.GetFeaturesOutsideBound(new GeoBound(0, 0, 5, 5))));
            // The triangle's long side is x + y = 10.5. b (2, 2) lies inside it; a (1, 1) is left
            // of x 1.5, and c is beyond the long side.
            Assert.Equal(new[] { "2" }, Ids(source.GetFeaturesWithin(new GeoPolygon(new[] { new GeoCoordinate(1.5, 1.5), new GeoCoordinate(9, 1.5), new GeoCoordinate(1.5, 9), new GeoCoordinate(1.5, 1.5) }))));
            GeoBound bound = source.GetBound();
            // The bound is compared to five decimal places. MinX 1 comes from a and MaxY 10 from
            // c.
            Assert.Equal(1, bound.MinX, 5);
            Assert.Equal(10, bound.MaxY, 5);
            source.Close();
        }

        [Fact]
        public void RtreeIndexBuiltForAShapefileFindsIdsByBoundAndNearest()
        {
            string path = CreateCities();
            var source = new ShapefileSource(path, FileAccess.ReadWrite);
            // The index is written beside the shapefile with the .rdx extension. The source is
            // closed before the index file is opened on its own.
            source.BuildIndex(true);
            source.Close();

            using (var index = new RtreeIndex(Path.ChangeExtension(path, ".rdx")))
            {
                index.Open();
                Assert.Equal(RtreeIndexDataType.Point, index.DataType);
                Assert.Equal(3, index.GetCount());
                // Ids are sorted because the order of index results is not asserted.
                Assert.Equal(new[] { "1", "2" }, index.GetRecordsIntersecting(new GeoBound(0, 0, 5, 5)).Select(r => r.Id).OrderBy(id => id));
                // c at (10, 10) lies √2 from (9, 9), against √98 for b, so c is the single
                // nearest.
                Assert.Equal("3", index.GetIdsNearestTo(new GeoPoint(9, 9), 1).Single().Id);
            }
        }

        [Fact]
        public void ShapefileReadsEachEntryAsLastWrittenAfterReadingItsNeighbours()
        {
            using (var shapefile = new Shapefile(CreateCities(), FileAccess.ReadWrite))
            {
                shapefile.Open();
                // Reading id 1 reads the .shx entries from id 1 on, so the entries written and
                // read after it fall in what was read.
                Assert.NotNull(shapefile.GetRecord(1));
                // Record ids start at 1. The appended point becomes id 4 and id 3 is moved to x 7,
                // so reading ids 2..4 gives x 2, 7, 4.
                shapefile.AppendRecord(new GeoPoint(4, 4));
                shapefile.EditRecord(3, new GeoPoint(7, 7));
                Assert.Equal(new double[] { 2, 7, 4 }, Enumerable.Range(2, 3).Select(id => ((GeoPoint)shapefile.GetRecord(id).Geometry).X));

                Assert.NotNull(shapefile.GetRecord(1));
                // After removal, the record reads as null, and editing it throws IOException.
                shapefile.RemoveRecord(2);
                Assert.Null(shapefile.GetRecord(2));
                Assert.Throws<IOException>(() => shapefile.EditRecord(2, new GeoPoint(5, 5)));
            }
        }

        [Fact]
        public void DbfNumericColumnsConvertToUnifiedNumberColumns()
        {
            var columns = new[] { new DbfColumn("NAME", DbfColumnType.Character, 10, 0), new DbfColumn("POP", DbfColumnType.Number, 8, 0), new DbfColumn("AREA", DbfColumnType.Float, 12, 3), new DbfColumn("RANK", DbfColumnType.Integer, 4, 0) };

            // Character maps to Text, while Number, Float and Integer all map to Number.
            Assert.Equal(
                new[] { UnifiedColumnType.Text, UnifiedColumnType.Number, UnifiedColumnType.Number, UnifiedColumnType.Number },
                new ShapefileSource().ConvertToUnifiedColumns(columns).Select(c => c.ColumnType));
        }

        [Fact]
        public void QuadtreeIndexOfAMemorySourceAnswersAsTheScanDoes()
        {
            var source = new MemorySource();
            for (int i = 0; i < 60; i++)
            {
                // Sixty points (i, i mod 7). The box (10, 2)-(30, 5) takes those with i from 10 to
                // 30 and a remainder of 2 to 5.
                source.Features.Add(new Feature(new GeoPoint(i, i % 7), i.ToString(), (IDictionary<string, string>)null));
            }

            var bound = new GeoBound(10, 2, 30, 5);
            // The linear scan runs before BuildIndex, so its result is the reference the indexed
            // query must match.
            string[] scanned = Ids(source.GetFeaturesIntersectsBound(bound));
            source.BuildIndex();

            Assert.False(source.Index.IsEmpty);
            Assert.Equal(scanned, Ids(source.GetFeaturesIntersectsBound(bound)));
            // Id "12" is (12, 5), inside the box. Remove returns 1 for the one entry dropped, and
            // the next query no longer finds it.
            Assert.Equal(1, ((QuadtreeIndex)source.Index).Remove("12"));
            Assert.DoesNotContain("12", Ids(source.GetFeaturesIntersectsBound(bound)));
        }

        [Fact]
        public void TransactionsAddUpdateAndDeleteOnAShapefile()
        {
            string path = CreateCities();
            var source = new ShapefileSource(path, FileAccess.ReadWrite);
            // One update, one removal and one add make three operations, all expected to succeed.
            // The added feature gets id "4".
            source.UpdateFeature(City(3, 3, "b2", "250", "2"));
            source.RemoveFeature("1");
            source.AddFeature(City(4, 4, "d", "400"));
            EditingResult result = source.ApplyEditing();
            source.Close();

            Assert.Equal(3, result.SuccessCount);
            Assert.Equal(0, result.FailureCount);
            var reader = new ShapefileSource(path);
            Dictionary<string, Feature> features = reader.GetFeatures(RequireColumnsType.All).ToDictionary(f => f.Id);
            Assert.Equal(new[] { "2", "3", "4" }, features.Keys.OrderBy(id => id));
            Assert.Equal("b2", features["2"].FieldValues["NAME"]);
            Assert.Equal(3, ((GeoPoint)features["2"].Geometry).X);
            Assert.Equal("d", features["4"].FieldValues["NAME"]);
            // The removed record is counted as discarded rather than vanishing from the file.
            Assert.Equal(1, reader.GetDiscardedCount());
            reader.Close();
            // The removed row keeps its place in the dbf with the delete flag, and the file ends
            // with the end-of-file mark.
            byte[] dbf = File.ReadAllBytes(Path.ChangeExtension(path, ".dbf"));
            // A dbf header is 32 bytes plus one 32-byte descriptor per column (two here) plus a
            // terminator byte. So offset 97 is the deletion flag of the first row, which belongs
            // to id 1.
            Assert.Equal((byte)'*', dbf[32 + 2 * 32 + 1]);
            Assert.Equal(0x1A, dbf[dbf.Length - 1]);
        }

        [Theory]
        // The highest id is updated after a remove in the same transaction.
        [InlineData("1", "3", 7, "2,3")]
        // A moved feature of a file without a spatial index is found where it now is, once.
        [InlineData(null, "2", 200, "1,2,3")]
        public void ShapefileEditReadsBackWhereTheFeatureNowIs(string removedId, string movedId, double xy, string allIds)
        {
            string path = CreateCities();
            // File.Delete does nothing when the file is absent, so this works whether or not an
            // .rdx exists.
            File.Delete(Path.ChangeExtension(path, ".rdx"));
            var source = new ShapefileSource(path, FileAccess.ReadWrite);
            if (removedId != null)
            {
                source.RemoveFeature(removedId);
            }

            source.UpdateFeature(City(xy, xy, "moved", "1", movedId));
            Assert.Equal(0, source.ApplyEditing().FailureCount);
            source.Close();

            // Reopening makes the queries read what was written to disk.
            source.Open();
            // The box of ±1 around the new position must hold only the moved feature. The wide box
            // must list every remaining id exactly once, with none duplicated by the move to (200,
            // 200).
            Assert.Equal(new[] { movedId }, Ids(source.GetFeaturesIntersectsBound(new GeoBound(xy - 1, xy - 1, xy + 1, xy + 1))));
            Assert.Equal(allIds, string.Join(",", Ids(source.GetFeaturesIntersectsBound(new GeoBound(-1000, -1000, 1000, 1000)))));
            source.Close();
        }

        [Fact]
        public void TransactionsAddUpdateAndDeleteOnAMemorySource()
        {
            var source = new MemorySource();
            source.Columns.Add(new FeatureColumn("NAME", "String", 10));
            source.AddFeatures(new[] { City(1, 1, "a", null, "a"), City(2, 2, "b", null, "b") });
            source.ApplyEditing();
            // After the first ApplyEditing commits "a" and "b", the update, removal and add form a
            // second transaction of three operations.
            source.UpdateFeature(City(5, 5, "moved", "9", "a"));
            source.RemoveFeature("b");
            source.AddFeature(City(3, 3, "c", null, "c"));
            EditingResult result = source.ApplyEditing();

            Assert.Equal(3, result.SuccessCount);
            Assert.Equal(new[] { "a", "c" }, Ids(source.GetFeatures()));
            Feature moved = source.GetFeatureById("a", RequireColumnsType.All);
            Assert.Equal("moved", moved.FieldValues["NAME"]);
            // Values of columns the source does not have are dropped.
            Assert.False(moved.FieldValues.ContainsKey("POP"));
        }

        [Fact]
        public void MemorySourceReportsTheIdsItCannotUpdateOrRemove()
        {
            var source = new MemorySource();
            source.RemoveFeature("missing");
            source.UpdateFeature(City(0, 0, "x", null, "ghost"));
            EditingResult result = source.ApplyEditing();

            Assert.Equal(2, result.FailureCount);
            // Failure reasons list the ids in the order the operations were queued: the removal
            // before the update.
            Assert.Equal(new[] { "missing", "ghost" }, result.FailureReasons.Keys);
        }

        [Fact]
        public void FeatureAddedAndRemovedInOneTransactionLeavesNoTrace()
        {
            var source = new MemorySource();
            source.AddFeature(City(0, 0, "x", null, "x"));
            source.RemoveFeature("x");
            EditingResult result = source.ApplyEditing();

            // An add followed by a removal of the same id cancel out, so neither counts as a
            // success nor a failure.
            Assert.Equal(0, result.SuccessCount + result.FailureCount);
            Assert.Empty(source.Features);
        }

        [Fact]
        public void ColumnUpdatedTwiceInOneTransactionTakesTheLaterDefinition()
        {
            var source = new MemorySource();
            var name = new FeatureColumn("NAME", "String", 10);
            source.Columns.Add(name);
            source.UpdateColumn(name, new FeatureColumn("NAME", "String", 20));
            source.UpdateColumn(name, new FeatureColumn("NAME", "String", 30));
            EditingResult result = source.ApplyEditing();

            // Two updates of one column count as a single success, and the later definition
            // (length 30) wins.
            Assert.Equal(1, result.SuccessCount);
            Assert.Equal(30, source.GetColumns().Single().MaxLength);
        }

        [Fact]
        public void HiddenFeatureSmallOnScreenIsNotDrawn()
        {
            var source = new MemorySource();
            source.Features.Add(new Feature(new GeoPoint(5, 5), "a", (IDictionary<string, string>)null));
            source.Features.Add(new Feature(new GeoPoint(50, 50), "b", (IDictionary<string, string>)null));
            // Because "a" is in FilteredIds, the draw query leaves it out and returns only "b".
            source.FilteredIds.Add("a");

            Collection<Feature> features = source.GetFeaturesToDraw(new GeoBound(0, 0, 100, 100), new string[0], 100, 100, null);

            Assert.Equal(new[] { "b" }, Ids(features));
        }

        [Fact]
        public void DisjointQueryReturnsAFeatureInsideTheBoundingBoxButOutsideTheShape()
        {
            var source = new MemorySource();
            source.Features.Add(new Feature(new GeoPoint(1, 1), "in", (IDictionary<string, string>)null));
            source.Features.Add(new Feature(new GeoPoint(8, 8), "box", (IDictionary<string, string>)null));
            source.Features.Add(new Feature(new GeoPoint(20, 20), "out", (IDictionary<string, string>)null));
            var triangle = new GeoPolygon(new[] { new GeoCoordinate(0, 0), new GeoCoordinate(10, 0), new GeoCoordinate(0, 10), new GeoCoordinate(0, 0) });

            // (8, 8) is inside the triangle's bounding box 0..10 but has x + y = 16 > 10, so the
            // disjoint query returns it with (20, 20) and drops (1, 1).
            Assert.Equal(new[] { "box", "out" }, Ids(source.SpatialQuery(triangle, SpatialQueryMode.Disjointed)));
        }

        [Fact]
        public void ShapefileMissingItsDbfFailsValidationAndDoesNotOpen()
        {
            string path = CreateCities();
            File.Delete(Path.ChangeExtension(path, ".dbf"));
            var source = new ShapefileSource(path);

            // Validation reports the missing dbf by file name. Open then throws and leaves
            // IsOpened false.
            ValidationResult validation = source.Validate();
            Assert.False(validation.IsValid);
            Assert.Equal("cities.dbf not exist(s).", validation.Error);
            Assert.Throws<FileNotFoundException>(() => source.Open());
            Assert.False(source.IsOpened);
        }

        [Fact]
        public void ValueWiderThanItsDbfColumnFailsOnlyThatFeature()
        {
            string path = CreateCities();
            var source = new ShapefileSource(path, FileAccess.ReadWrite);
            // "far too long" is 12 characters against a 10-wide NAME column, so only that feature
            // fails, under id "4". The next feature still gets id "5".
            source.AddFeature(City(5, 5, "far too long", "1"));
            source.AddFeature(City(6, 6, "e", "2"));
            EditingResult result = source.ApplyEditing();

            Assert.Equal(1, result.SuccessCount);
            Assert.Equal(new[] { "4" }, result.FailureReasons.Keys);
            Assert.Equal("e", source.GetFeatureById("5", RequireColumnsType.All).FieldValues["NAME"]);
            source.Close();
        }

        /// <summary>Three points a (1, 1), b (2, 2) and c (10, 10) with a NAME and a POP column.</summary>
        private string CreateCities()
        {
            string path = Path.Combine(folder, "cities.shp");
            ShapefileSource source = ShapefileSource.Create(path, ShapefileType.Point, new[] { new DbfColumn("NAME", DbfColumnType.Character, 10, 0), new DbfColumn("POP", DbfColumnType.Number, 8, 0) });
            source.AddFeatures(new[] { City(1, 1, "a", "100"), City(2, 2, "b", "200"), City(10, 10, "c", "300") });
            // Asserting the three successes stops a broken fixture from passing silently into
            // later checks.
            Assert.Equal(3, source.ApplyEditing().SuccessCount);
            source.Close();
            return path;
        }

        /// <summary>
        /// A null id lets the source assign one. POP is left out of the values when population is
        /// null.
        /// </summary>
        private static Feature City(double x, double y, string name, string population, string id = null)
        {
            var values = new Dictionary<string, string> { { "NAME", name } };
            if (population != null)
            {
                values.Add("POP", population);
            }

            return new Feature(new GeoPoint(x, y), id, values);
        }

        private static string[] Ids(IEnumerable<Feature> features)
        {
            // Padding to four characters sorts numeric ids by value, since a space sorts before
            // any digit: "   3" comes before "  12". Non-numeric ids still sort alphabetically.
            return features.Select(f => f.Id).OrderBy(id => id.PadLeft(4)).ToArray();
        }
    }
}
