/*
 * Drives the iOS renderer directly rather than through a view. One test draws a polygon layer with
 * a fill style and a label style through LayerGroup.DrawLayers, then checks that the renderer
 * reports no error and that the target image keeps its 300 x 200 size. The other draws a single
 * ellipse with a hatch brush. In both, Open comes before any drawing, and Error is read inside the
 * using block, before the renderer is disposed.
 */
using System.Collections.Generic;
using System.Drawing;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// The iOS renderer on the Apple stand-in (stubs/Apple), whose drawing calls do nothing.
    /// </summary>
    public class IOSRendererTests
    {
        [Fact]
        public void IOSRendererDrawsAreasAndLabelsAndLeavesTheImageItsSize()
        {
            var parcels = new MemoryLayer();
            parcels.Columns.Add(new FeatureColumn("NAME", "String", 10));
            var square = new GeoPolygon(new[] { new GeoCoordinate(0, 0), new GeoCoordinate(1000, 0), new GeoCoordinate(1000, 1000), new GeoCoordinate(0, 1000), new GeoCoordinate(0, 0) });
            parcels.Features.Add(new Feature(square, "a", new Dictionary<string, string> { { "NAME", "a" } }));
            parcels.Styles.Add(new FillStyle(new GeoColor(120, 180, 90), new GeoColor(40, 70, 30)));
            parcels.Styles.Add(new LabelStyle("NAME", new GeoFont("Arial", 9), new GeoSolidBrush(new GeoColor(0, 0, 0)), new GeoColor(255, 255, 255), 2));
            // 300 x 200 pixels over the 3000 x 2000 m bound below is 10 m a pixel, so the 1000 m
            // square covers 100 x 100 pixels.
            var image = new GeoImage(300, 200);

            using (var renderer = new iOSRenderer(image, new GeoBound(0, 0, 3000, 2000), GeoUnit.Meter))
            {
                renderer.Open();
                LayerGroup.DrawLayers(renderer, new Layer[] { parcels }, null, null);
                // Error is read before Dispose runs at the end of the using block.
                Assert.Null(renderer.Error);
            }

            // Once the renderer is disposed, the image's native form must be a System.Drawing
            // Bitmap of the size it was created with.
            var bitmap = Assert.IsType<Bitmap>(image.NativeImage);
            Assert.Equal((300, 200), (bitmap.Width, bitmap.Height));
        }

        [Fact]
        public void IOSRendererDrawsAnEllipseWithAHatchBrush()
        {
            var image = new GeoImage(300, 200);

            using (var renderer = new iOSRenderer(image, new GeoBound(0, 0, 3000, 2000), GeoUnit.Meter))
            {
                renderer.Open();
                // A 20 x 20 ellipse at the image centre (150, 100) with a null pen, so only the
                // hatch brush fill is drawn.
                renderer.DrawEllipse(new ScreenCoordinateF(150, 100), 20, 20, null, new GeoHatchBrush(GeoHatchStyle.Horizontal, new GeoColor(0, 0, 0), new GeoColor(255, 255, 255)));
                Assert.Null(renderer.Error);
            }
        }
    }
}
