/*
 * Serves an in-memory map of two filled squares through an ASP.NET Core test host and checks its
 * tile, bound and feature endpoints, the file tile cache, the model manager and what happens when
 * a draw fails. The constructor builds and opens the MapModel, and Dispose closes it and deletes
 * the temporary folder. Each Get call builds a fresh host that registers this model as a
 * singleton, sends one request and disposes the host. The cache, manager and draw-error tests call
 * the model directly, without HTTP.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.WebApi;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>A host's controller: tiles and features of the map model the host registers.</summary>
    public class WebApiTestController : Controller
    {
        /// <summary>
        /// The same model instance the host registers as a singleton, so every request in a test
        /// draws the one map.
        /// </summary>
        private readonly MapModel mapModel;

        public WebApiTestController(MapModel mapModel)
        {
            this.mapModel = mapModel;
        }

        [HttpGet("xyz/{z}/{x}/{y}")]
        public IActionResult Xyz(int z, int x, int y) => this.XyzTile(mapModel, x, y, z);

        [HttpGet("bound")]
        public IActionResult Bound(double minX, double minY, double maxX, double maxY, int width, int height) => this.BoundTile(mapModel, new GeoBound(minX, minY, maxX, maxY), width, height);

        [HttpGet("features")]
        public IActionResult Features(double minX, double minY, double maxX, double maxY)
        {
            // Only the first layer is searched; the model built in the test constructor has just
            // one.
            var layer = (FeatureLayer)mapModel.Layers.First();
            // With the Default inclusions the JSON has id, wkt and field values but no vertices,
            // as the features test checks.
            return Json(ControllerExtensions.Features(layer.Source.GetFeaturesIntersectsBound(new GeoBound(minX, minY, maxX, maxY), RequireColumnsType.All), FeatureResultInclusions.Default));
        }
    }

    public class WebApiTests : IDisposable
    {
        /// <summary>
        /// Alpha 255 makes the colour equal the opaque pixels the renderer fills.
        /// </summary>
        private static readonly Color Fill = Color.FromArgb(255, 30, 140, 60);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ntx-webapi-" + Guid.NewGuid().ToString("N"));
        private readonly MapModel mapModel;

        public WebApiTests()
        {
            Directory.CreateDirectory(folder);
            // Two squares in degrees: "north" (10..50, 10..50) and "west" (-120..-60, -40..20).
            var layer = new MemoryLayer();
            // NAME is a string column of width 10, enough for "north" and "west".
            layer.Columns.Add(new FeatureColumn("NAME", "String", 10));
            layer.Features.Add(new Feature(new GeoPolygon("POLYGON((10 10, 50 10, 50 50, 10 50, 10 10))"), "1", new Dictionary<string, string> { { "NAME", "north" } }));
            layer.Features.Add(new Feature(new GeoPolygon("POLYGON((-120 -40, -60 -40, -60 20, -120 20, -120 -40))"), "2", new Dictionary<string, string> { { "NAME", "west" } }));
            layer.Styles.Add(new FillStyle(new GeoColor(Fill.R, Fill.G, Fill.B)));
            // The model works in degrees; it is opened here and closed in Dispose.
            mapModel = new MapModel(GeoUnit.Degree, new[] { layer });
            mapModel.Open();
        }

        public void Dispose()
        {
            mapModel.Close();
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task XyzTileIsTheModelsDrawingAsPng()
        {
            // At zoom 1 a tile spans 180 degrees, so tile (1, 0) covers x 0..180, y 90..-90 and
            // "north" fills pixels 14..71 across and 57..114 down.
            using (var response = await Get("xyz/1/1/0"))
            using (var image = await ReadImage(response, "image/png"))
            {
                Assert.Equal(new Size(256, 256), image.Size);
                // Pixel (40, 90) lies within 14..71 across and 57..114 down, so it is inside
                // "north".
                Assert.Equal(Fill.ToArgb(), image.GetPixel(40, 90).ToArgb());
                // Pixel (200, 30) lies outside both squares, so it keeps the transparent
                // background.
                Assert.Equal(0, image.GetPixel(200, 30).A);
            }
        }

        [Fact]
        public async Task BoundTileHasTheAskedSizeAndShowsTheBound()
        {
            // Half a degree a pixel: "west" fills pixels 20..140 across and 80..200 down.
            using (var response = await Get("bound?minX=-130&minY=-50&maxX=60&maxY=60&width=380&height=220"))
            using (var image = await ReadImage(response, "image/png"))
            {
                // Pixel (30, 190) maps to (-115, -35) in "west", (300, 50) to (20, 35) in "north",
                // and (200, 150) to (-30, -15), where nothing is drawn.
                Assert.Equal(new Size(380, 220), image.Size);
                Assert.Equal(Fill.ToArgb(), image.GetPixel(30, 190).ToArgb());
                Assert.Equal(Fill.ToArgb(), image.GetPixel(300, 50).ToArgb());
                Assert.Equal(0, image.GetPixel(200, 150).A);
            }
        }

        [Fact]
        public async Task SecondRequestForATileIsAnsweredFromTheFileTileCache()
        {
            // The cache is named "regions" inside the folder; the foreign file other.txt must
            // survive Clear.
            mapModel.TileCache = new FileTileCache("regions", folder);
            File.WriteAllText(Path.Combine(folder, "other.txt"), "kept");
            using (var first = await ReadImage(await Get("xyz/1/1/0"), "image/png"))
            {
                Assert.Equal(Fill.ToArgb(), first.GetPixel(40, 90).ToArgb());
            }

            // The drawn tile is saved in the background under {Directory}/{Name}/{scale}/{column}/{row}.png.
            double scale = new ScaleLevels()[1].Scale;
            string tilePath = Path.Combine(folder, "regions", scale.ToString("F6", CultureInfo.InvariantCulture), "1", "0.png");
            // Waits up to 100 x 50 ms for the background save, then 200 ms more so the write is
            // finished before the file is overwritten.
            for (int i = 0; i < 100 && !File.Exists(tilePath); i++) Thread.Sleep(50);
            Thread.Sleep(200);
            using (var blue = new Bitmap(256, 256))
            {
                using (var graphics = Graphics.FromImage(blue)) graphics.Clear(Color.Blue);
                // The tile is overwritten in blue, so a blue second response shows it came from
                // the cache and was not drawn again.
                blue.Save(tilePath, System.Drawing.Imaging.ImageFormat.Png);
            }

            using (var second = await ReadImage(await Get("xyz/1/1/0"), "image/png"))
            {
                Assert.Equal(Color.Blue.ToArgb(), second.GetPixel(5, 5).ToArgb());
            }

            var error = Assert.Throws<ArgumentNullException>(() => mapModel.TileCache.Save(null));
            // StartsWith is used because ArgumentNullException can append the parameter name to
            // its message.
            Assert.StartsWith("tile 参数不能为空", error.Message);
            // Clear removes this cache's folder only, not the directory it lies in.
            mapModel.TileCache.Clear();
            Assert.False(Directory.Exists(Path.Combine(folder, "regions")));
            Assert.True(File.Exists(Path.Combine(folder, "other.txt")));
        }

        [Fact]
        public void ClearOfAnUnnamedCacheRemovesOnlyItsScaleFolders()
        {
            // Unnamed, the cache keeps its tiles in the directory itself: {Directory}/{scale}/{column}/{row}.png.
            var cache = new FileTileCache { Directory = folder };
            // Scale 1000 in F6 format gives the folder name "1000.000000".
            cache.Save(new Tile { Scale = 1000, Column = 1, Row = 0, Image = new GeoImage(new Bitmap(8, 8)) });
            File.WriteAllText(Path.Combine(folder, "other.txt"), "kept");
            // A numeric folder not written by the cache, which Clear must leave in place.
            Directory.CreateDirectory(Path.Combine(folder, "12345"));
            Assert.True(File.Exists(Path.Combine(folder, "1000.000000", "1", "0.png")));

            cache.Clear();
            Assert.False(Directory.Exists(Path.Combine(folder, "1000.000000")));
            Assert.True(File.Exists(Path.Combine(folder, "other.txt")));
            Assert.True(Directory.Exists(Path.Combine(folder, "12345")));
        }

        [Fact]
        public async Task FeaturesInABoundComeAsIdWktAndFieldValues()
        {
            using (var response = await Get("features?minX=0&minY=0&maxX=60&maxY=60"))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var features = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
                // Only "north" meets the box 0..60; "west" lies at x -120..-60.
                var feature = Assert.Single(features.EnumerateArray());
                Assert.Equal("1", feature.GetProperty("id").GetString());
                // The WKT is written without a space after each comma.
                Assert.Equal("POLYGON((10 10,50 10,50 50,10 50,10 10))", feature.GetProperty("wkt").GetString());
                Assert.Equal("north", feature.GetProperty("fieldValues").GetProperty("NAME").GetString());
                Assert.False(feature.TryGetProperty("vertices", out _));
            }
        }

        [Fact]
        public async Task InvalidZoomLevelIsABadRequestAndHandsTheModelBack()
        {
            // The tile matrix has 20 scales, so zoom levels run from 0 to 19.
            mapModel.IsInUsing = true;
            using (var response = await Get("xyz/20/0/0"))
            {
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                Assert.Equal("缩放等级索引无效", await response.Content.ReadAsStringAsync());
            }
            Assert.False(mapModel.IsInUsing);
        }

        [Fact]
        public void MapModelManagerLendsAModelToOneUserAndClosesIdleModelsOnEveryTick()
        {
            var manager = new MapModelManager { KeepOpenMilliseconds = 100 };
            // Nothing is lent yet, so the factory's model is returned; the second call, made while
            // it is lent, gets a new model.
            MapModel first = manager.Dequeue("map", () => mapModel);
            MapModel second = manager.Dequeue("map", () => new MapModel());
            Assert.Same(mapModel, first);
            Assert.NotSame(first, second);

            // Drawing ends the use, so the model is lent again.
            first.GetImage(new GeoBound(0, 0, 60, 60), 32, 32).Dispose();
            Assert.Same(first, manager.Dequeue("map", null));
            first.IsInUsing = false;

            var layer = first.Layers.First();
            // Reopened twice, the model must be closed by the timer each time, waiting up to 100 x
            // 20 ms.
            for (int tick = 0; tick < 2; tick++)
            {
                // The timer may close the model at once, so only the closing is checked.
                first.Open();
                for (int i = 0; i < 100 && layer.IsOpened; i++) Thread.Sleep(20);
                Assert.False(layer.IsOpened);
            }
            // Timeout.Infinite stops the manager from closing more models once the test is over.
            manager.KeepOpenMilliseconds = Timeout.Infinite;
        }

        [Fact]
        public void DrawErrorPaintsTheNoDataImageUnlessThrowErrorIsSet()
        {
            // The shapefile does not exist, yet GetImage returns a 64-pixel image instead of
            // throwing.
            var broken = new MapModel(GeoUnit.Degree, new[] { new ShapefileLayer(Path.Combine(folder, "missing.shp")) });
            using (var image = broken.GetImage(new GeoBound(0, 0, 10, 10), 64, 64))
            {
                Assert.Equal(64, ((Bitmap)image.NativeImage).Width);
            }

            broken.ThrowError = true;
            // With ThrowError set, the same draw error reaches the caller.
            Assert.ThrowsAny<Exception>(() => broken.GetImage(new GeoBound(0, 0, 10, 10), 64, 64));
        }

        private async Task<HttpResponseMessage> Get(string path)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            builder.Services.AddSingleton(mapModel);
            // The test assembly is added as an application part so the controller above is found.
            builder.Services.AddControllers().AddApplicationPart(typeof(WebApiTestController).Assembly);
            await using (var app = builder.Build())
            {
                app.MapControllers();
                await app.StartAsync();
                // GetAsync reads the whole body before it returns, so the response can still be
                // read after the host is disposed.
                return await app.GetTestClient().GetAsync(path);
            }
        }

        private static async Task<Bitmap> ReadImage(HttpResponseMessage response, string contentType)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The media type is checked before the body is decoded as a bitmap.
            Assert.Equal(contentType, response.Content.Headers.ContentType.MediaType);
            return new Bitmap(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
        }
    }
}
