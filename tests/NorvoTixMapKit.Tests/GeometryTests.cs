/*
 * Checks the geometry core against hand-worked figures: licence status with no licence present,
 * WKT and WKB reading and writing, lengths, areas and perimeters in requested units, union,
 * containment and intersection, feature field parsing and cloning, point translation, bound
 * intersection, signed decimal degrees and the rejection of bad WKT. The shared SquareWithHole
 * string serves as both input and expected output, so several tests show that parsing and writing
 * give back the same text. Expected values come from arithmetic in the comments beside each case,
 * so changing a case means reworking its figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    public class GeometryTests
    {
        // A 10 x 10 square with a 2 x 2 hole: area 100 - 4 = 96, perimeter 40 + 8 = 48.
        const string SquareWithHole = "POLYGON((0 0,10 0,10 10,0 10,0 0),(2 2,2 4,4 4,4 2,2 2))";

        [Fact]
        public void WithoutALicenceTheCoreAnswersInvalidLicenseAndDoesNotThrow()
        {
            // No key resource and no *.lic file ship with the repository.
            Assert.Equal(LicenseStatus.InvalidLicense, LicenseHelper.GetLicenseStatus());
            // A null Exception means the missing licence is reported only through the status, not
            // captured as a failure.
            Assert.Null(LicenseHelper.GetLicenseResult().Exception);
        }

        [Theory]
        [InlineData("point (1.5 -2)", typeof(GeoPoint), "POINT(1.5 -2)")]
        [InlineData("POINT(1E-07 2.5E+20)", typeof(GeoPoint), "POINT(1E-07 2.5E+20)")]
        [InlineData("LINESTRING (0 0, 3 4, 3 10)", typeof(GeoLine), "LINESTRING(0 0,3 4,3 10)")]
        [InlineData(SquareWithHole, typeof(GeoPolygon), SquareWithHole)]
        [InlineData("MULTIPOLYGON (((0 0, 1 0, 1 1, 0 0)), ((5 5, 6 5, 6 6, 5 5), (5.2 5.1, 5.8 5.1, 5.8 5.7, 5.2 5.1)))", typeof(GeoMultiPolygon),
            "MULTIPOLYGON(((0 0,1 0,1 1,0 0)),((5 5,6 5,6 6,5 5),(5.2 5.1,5.8 5.1,5.8 5.7,5.2 5.1)))")]
        public void WktIsReadAndWrittenBack(string wkt, Type type, string expected)
        {
            // The lower-case "point" case shows that the type tag is matched regardless of case.
            Geometry geometry = Geometry.ParseWkt(wkt);

            Assert.IsType(type, geometry);
            // The written form is normalised: an upper-case tag with no space before the
            // parenthesis, a comma with no space between vertices, and exponents kept in E
            // notation, as in 1E-07.
            Assert.Equal(expected, geometry.ToWkt());
        }

        [Fact]
        public void PolygonWithHoleHasItsRingsInWkt()
        {
            var polygon = (GeoPolygon)Geometry.ParseWkt(SquareWithHole);

            // Five coordinates, because the closing vertex 0 0 repeats the first and is kept.
            Assert.Equal(5, polygon.OuterRing.Coordinates.Count);
            // Index 1 of the hole is 2 4, exactly as written, so the ring's vertex order is kept
            // and not reoriented.
            Assert.Equal(new GeoCoordinate(2, 4), polygon.InnerRings.Single().Coordinates[1]);
        }

        [Theory]
        [InlineData(EndianByteOrder.LittleEndian)]
        [InlineData(EndianByteOrder.BigEndian)]
        public void WkbRoundTripKeepsThePolygon(EndianByteOrder byteOrder)
        {
            // Both byte orders run against the same polygon, so one expected length and one
            // expected WKT serve both cases.
            byte[] wkb = new GeoPolygon(SquareWithHole).ToWkb(byteOrder);

            // Order byte, type, ring count, then per ring a count and 5 points of 16 bytes:
            // 1 + 4 + 4 + 2 * (4 + 80) = 177.
            Assert.Equal(177, wkb.Length);
            // The leading order byte is 0 for big-endian and 1 for little-endian, as in standard
            // WKB.
            Assert.Equal(byteOrder == EndianByteOrder.BigEndian ? 0 : 1, wkb[0]);
            // ParseWkb reads that order byte, so either encoding decodes back to the identical
            // WKT.
            Assert.Equal(SquareWithHole, Geometry.ParseWkb(wkb).ToWkt());
        }

        [Theory]
        // 0,0 -> 3,4 -> 3,10 is 5 + 6 = 11 m; 1 m = 3.2808399 ft.
        [InlineData(GeoUnit.Meter, LengthUnit.Meter, 11)]
        [InlineData(GeoUnit.Meter, LengthUnit.Kilometer, 0.011)]
        [InlineData(GeoUnit.Meter, LengthUnit.Feet, 36.0892389)]
        // In degrees the vertices are lon/lat and each leg a great circle on a 6371 km sphere:
        // haversine of 3 deg lon and 4 deg lat gives 0.0872409 rad = 555.81 km, then 6 deg along
        // the meridian 667.17 km.
        [InlineData(GeoUnit.Degree, LengthUnit.Kilometer, 1222.98)]
        public void LineLengthIsGivenInTheRequestedUnit(GeoUnit sourceUnit, LengthUnit targetUnit, double expected)
        {
            var line = new GeoLine("LINESTRING(0 0,3 4,3 10)");

            // Precision 2 compares to the hundredth, which is enough to check the 1222.98 km
            // great-circle sum.
            Assert.Equal(expected, line.GetLength(sourceUnit, targetUnit), 2);
        }

        [Theory]
        [InlineData(AreaUnit.SquareMeters, 96)]
        [InlineData(AreaUnit.Hectares, 0.0096)]
        [InlineData(AreaUnit.SquareFeet, 1033.3354)]
        public void PolygonAreaLeavesOutTheHole(AreaUnit unit, double expected)
        {
            var polygon = new GeoPolygon(SquareWithHole);

            // 96 m2 * 10.7639104 ft2/m2 = 1033.3354.
            Assert.Equal(expected, polygon.GetArea(GeoUnit.Meter, unit), 4);
            // The 48 m perimeter counts both rings, the 40 m outer ring plus the 8 m hole, so hole
            // edges add to perimeter though they take from area.
            Assert.Equal(48, polygon.GetPerimeter(GeoUnit.Meter, LengthUnit.Meter), 9);
        }

        [Fact]
        public void UnionOfTwoOverlappingSquaresIsOnePolygon()
        {
            var first = new GeoPolygon("POLYGON((0 0,2 0,2 2,0 2,0 0))");
            var second = new GeoPolygon("POLYGON((1 1,3 1,3 3,1 3,1 1))");

            // Union returns a GeoMultiPolygon even when the result is a single piece.
            GeoMultiPolygon union = first.Union(second);

            // 4 + 4 - the 1 x 1 overlap = 7; the outline has 8 corners plus the closing vertex.
            Assert.Single(union.Polygons);
            Assert.Equal(7, union.GetArea(GeoUnit.Meter, AreaUnit.SquareMeters), 9);
            Assert.Equal(9, union.Polygons[0].OuterRing.Coordinates.Count);
            // The first square still measures 4 after the union, so Union leaves its receiver
            // unchanged.
            Assert.Equal(4, first.GetArea(GeoUnit.Meter, AreaUnit.SquareMeters), 9);
        }

        [Theory]
        [InlineData("POINT(1 1)", true, true)]
        [InlineData("POINT(3 3)", false, false)]
        [InlineData("LINESTRING(1 1,3 1)", false, true)]
        [InlineData("POLYGON((4 4,5 4,5 5,4 4))", false, false)]
        public void SquareContainsAndIntersects(string wkt, bool contains, bool intersects)
        {
            // The 2 x 2 square: POINT(1 1) lies inside it, POINT(3 3) outside, the line from 1 1
            // to 3 1 crosses the edge at x = 2 and so intersects without being contained, and the
            // triangle at 4..5 lies apart from it.
            var square = new GeoPolygon("POLYGON((0 0,2 0,2 2,0 2,0 0))");
            Geometry target = Geometry.ParseWkt(wkt);

            Assert.Equal(contains, square.Contains(target));
            Assert.Equal(intersects, square.Intersects(target));
        }

        [Fact]
        public void FeatureKeepsItsFieldValuesThroughClone()
        {
            var feature = new Feature(new GeoPolygon(SquareWithHole), "7", new[] { "name=Park", "kind=green" });

            // Clone takes the column names to keep; the checks below show that the original is
            // left unchanged.
            Feature clone = feature.Clone(new[] { "name", "owner" });

            Assert.Equal("Park", feature.FieldValues["name"]);
            Assert.Equal("green", feature.FieldValues["kind"]);
            // A requested column the feature lacks is added empty, and unrequested ones are left out.
            Assert.Equal(new Dictionary<string, string> { { "name", "Park" }, { "owner", "" } }, clone.FieldValues);
            // The clone's bound carries the feature id "7".
            Assert.Equal("7", clone.GetBound().Id);
            Assert.Equal(SquareWithHole, clone.ToWkt());
        }

        [Fact]
        public void FieldValueKeepsTheTextAfterItsFirstSeparator()
        {
            // This feature's field strings use ':' where the feature above used '=', and
            // "opens:08:30" holds further colons after the name.
            var feature = new Feature(new GeoPoint(1, 2), "1", new[] { "opens:08:30", "name:Gate" });

            // Only the first ':' splits name from value, so "08:30" stays whole.
            Assert.Equal("08:30", feature.FieldValues["opens"]);
            Assert.Equal("Gate", feature.FieldValues["name"]);
        }

        [Fact]
        public void CrossingOfTwoDifferentPointsIsEmpty()
        {
            // Distinct points share no crossing, and the result is an empty collection, not null.
            Assert.Empty(new GeoPoint(1, 2).GetCrossing(new GeoPoint(3, 4)));
        }

        [Fact]
        public void PointInMetersMovesByTheGivenDistanceInKilometers()
        {
            var point = new GeoPoint(0, 0);

            // 1 km on a metre map is 1000 map units; the assertion measures only the distance from
            // the origin, so it does not depend on the 90 direction.
            point.Translate(1, LengthUnit.Kilometer, 90, GeoUnit.Meter);

            Assert.Equal(1000, Math.Sqrt(point.X * point.X + point.Y * point.Y), 6);
        }

        [Fact]
        public void IntersectionOfSideBySideBoundsIsTheirSharedEdge()
        {
            // The bounds only touch along x = 10, so their intersection has zero width, not no
            // result.
            GeoBound edge = new GeoBound(0, 0, 10, 10).GetIntersection(new GeoBound(10, 0, 20, 10));

            Assert.Equal(new[] { 10.0, 0, 10, 10 }, new[] { edge.MinX, edge.MinY, edge.MaxX, edge.MaxY });
        }

        [Fact]
        public void DecimalDegreesKeepTheSignBelowOneDegreeAndWhenAdded()
        {
            // The whole-degree part of -0.5 is 0, which carries no sign, so this checks that the
            // negative value still survives.
            Assert.Equal(-0.5, new DecimalDegreeInfo(-0.5).ToDegree(), 9);
            // -10.5 + -10.75 = -21.25, that is -21 degrees 15 minutes.
            Assert.Equal(-21.25, (new DecimalDegreeInfo(-10.5) + new DecimalDegreeInfo(-10.75)).ToDegree(), 9);
        }

        [Fact]
        public void PointMeasuresToASubclassOfAPoint()
        {
            // A grid point is a GeoPoint subclass; (0, 0) to (3, 4) is 5 meters.
            Assert.Equal(5, new GeoPoint(0, 0).GetDistanceTo(new NorvoTix.MapKit.Layers.GridPoint(3, 4, 1)), 9);
        }

        [Theory]
        [InlineData("", typeof(ArgumentNullException))]
        [InlineData("POINT(1)", typeof(ArgumentException))]
        [InlineData("POLYGON((0 0,1 0,1 1,0 0)", typeof(ArgumentException))]
        [InlineData("CIRCLE(1 2)", typeof(NotSupportedException))]
        public void EmptyOrMalformedWktIsRejected(string wkt, Type exceptionType)
        {
            // Assert.Throws demands the exact exception type, so "" must raise
            // ArgumentNullException itself, not just some ArgumentException.
            Assert.Throws(exceptionType, () => Geometry.ParseWkt(wkt));
        }
    }
}
