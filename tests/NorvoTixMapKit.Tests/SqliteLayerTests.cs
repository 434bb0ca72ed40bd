/*
 * Exercises SqliteSource and SqliteLayer against database files made in a temporary folder for
 * each test. Each test creates a file and a table with its R-tree, either through CreateRoads or
 * SqliteSource.Create. It then queues adds, updates, removals or a column on the source, commits
 * them with ApplyEditing, and checks the rows, columns, bounds and spatial queries read back. Row
 * ids come from the table as "1", "2", "3" in the order features are added, not from the ids
 * passed to Feature. One test reopens the table through a SqliteLayer by connection string and
 * table name and checks pixels of the drawn image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    public class SqliteLayerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, and the
        /// fixed file names used below never clash between tests.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ntx-sqlite-" + Guid.NewGuid().ToString("N"));

        public SqliteLayerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Deletes recursively, so the database files made by the test go with the folder.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TableCreatedWithItsRtreeIsEditedQueriedAndCounted()
        {
            SqliteSource source = CreateRoads(SqliteRTreeValueType.Float);

            source.AddFeature(Road("a", 2, 0, 0, 4, 4));
            source.AddFeature(Road("b", 1, 10, 10, 12, 14));
            source.AddFeature(Road("c", 4, 20, 0, 24, 2));
            // Nothing is written until ApplyEditing; its SuccessCount counts the queued edits that
            // succeeded, here the three adds.
            var added = source.ApplyEditing();
            Assert.Equal(3, added.SuccessCount);

            // The id and geometry columns come first, then the declared columns in the order given
            // to Create.
            Assert.Equal(new[] { "id", "geometry", "name", "lanes" }, source.GetColumns().Select(c => c.Name));
            Assert.Equal(new[] { "a", "b", "c" }, source.GetFeatures(RequireColumnsType.All).Select(f => f.FieldValues["name"]));
            Assert.Equal(3, source.GetCount());
            Assert.Equal("b", source.GetFeatureById("2", RequireColumnsType.All).FieldValues["name"]);
            // The query box (-1, -1)-(11, 11) holds road a (0..4) and overlaps road b (10..12,
            // 10..14) up to 11, while road c starts at x 20, so only ids 1 and 2 match.
            Assert.Equal(new[] { "1", "2" }, source.GetFeaturesIntersectsBound(new GeoBound(-1, -1, 11, 11), RequireColumnsType.All).Select(f => f.Id));
            // The bound is the union of the three road boxes: x from 0 to 24 and y up to 14 from
            // road b; the 5-digit precision allows for the R-tree's float storage.
            GeoBound bound = source.GetBound();
            Assert.Equal(0, bound.MinX, 5);
            Assert.Equal(24, bound.MaxX, 5);
            Assert.Equal(14, bound.MaxY, 5);

            Feature moved = source.GetFeatureById("2", RequireColumnsType.All);
            moved.Geometry = new GeoLine(new[] { new GeoCoordinate(30, 30), new GeoCoordinate(31, 32) });
            moved.FieldValues["lanes"] = "6";
            source.UpdateFeature(moved);
            source.RemoveFeature("1");
            // The update and the removal are two edits and commit together.
            Assert.Equal(2, source.ApplyEditing().SuccessCount);

            Assert.Equal(new[] { "2", "3" }, source.GetFeatures().Select(f => f.Id));
            Assert.Equal("6", source.GetFeatureById("2", RequireColumnsType.All).FieldValues["lanes"]);
            // The R-tree entry follows the updated geometry: the new line (30, 30)-(31, 32) lies
            // inside (29, 29)-(33, 33), and nothing else does.
            Assert.Equal(new[] { "2" }, source.GetFeaturesIntersectsBound(new GeoBound(29, 29, 33, 33)).Select(f => f.Id));
        }

        [Fact]
        public void AColumnAddedWithAFeatureInOneTransactionHoldsItsValue()
        {
            SqliteSource source = CreateRoads(SqliteRTreeValueType.Float);
            source.AddColumn(new SqliteFeatureColumn("owner", SqliteDataType.Text));
            Feature road = Road("a", 2, 0, 0, 4, 4);
            road.FieldValues["owner"] = "city";
            source.AddFeature(road);
            // The new column and the feature that uses it are two edits in one commit; the
            // feature's owner value must survive because the column exists by then.
            Assert.Equal(2, source.ApplyEditing().SuccessCount);

            Assert.Equal(new[] { "id", "geometry", "name", "lanes", "owner" }, source.GetColumns().Select(c => c.Name));
            Assert.Equal("city", source.GetFeatureById("1", RequireColumnsType.All).FieldValues["owner"]);
        }

        [Fact]
        public void SqliteLayerDrawsItsTableToAnImage()
        {
            SqliteSource created = CreateRoads(SqliteRTreeValueType.Float);
            // A feature built from a GeoBound with no field values, so only the id and geometry
            // columns get values.
            created.AddFeature(new Feature(new GeoBound(10, 5, 40, 15), "a", (IDictionary<string, string>)null));
            created.AddFeature(new Feature(new GeoBound(60, 60, 90, 90), "b", (IDictionary<string, string>)null));
            created.ApplyEditing();

            var layer = new SqliteLayer(created.ConnectionString, "roads");
            layer.Styles.Add(new FillStyle(GeoColors.Blue));
            var image = new GeoImage(100, 100);
            using (Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, 100, 100), GeoUnit.Meter))
            {
                renderer.Clear(GeoColors.White);
                layer.Open();
                layer.Draw(renderer);
            }

            // world (x, y) is pixel (x, 100 - y); the trial watermark crosses the middle
            var bitmap = (Bitmap)image.NativeImage;
            // World (25, 10) lies in the box (10, 5)-(40, 15) and maps to pixel (25, 90).
            Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(25, 90).ToArgb());
            // World (85, 85) lies in the box (60, 60)-(90, 90) and maps to pixel (85, 15).
            Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(85, 15).ToArgb());
            // World (75, 10) is in neither box, so the cleared background shows.
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(75, 90).ToArgb());
        }

        [Fact]
        public void OpeningATableWithoutItsIdOrGeometryColumnFails()
        {
            SqliteSource created = CreateRoads(SqliteRTreeValueType.Float);

            // Constructing a source on a missing table does not throw; Open does, and the id
            // column is the first thing it reports missing.
            var missingTable = new SqliteSource(created.ConnectionString, "rivers");
            Assert.Equal("Id column \"id\" cannot be found.", Assert.Throws<InvalidOperationException>(() => missingTable.Open()).Message);
            // The third and fourth arguments name the id and geometry columns; "id" exists, so the
            // error now names the geometry column.
            var missingGeometry = new SqliteSource(created.ConnectionString, "roads", "id", "shape");
            Assert.Equal("Geometry column \"shape\" cannot be found.", Assert.Throws<InvalidOperationException>(() => missingGeometry.Open()).Message);
        }

        [Fact]
        public void BoundOfAnInt32RtreeIsReadFromItsRootAndEmptyWhenNoRowIsIndexed()
        {
            SqliteSource source = CreateRoads(SqliteRTreeValueType.Integer);
            GeoBound empty = source.GetBound();
            // With no indexed row the bound is all zeros rather than an exception.
            Assert.Equal(new[] { 0.0, 0, 0, 0 }, new[] { empty.MinX, empty.MinY, empty.MaxX, empty.MaxY });

            source.AddFeature(Road("a", 2, -3, 1, 4, 5));
            source.AddFeature(Road("b", 1, 10, -2, 12, 14));
            source.ApplyEditing();
            GeoBound bound = source.GetBound();
            // Road a spans (-3, 1)-(4, 5) and road b (10, -2)-(12, 14), so the union is (-3,
            // -2)-(12, 14); the whole numbers compare exactly with an integer R-tree.
            Assert.Equal(new[] { -3.0, -2, 12, 14 }, new[] { bound.MinX, bound.MinY, bound.MaxX, bound.MaxY });
        }

        [Fact]
        public void ABoxThatOnlyTouchesTheQueryBoundIsOutsideIt()
        {
            SqliteSource source = CreateRoads(SqliteRTreeValueType.Float);
            source.AddFeature(Road("a", 2, 0, 0, 4, 4));
            source.AddFeature(Road("b", 1, 4, 0, 8, 4));
            source.ApplyEditing();

            var bound = new GeoBound(-1, -1, 4, 5);
            // Road b starts at x 4, which is the query's right edge, so it only touches the bound:
            // intersection needs overlap, and a touching box falls in the outside set.
            Assert.Equal(new[] { "1" }, source.GetFeaturesIntersectsBound(bound).Select(f => f.Id));
            Assert.Equal(new[] { "2" }, source.GetFeaturesOutsideBound(bound).Select(f => f.Id));
        }

        [Fact]
        public void FeatureOfATableWithOnlyItsIdAndGeometryIsUpdated()
        {
            string path = Path.Combine(folder, "shapes.sqlite");
            SqliteSource.CreateFile(path);
            // An empty column array gives a table with just id and geometry, so the update has no
            // field values to write.
            SqliteSource source = SqliteSource.Create(SqliteSource.CreateConnectionString(path), "shapes", new SqliteFeatureColumn[0], SqliteRTreeValueType.Float);
            source.AddFeature(new Feature(new GeoBound(0, 0, 4, 4), "a", (IDictionary<string, string>)null));
            source.ApplyEditing();

            Feature moved = source.GetFeatureById("1");
            moved.Geometry = new GeoBound(30, 30, 34, 34);
            source.UpdateFeature(moved);
            Assert.Equal(1, source.ApplyEditing().SuccessCount);

            Assert.Equal(new[] { "1" }, source.GetFeaturesIntersectsBound(new GeoBound(29, 29, 35, 35)).Select(f => f.Id));
        }

        /// <summary>
        /// Every call uses the same path, so each test calls this at most once.
        /// </summary>
        private SqliteSource CreateRoads(SqliteRTreeValueType rtreeValueType)
        {
            string path = Path.Combine(folder, "roads.sqlite");
            SqliteSource.CreateFile(path);
            var columns = new[] { new SqliteFeatureColumn("name", SqliteDataType.Text), new SqliteFeatureColumn("lanes", SqliteDataType.Integer) };
            return SqliteSource.Create(SqliteSource.CreateConnectionString(path), "roads", columns, rtreeValueType);
        }

        /// <summary>
        /// The line's bound is the box of its two endpoints; the name is passed as both the feature
        /// id and the "name" field, and lanes is stored as text.
        /// </summary>
        private static Feature Road(string name, int lanes, double x1, double y1, double x2, double y2)
        {
            var line = new GeoLine(new[] { new GeoCoordinate(x1, y1), new GeoCoordinate(x2, y2) });
            return new Feature(line, name, new Dictionary<string, string> { { "name", name }, { "lanes", lanes.ToString() } });
        }
    }
}
