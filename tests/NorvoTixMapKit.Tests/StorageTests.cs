/*
 * Round-trips layers, styles, spatial references, a projection, an image and a pen through
 * SaveAsXml, a text string, XElement.Parse and LoadFromXml into a fresh object. Layers are checked
 * by comparing the saved XML of both copies and by drawing both with Draw and comparing every
 * pixel. A shapefile layer is written into a temporary folder made for each test, so the reloaded
 * source can be checked against its file path and encoding. The last test truncates saved geometry
 * text and expects loading to throw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// State saved through IStorable.SaveAsXml, written out as text, parsed and loaded into a new object with
    /// LoadFromXml. Layers are drawn onto a 100 x 100 image of the world bound (0, 0)-(100, 100), world (x, y) at
    /// pixel (x, 100 - y), as in RenderingTests.
    /// </summary>
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test writes into its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ntx-storage-" + Guid.NewGuid().ToString("N"));

        public StorageTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FeatureLayerSavedAsXmlLoadsBackAndDrawsTheSameImage()
        {
            var layer = new MemoryLayer();
            layer.Columns.Add(new FeatureColumn("POP", "String", 10));
            layer.Columns.Add(new FeatureColumn("NAME", "String", 10));
            // The boxes span (10, 5)-(40, 45) and (60, 5)-(90, 45).
            layer.Features.Add(Box(10, "30", "Alpha"));
            layer.Features.Add(Box(60, "80", "Beta"));
            // A break applies from its value upward, so POP 30 takes the green fill and POP 80 the
            // red one.
            layer.Styles.Add(new ClassBreakStyle("POP", new[]
            {
                new ClassBreak(double.MinValue, new Style[] { new FillStyle(GeoColors.Green) }),
                new ClassBreak(50, new Style[] { new FillStyle(GeoColors.Red) })
            }));
            // The transparent fill with a black outline is drawn after the class fill, so the
            // edges end up black while the inside keeps the class colour.
            layer.Styles.Add(new FillStyle(GeoColors.Transparent, GeoColors.Black));
            layer.Styles.Add(new LabelStyle("NAME", new GeoFont("Arial", 10), GeoBrushes.Black, null));
            XElement saved = layer.SaveAsXml();

            var reloaded = new MemoryLayer();
            reloaded.LoadFromXml(XElement.Parse(saved.ToString()));

            // Saving the reloaded layer must give the same XML text, so nothing serialized is lost
            // or changed by the round trip.
            Assert.Equal(saved.ToString(), reloaded.SaveAsXml().ToString());
            Bitmap before = Draw(layer);
            Bitmap after = Draw(reloaded);
            // The labels sit in the middle of each box, about pixel row 75; its bottom rows keep the class colour, its edge the outline.
            Assert.Equal(Color.Green.ToArgb(), after.GetPixel(15, 94).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), after.GetPixel(65, 94).ToArgb());
            // Pixel (10, 90) is world (10, 10), on the left edge of box Alpha, where the outline
            // is drawn.
            Assert.Equal(Color.Black.ToArgb(), after.GetPixel(10, 90).ToArgb());
            // The query yields one item per pixel that differs between the two drawings, so empty
            // means the images are identical.
            Assert.Empty(from x in Enumerable.Range(0, 100) from y in Enumerable.Range(0, 100) where before.GetPixel(x, y) != after.GetPixel(x, y) select x);
        }

        [Fact]
        public void GroupInAGroupReloadsItsShapefileLayerOverTheSameFileAndEncoding()
        {
            string path = Path.Combine(folder, "boxes.shp");
            // POP is 4 characters wide and NAME 12, enough for "30" and "Alpha".
            ShapefileSource written = ShapefileSource.Create(path, ShapefileType.Polygon, new[] { new DbfColumn("POP", DbfColumnType.Character, 4, 0), new DbfColumn("NAME", DbfColumnType.Character, 12, 0) });
            written.AddFeatures(new[] { Box(10, "30", "Alpha") });
            written.ApplyEditing();
            // The written source is closed before a layer opens the same file.
            written.Close();
            var layer = new ShapefileLayer(path);
            ((ShapefileSource)layer.Source).Encoding = Encoding.UTF8;
            layer.Styles.Add(new FillStyle(GeoColors.Blue));
            // The layer is nested two groups deep, so loading has to rebuild both groups and the
            // shapefile layer inside them.
            XElement saved = new LayerGroup(new Layer[] { new LayerGroup(new Layer[] { layer }) }).SaveAsXml();

            var reloaded = new LayerGroup();
            reloaded.LoadFromXml(XElement.Parse(saved.ToString()));

            var source = (ShapefileSource)((ShapefileLayer)((LayerGroup)reloaded.Layers.Single()).Layers.Single()).Source;
            Assert.Equal(path, source.FilePath);
            Assert.Equal(Encoding.UTF8, source.Encoding);
            // The source opens its spatial index beside the file it was loaded with.
            Bitmap image = Draw(reloaded);
            Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(15, 94).ToArgb());
            // Only the box at x 10 was written, so world (65, 6) stays background.
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(65, 94).ToArgb());
            // Releases the shapefile before Dispose deletes the folder.
            reloaded.Close();
        }

        [Fact]
        public void ValueStyleReloadsItsColumnAndDrawsTheSameImage()
        {
            var layer = new MemoryLayer();
            layer.Columns.Add(new FeatureColumn("NAME", "String", 10));
            layer.Features.Add(Box(10, "30", "Alpha"));
            layer.Features.Add(Box(60, "80", "Beta"));
            // The fill is chosen by the exact NAME value: "Alpha" green, "Beta" red.
            layer.Styles.Add(new ValueStyle("NAME", new ValueItem("Alpha", new FillStyle(GeoColors.Green)), new ValueItem("Beta", new FillStyle(GeoColors.Red))));

            var reloaded = new MemoryLayer();
            reloaded.LoadFromXml(XElement.Parse(layer.SaveAsXml().ToString()));

            Bitmap before = Draw(layer);
            Bitmap after = Draw(reloaded);
            // Pixel (25, 90) is world (25, 10) in box Alpha, and pixel (75, 90) is world (75, 10)
            // in box Beta.
            Assert.Equal(Color.Green.ToArgb(), after.GetPixel(25, 90).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), after.GetPixel(75, 90).ToArgb());
            Assert.Empty(from x in Enumerable.Range(0, 100) from y in Enumerable.Range(0, 100) where before.GetPixel(x, y) != after.GetPixel(x, y) select x);
        }

        [Fact]
        public void SpatialReferenceAndProjectionReloadWithTheirDefinitions()
        {
            SpatialReference utm = SpatialReference.ParseSrid(32632);
            var reference = new SpatialReference();
            reference.LoadFromXml(XElement.Parse(utm.SaveAsXml().ToString()));
            // The reloaded reference keeps the same Proj4 definition as the one parsed from the
            // SRID.
            Assert.Equal(utm.Proj4, reference.Proj4);

            // A projection from WGS84 to the UTM reference is saved and reloaded, so both ends
            // must be restored for the conversion below to work.
            XElement saved = new Proj4Projection(SpatialReferences.GetWgs84(), utm).SaveAsXml();
            var projection = new Proj4Projection();
            projection.LoadFromXml(XElement.Parse(saved.ToString()));

            // echo 10 50 | cs2cs -f %.6f +proj=longlat +datum=WGS84 +to +proj=utm +zone=32 +datum=WGS84
            GeoPoint point = projection.ConvertToTarget(new GeoPoint(10, 50));
            Assert.Equal(571666.447503, point.X, 3);
            Assert.Equal(5539109.815299, point.Y, 3);
        }

        [Fact]
        public void GeoImageReloadsItsPixelsAndCustomData()
        {
            var image = new GeoImage(20, 10);
            ((Bitmap)image.NativeImage).SetPixel(3, 4, Color.Red);
            image.CustomData["source"] = "survey";

            var reloaded = new GeoImage();
            reloaded.LoadFromXml(XElement.Parse(image.SaveAsXml().ToString()));

            var bitmap = (Bitmap)reloaded.NativeImage;
            Assert.Equal(new Size(20, 10), bitmap.Size);
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(3, 4).ToArgb());
            // Pixel (4, 4) was never set, and its zero alpha shows the reload keeps transparency
            // rather than filling the image.
            Assert.Equal(0, bitmap.GetPixel(4, 4).A);
            Assert.Equal("survey", reloaded.CustomData["source"]);
        }

        [Fact]
        public void PenWithAnEmptyDashPatternReloads()
        {
            var pen = new GeoPen(GeoColors.Black) { DashPattern = new float[0] };

            var reloaded = new GeoPen();
            reloaded.LoadFromXml(XElement.Parse(pen.SaveAsXml().ToString()));

            // Assert.Empty throws on null, so this also checks that the empty pattern comes back
            // as an empty array, not null.
            Assert.Empty(reloaded.DashPattern);
        }

        [Fact]
        public void CutOffGeometryInASavedFeatureIsRejected()
        {
            var layer = new MemoryLayer();
            layer.Features.Add(Box(10, "30", "Alpha"));
            XElement saved = layer.SaveAsXml();
            // Only one Geometry element carries a Type attribute; that element holds the feature's
            // geometry text.
            XElement geometry = saved.Descendants("Geometry").Single(e => e.Attribute("Type") != null);
            // Cutting the text at its first comma leaves the geometry ending partway through its
            // coordinates.
            geometry.Value = geometry.Value.Substring(0, geometry.Value.IndexOf(','));

            var e = Assert.Throws<ArgumentException>(() => new MemoryLayer().LoadFromXml(saved));
            Assert.Contains("but found the end of the text", e.Message);
        }

        /// <summary>A 30 x 40 box from (minX, 5) with a POP and a NAME value; the name is its id.</summary>
        private static Feature Box(double minX, string population, string name)
        {
            // For example, Box(10, ...) spans (10, 5)-(40, 45).
            return new Feature(new GeoBound(minX, 5, minX + 30, 45), name, new Dictionary<string, string> { { "POP", population }, { "NAME", name } });
        }

        private static Bitmap Draw(Layer layer)
        {
            var image = new GeoImage(100, 100);
            using (Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, 100, 100), GeoUnit.Meter))
            {
                renderer.Clear(GeoColors.White);
                // Wrapping the layer in a LayerGroup draws it the way a loaded group would be
                // drawn.
                new LayerGroup(new Layer[] { layer }).Draw(renderer);
            }

            return (Bitmap)image.NativeImage;
        }
    }
}
