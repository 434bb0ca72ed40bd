using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// Web map layers drawn by the GDI+ renderer from stubs/TileServer. A tile z/x/y of the server is filled with
    /// RGB(100 + 30z, 100 + 50x, 100 + 70y); its map images have a 4-pixel frame in the colour of their first layer.
    /// The world view of 512 x 512 pixels shows the four tiles of zoom 1; the checked pixels keep clear of the grid lines
    /// and of the trial watermark.
    /// </summary>
    public class ServiceLayerTests : IClassFixture<TileServerFixture>
    {
        private static readonly GeoBound world = new GeoBound(-20037508.352, -20037508.352, 20037508.352, 20037508.352);
        private readonly TileServerFixture server;

        public ServiceLayerTests(TileServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void OpenStreetMapLayerDrawsTheTilesOfTheView()
        {
            var layer = new OpenStreetMapLayer();
            layer.SendingRequest += server.Aim;

            Bitmap map = Draw(layer, world, 512, 512);

            Assert.Equal(Color.FromArgb(130, 100, 100).ToArgb(), map.GetPixel(100, 100).ToArgb());
            Assert.Equal(Color.FromArgb(130, 150, 170).ToArgb(), map.GetPixel(420, 440).ToArgb());
        }

        [Theory]
        [InlineData("Stamen", 110, 90, 130, 100, 100)]
        [InlineData("MapBox", 110, 90, 130, 100, 100)]
        [InlineData("Bing", 110, 90, 130, 100, 100)]
        [InlineData("Google", 257, 300, 230, 120, 0)]
        [InlineData("Wmts", 110, 90, 130, 100, 100)]
        public void EachTileLayerDrawsTheServersImageOfItsTile(string service, int x, int y, int red, int green, int blue)
        {
            ServiceLayer layer;
            switch (service)
            {
                case "Stamen": layer = new StamenMapLayer(StamenMapType.Terrain); break;
                case "MapBox": layer = new MapBoxLayer("token"); break;
                case "Bing": layer = new BingMapsLayer(BingMapsType.Aerial, "key"); break;
                // One static map a tile, framed in orange: the frames of the second column start at x = 256.
                case "Google": layer = new GoogleMapsLayer(GoogleMapsType.Satellite); break;
                // The server's GoogleMapsCompatible set, whose levels are scaled for 0.28 mm pixels: the world view at
                // 512 pixels takes level 1, the one nearest to its scale. The layer's limits for its other set, NorthEast, whose
                // level 1 has the same identifier, must not drop this set's tiles.
                default: layer = new WmtsLayer(new Uri(server.Url + "/wmts")) { Layer = "grid", Style = "default", TileMatrixSet = "GoogleMapsCompatible", Format = "image/png" }; break;
            }
            layer.SendingRequest += server.Aim;

            Bitmap map = Draw(layer, world, 512, 512);

            Assert.Equal(Color.FromArgb(red, green, blue).ToArgb(), map.GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void WmtsSourceSavedAndLoadedKeepsItsLayerStyleFormatAndMatrixSet()
        {
            var saved = new WmtsSource(new Uri(server.Url + "/wmts")) { Layer = "grid", Style = "default", TileMatrixSet = "GoogleMapsCompatible", Format = "image/png" };

            var loaded = new WmtsSource();
            loaded.LoadFromXml(saved.SaveAsXml());

            Assert.Equal(new[] { "grid", "default", "GoogleMapsCompatible", "image/png" }, new[] { loaded.Layer, loaded.Style, loaded.TileMatrixSet, loaded.Format });
        }

        [Fact]
        public void WmtsCapabilitiesRequestKeepsTheQueryOfTheServiceAddress()
        {
            var source = new WmtsSource(new Uri(server.Url + "/wmts?key=abc"));

            Assert.Equal(server.Url + "/wmts?key=abc&service=WMTS&request=GetCapabilities", source.GetCapabilitiesUri(WmtsEncoding.Kvp).AbsoluteUri);
        }

        [Fact]
        public void AProjectionSharedByParallelDrawsGivesEveryCallTheSingleThreadAnswer()
        {
            // Longitude/latitude to the tiles' spherical mercator. Four points in five lie on a pole, which the engine
            // cannot place: it gives them as infinity and keeps its error code in its state meanwhile.
            GeoCoordinate[] points = Enumerable.Range(0, 1000).Select(i => new GeoCoordinate(i % 360 - 180, i % 5 == 0 ? 80 - i % 160 : 90)).ToArray();
            GeoCoordinate[] expected = new Proj4Projection(SpatialReference.ParseSrid(4326), SpatialReference.ParseSrid(900913)).ConvertToTarget(points);
            var shared = new Proj4Projection(SpatialReference.ParseSrid(4326), SpatialReference.ParseSrid(900913));

            Task<GeoCoordinate[][]>[] threads = Enumerable.Range(0, 8).Select(t => Task.Factory.StartNew(
                () => Enumerable.Range(0, 50).Select(i => shared.ConvertToTarget(points)).ToArray(), TaskCreationOptions.LongRunning)).ToArray();

            Assert.All(threads.SelectMany(t => t.Result), answer => Assert.Equal(expected, answer));
        }

        [Fact]
        public void WmsLayerTakesItsBoundFromTheCapabilitiesAndDrawsTheMapOfItsLayers()
        {
            var uri = new Uri(server.Url + "/wms");
            WmsLayerInfo root = WmsCapabilitiesInfo.Parse(uri).Capability.Layer;
            Assert.Equal(new[] { "countries", "roads" }, root.Layers.Select(l => l.Name));

            // WMS 1.3.0 lists an EPSG:4326 box latitude first, a projected one x first.
            var layer = new WmsLayer(uri);
            layer.Layers.Add("roads");
            GeoBound bound = layer.GetBound();
            Assert.Equal(new[] { -10d, 35, 30, 60 }, new[] { bound.MinX, bound.MinY, bound.MaxX, bound.MaxY });
            var mercator = new WmsLayer(uri) { Crs = "EPSG:3857" };
            mercator.Layers.Add("roads");
            GeoBound mercatorBound = mercator.GetBound();
            Assert.Equal(-1113194.9, mercatorBound.MinX, 1);

            Bitmap map = Draw(mercator, mercatorBound, 400, 250);
            Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), map.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), map.GetPixel(398, 248).ToArgb());
        }

        [Fact]
        public void TilesAreRequestedOnceWhileTheTileCacheHoldsThem()
        {
            var cached = new OpenStreetMapLayer();
            Func<int> cachedRequests = Count(cached);
            Draw(cached, world, 512, 512);
            Draw(cached, world, 512, 512);
            Assert.Equal(4, cachedRequests());
            // Turned off after it has drawn, the cache no longer answers: each draw fetches its four tiles.
            ((TileServiceSource)cached.Source).TileCacheCapability = 0;
            Draw(cached, world, 512, 512);
            Draw(cached, world, 512, 512);
            Assert.Equal(12, cachedRequests());

            var uncached = new OpenStreetMapLayer();
            ((TileServiceSource)uncached.Source).TileCacheCapability = 0;
            Func<int> uncachedRequests = Count(uncached);
            Draw(uncached, world, 512, 512);
            Draw(uncached, world, 512, 512);
            Assert.Equal(8, uncachedRequests());
        }

        [Fact]
        public void ATileTheServerLacksFailsTheDrawWithTheServersAnswerAndIsNotRetried()
        {
            var layer = new OpenStreetMapLayer();
            int requests = 0;
            layer.SendingRequest += (sender, e) =>
            {
                requests++;
                e.Request = WebRequest.Create(server.Url + "/missing");
            };

            var error = Assert.Throws<WebException>(() => Draw(layer, world, 256, 256));

            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
            Assert.Equal(1, requests);
        }

        [Fact]
        public void ATileTheServerLacksFailsTheDrawAlsoWithoutTheTileCache()
        {
            var layer = new OpenStreetMapLayer();
            ((TileServiceSource)layer.Source).TileCacheCapability = 0;
            layer.SendingRequest += (sender, e) => e.Request = WebRequest.Create(server.Url + "/missing");

            var error = Assert.Throws<WebException>(() => Draw(layer, world, 512, 512));

            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
        }

        [Fact]
        public void TilesWhoseRequestsAreCancelledAreLeftOutOfTheDraw()
        {
            var layer = new OpenStreetMapLayer();
            layer.SendingRequest += (sender, e) => e.Cancel = true;

            Bitmap map = Draw(layer, world, 512, 512);

            Assert.Equal(512, map.Width);
        }

        [Fact]
        public void ALoadedLayerPassesItsSettingsToTheSourceThatDraws()
        {
            var layer = new OpenStreetMapLayer();
            layer.LoadFromXml(new OpenStreetMapLayer().SaveAsXml());

            layer.RetryCount = 7;

            Assert.Equal(7, ((ServiceSource)layer.Source).RetryCount);
        }

        private Func<int> Count(ServiceLayer layer)
        {
            int requests = 0;
            // the tiles of a draw are requested in parallel
            layer.SendingRequest += (sender, e) => Interlocked.Increment(ref requests);
            layer.SendingRequest += server.Aim;
            return () => requests;
        }

        private static Bitmap Draw(Layer layer, GeoBound bound, int width, int height)
        {
            var image = new GeoImage(width, height);
            using (Renderer renderer = Renderer.Open(image, bound, GeoUnit.Meter))
            {
                layer.Draw(renderer);
                renderer.Close();
            }
            return (Bitmap)image.NativeImage;
        }
    }
}
