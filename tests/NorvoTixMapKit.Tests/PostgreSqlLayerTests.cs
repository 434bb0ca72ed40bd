/*
 * Integration tests that run PostgreSqlSource and PostgreSqlLayer against a live PostGIS database.
 * Each test builds its own table through Execute, with a fresh GUID in the name, so no test sees
 * another's rows. Because serial ids restart at 1 in every new table, features can be fetched as
 * "1", "2", "3" in the order they were added. Edits are queued with AddFeature, UpdateFeature or
 * RemoveFeature and take effect only when ApplyEditing runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using Npgsql;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// The field initializer throws when the variable is unset, so every test in the class fails
    /// before reaching the database.
    /// </summary>
    public class PostgreSqlLayerTests
    {
        // test.sh starts a private cluster on 127.0.0.1 with PostGIS and names it here
        private readonly string connectionString = Environment.GetEnvironmentVariable("NORVOTIX_PG_TEST")
            ?? throw new InvalidOperationException("NORVOTIX_PG_TEST is not set: ./test.sh starts the test cluster and sets it.");

        [Fact]
        public void PostGisTableIsOpenedEditedQueriedAndCounted()
        {
            string table = CreateRoads();
            var source = new PostgreSqlSource(connectionString, table, "gid");
            // Open reads the geometry column, SRID and geometry type that the asserts compare with
            // the table's geometry(LineString, 4326) declaration.
            source.Open();
            Assert.Equal("geom", source.GeometryColumn);
            Assert.Equal(4326, source.Srid);
            Assert.Equal(WellKnownType.LineString, source.GeometryType);

            source.AddFeature(Road("a", 2, 0, 0, 4, 4));
            source.AddFeature(Road("b", 1, 10, 10, 12, 14));
            source.AddFeature(Road("c", 4, 20, 0, 24, 2));
            // The three queued adds are written only here, and all three count as successes.
            Assert.Equal(3, source.ApplyEditing().SuccessCount);

            // Columns come back in the order the create table statement declares them.
            Assert.Equal(new[] { "gid", "name", "lanes", "geom" }, source.GetColumns().Select(c => c.Name));
            Assert.Equal(new[] { "a", "b", "c" }, source.GetFeatures(RequireColumnsType.All).Select(f => f.FieldValues["name"]).OrderBy(n => n));
            Assert.Equal(3, source.GetCount());
            // Id "2" is road "b" because gid follows the order of the AddFeature calls.
            Assert.Equal("b", source.GetFeatureById("2", RequireColumnsType.All).FieldValues["name"]);
            // Road a, (0,0)-(4,4), and road b, which starts at (10,10), meet the bound
            // (-1,-1)-(11,11). Road c, at x 20 to 24, does not, which leaves ids 1 and 2.
            Assert.Equal(new[] { "1", "2" }, source.GetFeaturesIntersectsBound(new GeoBound(-1, -1, 11, 11), RequireColumnsType.All).Select(f => f.Id).OrderBy(id => id));
            // MinX 0 comes from road a, MaxX 24 from road c and MaxY 14 from road b, each compared
            // to 5 decimal places.
            GeoBound bound = source.GetBound();
            Assert.Equal(0, bound.MinX, 5);
            Assert.Equal(24, bound.MaxX, 5);
            Assert.Equal(14, bound.MaxY, 5);

            Feature moved = source.GetFeatureById("2", RequireColumnsType.All);
            moved.Geometry = new GeoLine(new[] { new GeoCoordinate(30, 30), new GeoCoordinate(31, 32) });
            moved.FieldValues["lanes"] = "6";
            source.UpdateFeature(moved);
            source.RemoveFeature("1");
            // One update and one removal make two successful edits.
            Assert.Equal(2, source.ApplyEditing().SuccessCount);

            Assert.Equal(new[] { "2", "3" }, source.GetFeatures().Select(f => f.Id).OrderBy(id => id));
            Assert.Equal("6", source.GetFeatureById("2", RequireColumnsType.All).FieldValues["lanes"]);
            // After the move only road 2 lies in (29,29)-(33,33). Road 1 is gone and road 3 stays
            // near the origin.
            Assert.Equal(new[] { "2" }, source.GetFeaturesIntersectsBound(new GeoBound(29, 29, 33, 33)).Select(f => f.Id));
        }

        [Fact]
        public void PostgreSqlLayerDrawsItsTableToAnImage()
        {
            string table = "parks_" + Guid.NewGuid().ToString("N");
            // Both polygons are inserted as EWKT with SRID 4326, which matches the MultiPolygon
            // column type.
            Execute($"create table {table} (gid serial primary key, geom geometry(MultiPolygon, 4326)); " +
                $"insert into {table} (geom) values ('SRID=4326;MULTIPOLYGON(((10 5,40 5,40 15,10 15,10 5)))'), ('SRID=4326;MULTIPOLYGON(((60 60,90 60,90 90,60 90,60 60)))')");

            var layer = new PostgreSqlLayer(connectionString, table, "gid");
            layer.Styles.Add(new FillStyle(GeoColors.Blue));
            var image = new GeoImage(100, 100);
            using (Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, 100, 100), GeoUnit.Meter))
            {
                renderer.Clear(GeoColors.White);
                layer.Open();
                layer.Draw(renderer);
            }

            // A MultiPolygon column makes the layer report an area dimension.
            Assert.Equal(DimensionType.Area, layer.DimensionType);
            // world (x, y) is pixel (x, 100 - y); the trial watermark crosses the middle
            var bitmap = (Bitmap)image.NativeImage;
            // Pixel (25,90) is world (25,10), inside the first polygon (10..40 by 5..15). Pixel
            // (85,15) is world (85,85), inside the second polygon. Pixel (75,90) is world (75,10),
            // outside both.
            Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(25, 90).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(85, 15).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(75, 90).ToArgb());
        }

        [Fact]
        public void OpeningATableThatIsNotInGeometryColumnsFails()
        {
            // No test here creates a table named "rivers", and Open must throw with exactly this
            // message.
            var source = new PostgreSqlSource(connectionString, "rivers", "gid");
            Assert.Equal("Srid cannot be found or is invalid.", Assert.Throws<InvalidOperationException>(() => source.Open()).Message);
        }

        [Fact]
        public void ValuesWithCommasOrQuotesAreWrittenAndReadBackAsGiven()
        {
            var source = new PostgreSqlSource(connectionString, CreateRoads(), "gid");
            // A comma and an apostrophe go through the insert path here and through the update
            // path below.
            source.AddFeature(Road("Main St, north", 2, 0, 0, 4, 4));
            source.AddFeature(Road("O'Hara's", 1, 1, 1, 2, 2));
            source.ApplyEditing();
            Feature first = source.GetFeatureById("1", RequireColumnsType.All);
            first.FieldValues["name"] = "Bishop's Gate";
            Feature second = source.GetFeatureById("2", RequireColumnsType.All);
            second.FieldValues["name"] = "Elm, Oak";
            source.UpdateFeatures(new[] { first, second });
            source.ApplyEditing();

            // Only the name column is requested, and the features are sorted by id before their
            // names are compared.
            Assert.Equal(new[] { "Bishop's Gate", "Elm, Oak" }, source.GetFeaturesByIds(new[] { "1", "2" }, new[] { "name" }).OrderBy(f => f.Id).Select(f => f.FieldValues["name"]));
        }

        [Fact]
        public void AnInt8ValueOfAnAddedFeatureIsStored()
        {
            string table = "trees_" + Guid.NewGuid().ToString("N");
            // The bigint height column receives the string "5" from the feature and must give "5"
            // back.
            Execute($"create table {table} (gid serial primary key, height int8, geom geometry(Point, 4326))");
            var source = new PostgreSqlSource(connectionString, table, "gid");
            source.AddFeature(new Feature(new GeoPoint(1, 2), "a", new Dictionary<string, string> { { "height", "5" } }));
            Assert.Equal(1, source.ApplyEditing().SuccessCount);

            Assert.Equal("5", source.GetFeatureById("1", RequireColumnsType.All).FieldValues["height"]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BoundOfATableWithNoGeometryIsEmpty(bool nullGeometryRow)
        {
            // As SqliteSource gives for a table with no indexed row.
            string table = CreateRoads();
            if (nullGeometryRow) Execute($"insert into {table} (name) values ('unplaced')");
            GeoBound bound = new PostgreSqlSource(connectionString, table, "gid").GetBound();
            // Both cases expect all four edges to be zero: the empty table and the table whose
            // only row has a null geometry.
            Assert.Equal(new[] { 0.0, 0, 0, 0 }, new[] { bound.MinX, bound.MinY, bound.MaxX, bound.MaxY });
        }

        [Fact]
        public void ARemovalTheDatabaseRefusesIsCountedAsAFailure()
        {
            string table = CreateRoads();
            // The signs row references gid 1, so the foreign key blocks deleting road 1.
            Execute($"insert into {table} (name) values ('a'); create table {table}_signs (road int references {table}(gid)); insert into {table}_signs values (1)");
            var source = new PostgreSqlSource(connectionString, table, "gid");
            source.RemoveFeature("1");
            // The refused delete comes back as a counted failure in the result, and no exception
            // reaches the test.
            EditingResult result = source.ApplyEditing();

            Assert.Equal(0, result.SuccessCount);
            Assert.Equal(1, result.FailureCount);
        }

        private string CreateRoads()
        {
            // The "N" format gives 32 hex digits without hyphens, so the name works as an unquoted
            // SQL identifier.
            string table = "roads_" + Guid.NewGuid().ToString("N");
            Execute($"create table {table} (gid serial primary key, name varchar(50), lanes int4, geom geometry(LineString, 4326))");
            return table;
        }

        private void Execute(string sql)
        {
            // A new connection is opened for each call, and a string holding several statements
            // separated by semicolons runs as one command.
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private static Feature Road(string name, int lanes, double x1, double y1, double x2, double y2)
        {
            var line = new GeoLine(new[] { new GeoCoordinate(x1, y1), new GeoCoordinate(x2, y2) });
            // Lanes are stored as their string form, as the field values of every feature in these
            // tests are.
            return new Feature(line, name, new Dictionary<string, string> { { "name", name }, { "lanes", lanes.ToString() } });
        }
    }
}
