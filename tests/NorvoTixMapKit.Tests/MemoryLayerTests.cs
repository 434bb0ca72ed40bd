/*
 * Checks MemoryLayer both as a data source and as something drawn. The first test opens a layer
 * holding two point features, then checks its bound, a bound query that selects one feature, and
 * the column list. The second draws a projection-less layer through a LayerGroup onto a white
 * image and reads back one pixel.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    public class MemoryLayerTests
    {
        [Fact]
        public void MemoryLayerWithFeaturesAndColumnsIsQueriedByBound()
        {
            var layer = new MemoryLayer();
            layer.Columns.Add(new FeatureColumn("NAME", "String", 10));
            layer.Features.Add(new Feature(new GeoPoint(1, 1), "a", new Dictionary<string, string> { { "NAME", "first" } }));
            layer.Features.Add(new Feature(new GeoPoint(8, 8), "b", new Dictionary<string, string> { { "NAME", "second" } }));
            // Open comes before GetBound and the source queries that follow.
            layer.Open();

            // The points (1, 1) and (8, 8) span the bound, so MinX is 1 and MaxY is 8.
            GeoBound bound = layer.GetBound();
            Assert.Equal(1, bound.MinX, 5);
            Assert.Equal(8, bound.MaxY, 5);
            // The 0..2 box holds only the point at (1, 1), so Single finds "first".
            Feature found = layer.Source.GetFeaturesIntersectsBound(new GeoBound(0, 0, 2, 2), RequireColumnsType.All).Single();
            Assert.Equal("first", found.FieldValues["NAME"]);
            Assert.Equal(new[] { "NAME" }, layer.Source.GetColumns().Select(c => c.Name));
        }

        [Fact]
        public void GroupDrawsAChildLayerWithoutAProjection()
        {
            var layer = new MemoryLayer { Projection = null };
            // The feature is built from a bound with a null field dictionary, which the layer must
            // still draw.
            layer.Features.Add(new Feature(new GeoBound(10, 10, 40, 40), "a", (IDictionary<string, string>)null));
            layer.Styles.Add(new FillStyle(GeoColors.Blue));
            var image = new GeoImage(100, 100);
            using (Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, 100, 100), GeoUnit.Meter))
            {
                renderer.Clear(GeoColors.White);
                new LayerGroup(new Layer[] { layer }).Draw(renderer);
            }

            // On the 100 x 100 image at one unit a pixel, pixel (15, 85) is world (15, 100 - 85) =
            // (15, 15), inside the 10..40 square.
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)image.NativeImage).GetPixel(15, 85).ToArgb());
        }
    }
}
