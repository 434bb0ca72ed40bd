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
        public void NamedEllipsoidWithItsOwnFlatteningGivenAgainReprojects()
        {
            var projection = new Proj4Projection(SpatialReferences.GetWgs84(), SpatialReference.ParseProj4("+proj=merc +ellps=GRS80 +rf=298.257222101 +units=m"));

            // echo 10 50 | cs2cs -f %.6f +proj=longlat +datum=WGS84 +to +proj=merc +ellps=GRS80 +rf=298.257222101 +units=m
            GeoPoint mercator = projection.ConvertToTarget(new GeoPoint(10, 50));
            Assert.Equal(1113194.907933, mercator.X, 3);
            Assert.Equal(6413524.594003, mercator.Y, 3);
        }

        [Fact]
        public void LoadingAnotherProj4OrSavedXmlRebuildsUnitAndMultiplicator()
        {
            SpatialReference reference = SpatialReference.ParseProj4("+proj=utm +zone=32 +datum=WGS84 +units=m +no_defs");
            reference.LoadProj4("+proj=longlat +datum=WGS84 +no_defs");
            Assert.Equal(GeoUnit.Degree, reference.Unit);
            Assert.Equal(0, reference.UnitMultiplicator);

            var reloaded = new SpatialReference();
            reloaded.LoadFromXml(SpatialReference.ParseProj4("+proj=utm +zone=32 +datum=WGS84 +units=us-ft +no_defs").SaveAsXml());
            Assert.Equal(0.3048006096, reloaded.UnitMultiplicator, 9);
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

        [Theory]
        // echo 9.5 50.5 | cs2cs -f %.6f +proj=longlat +datum=WGS84 +to +proj=tmerc +lat_0=0 +lon_0=9 +k=1 +x_0=3500000 +y_0=0 +ellps=bessel +towgs84=598.1,73.7,418.2,0.202,0.045,-2.455,6.7 +units=m +no_defs
        [InlineData("31467", 9.5, 50.5, 3535548.716972, 5596143.842715)]
        // echo -90 40 | cs2cs -f %.6f +proj=longlat +datum=WGS84 +to +proj=laea +lat_0=45 +lon_0=-100 +x_0=0 +y_0=0 +ellps=sphere +units=m +no_defs
        [InlineData("2163", -90, 40, 850045.515520, -504360.089264)]
        // echo -80 45 | cs2cs -f %.6f +proj=longlat +datum=WGS84 +to +proj=aea +lat_0=40 +lon_0=-96 +lat_1=20 +lat_2=60 +x_0=0 +y_0=0 +ellps=GRS80 +towgs84=0,0,0,0,0,0,0 +units=m +no_defs
        [InlineData("102008", -80, 45, 1180749.059858, 690579.547888)]
        // echo 10 50 | cs2cs -f %.6f +proj=longlat +datum=WGS84 +to +proj=sinu +R=6371000 +units=m
        [InlineData("+proj=sinu +R=6371000 +units=m", 10, 50, 714747.211071, 5559746.332228)]
        // echo -80 45 | cs2cs -f %.6f +proj=longlat +datum=WGS84 +to +proj=eqdc +lat_1=20 +lat_2=60 +lon_0=-96 +ellps=GRS80 +units=m
        [InlineData("+proj=eqdc +lat_1=20 +lat_2=60 +lon_0=-96 +ellps=GRS80 +units=m", -80, 45, 1180383.275209, 5089062.031023)]
        // echo 10.5 50.5 | cs2cs -f %.6f +proj=longlat +datum=WGS84 +to +proj=cass +lat_0=50 +lon_0=10 +x_0=40000 +y_0=10000 +ellps=bessel +units=m
        [InlineData("+proj=cass +lat_0=50 +lon_0=10 +x_0=40000 +y_0=10000 +ellps=bessel +units=m", 10.5, 50.5, 75470.125951, 65730.041506)]
        public void ReferenceByCodeOrProj4ReprojectsAsCs2csAlsoAfterItsWktRoundTrip(string reference, double lon, double lat, double x, double y)
        {
            SpatialReference target = reference.StartsWith("+") ? SpatialReference.ParseProj4(reference) : SpatialReference.ParseSrid(int.Parse(reference));
            SpatialReference back = SpatialReference.ParseProj4(SpatialReference.ConvertWktToProj4(SpatialReference.ConvertProj4ToWkt(target.Proj4)));

            Assert.Equal(GeoUnit.Meter, target.Unit);
            foreach (SpatialReference spatialReference in new[] { target, back })
            {
                GeoPoint projected = new Proj4Projection(SpatialReferences.GetWgs84(), spatialReference).ConvertToTarget(new GeoPoint(lon, lat));
                Assert.Equal(x, projected.X, 3);
                Assert.Equal(y, projected.Y, 3);
            }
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
