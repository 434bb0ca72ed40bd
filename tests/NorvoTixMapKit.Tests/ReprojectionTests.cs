using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    public class ReprojectionTests
    {
        [Fact]
        public void LonLatPointGoesToSphericalMercatorAndBack()
        {
            var projection = new Proj4Projection(SpatialReferences.GetWgs84(), SpatialReferences.GetSphericalMercator());

            // echo 10 50 | cs2cs -f %.6f +proj=longlat +datum=WGS84 +to +proj=merc +a=6378137 +b=6378137 +nadgrids=@null
            GeoPoint mercator = projection.ConvertToTarget(new GeoPoint(10, 50));
            Assert.Equal(1113194.907933, mercator.X, 5);
            Assert.Equal(6446275.841017, mercator.Y, 5);

            GeoPoint lonLat = projection.ConvertToSource(mercator);
            Assert.Equal(10, lonLat.X, 7);
            Assert.Equal(50, lonLat.Y, 7);
        }

        [Fact]
        public void PointGoesToTheUtmZoneOfItsEpsgCode()
        {
            var projection = new Proj4Projection(SpatialReference.ParseSrid(4326), SpatialReference.ParseSrid(32632));

            // echo 10 50 | cs2cs -f %.6f +proj=longlat +datum=WGS84 +to +proj=utm +zone=32 +datum=WGS84
            GeoPoint utm = projection.ConvertToTarget(new GeoPoint(10, 50));
            Assert.Equal(571666.447503, utm.X, 3);
            Assert.Equal(5539109.815299, utm.Y, 3);
        }

        [Fact]
        public void DatumShiftOfTowgs84IsApplied()
        {
            var projection = new Proj4Projection(
                SpatialReference.ParseProj4("+proj=longlat +ellps=bessel +towgs84=598.1,73.7,418.2,0.202,0.045,-2.455,6.7 +no_defs"),
                SpatialReferences.GetWgs84());

            // echo 10 50 | cs2cs -f %.10f +proj=longlat +ellps=bessel +towgs84=598.1,73.7,418.2,0.202,0.045,-2.455,6.7 +to +proj=longlat +datum=WGS84
            GeoPoint shifted = projection.ConvertToTarget(new GeoPoint(10, 50));
            Assert.Equal(9.9988139253, shifted.X, 9);
            Assert.Equal(49.9988572643, shifted.Y, 9);
        }

        [Fact]
        public void PolygonKeepsItsRingsWhenReprojected()
        {
            var projection = new Proj4Projection(SpatialReferences.GetWgs84(), SpatialReferences.GetSphericalMercator());
            var polygon = new GeoPolygon("POLYGON((0 0,10 0,10 10,0 10,0 0),(2 2,4 2,4 4,2 4,2 2))");

            var projected = (GeoPolygon)projection.ConvertToTarget(polygon);

            Assert.Single(projected.InnerRings);
            Assert.Equal(5, projected.OuterRing.Coordinates.Count);
            Assert.Equal(1113194.907933, projected.OuterRing.Coordinates[1].X, 5);
        }

        [Fact]
        public void Proj4SurvivesTheRoundTripThroughWkt()
        {
            const string proj4 = "+proj=utm +zone=32 +datum=WGS84 +units=m +no_defs";

            string wkt = SpatialReference.ConvertProj4ToWkt(proj4);
            string back = SpatialReference.ConvertWktToProj4(wkt);

            Assert.Contains("Transverse_Mercator", wkt);
            Assert.Equal(proj4.Split(' ').OrderBy(p => p), back.Split(' ').OrderBy(p => p));
        }

        [Fact]
        public void UnknownEpsgCodeGivesAnEmptyReferenceThatDoesNotReproject()
        {
            SpatialReference unknown = SpatialReference.ParseSrid(999999);

            Assert.True(unknown.IsEmpty);
            Assert.False(new Proj4Projection(SpatialReferences.GetWgs84(), unknown).CanReproject);
        }
    }
}
