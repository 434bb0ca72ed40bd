using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// A memory layer drawn through a LayerGroup by the GDI+ renderer onto a 100 x 100 image of the world bound
    /// (0, 0)-(100, 100): one unit a pixel, world (x, y) at pixel (x, 100 - y). The unlicensed watermark crosses the
    /// middle of the image, from the lower left to the upper right, so the checked pixels lie in the bottom band.
    /// </summary>
    public class RenderingTests
    {
        [Fact]
        public void FillStyleFillsInsideThePolygonOnly()
        {
            Bitmap image = Draw(new FillStyle(GeoColors.Blue), Box(10, "NAME", "a"));

            Assert.Equal(Argb(GeoColors.Blue), image.GetPixel(25, 90).ToArgb());
            Assert.Equal(Argb(GeoColors.White), image.GetPixel(75, 90).ToArgb());
        }

        [Fact]
        public void StyleThemeSavedToAFileShowsItsFillWithoutOutline()
        {
            // BaseLand, the first style, fills with no outline. Its thumbnail is 50 pixels wide from x = 85, at a height
            // the title above it sets, so its middle column is searched for the fill colour.
            var theme = new DefaultStyleTheme();
            string file = Path.Combine(Path.GetTempPath(), "ntx-theme-" + Guid.NewGuid().ToString("N") + ".png");
            theme.SaveTo(file);
            int[] column;
            using (var sheet = new Bitmap(file))
            {
                column = Enumerable.Range(0, sheet.Height).Select(y => sheet.GetPixel(110, y).ToArgb()).ToArray();
            }
            File.Delete(file);

            Assert.Contains(Argb(((GeoSolidBrush)((FillStyle)theme.Styles[0]).FillBrush).Color), column);
        }

        [Fact]
        public void LabelStyleWritesTheColumnValueBesideThePoint()
        {
            var point = new Feature(new GeoPoint(50, 10), "p", new Dictionary<string, string> { { "NAME", "Alpha" } });

            Bitmap image = Draw(new LabelStyle("NAME", new GeoFont("Arial", 10), GeoBrushes.Black, null), point);

            // The label sits to the right of the point (CenterRight), in black; the watermark is light red.
            Assert.True(DarkPixels(image, 50, 100) > 0);
            Assert.Equal(0, DarkPixels(image, 0, 50));
        }

        [Fact]
        public void LabelStyleFillsATemplateWithOneColumn()
        {
            var point = new Feature(new GeoPoint(50, 10), "p", new Dictionary<string, string> { { "NAME", "Alpha" } });
            var style = new LabelStyle("No. [NAME]", new GeoFont("Arial", 10), GeoBrushes.Black, null);
            var texts = new List<string>();
            style.GottenFieldValue += (s, e) => texts.Add(e.RequestingFieldValue);

            Draw(style, point);

            Assert.Equal(new[] { "No. Alpha" }, texts);
        }

        [Fact]
        public void ClassBreakAndValueStylesPickTheColourOfEachFeature()
        {
            var classBreaks = new ClassBreakStyle("POP", new[]
            {
                new ClassBreak(double.MinValue, new Style[] { new FillStyle(GeoColors.Green) }),
                new ClassBreak(50, new Style[] { new FillStyle(GeoColors.Red) })
            });
            Bitmap byBreak = Draw(classBreaks, Box(10, "POP", "30"), Box(60, "POP", "80"));
            Assert.Equal(Argb(GeoColors.Green), byBreak.GetPixel(25, 90).ToArgb());
            Assert.Equal(Argb(GeoColors.Red), byBreak.GetPixel(75, 90).ToArgb());

            var values = new ValueStyle("KIND", new ValueItem("park", new FillStyle(GeoColors.Green)), new ValueItem("lake", new FillStyle(GeoColors.Blue)));
            Bitmap byValue = Draw(values, Box(10, "KIND", "lake"), Box(60, "KIND", "park"));
            Assert.Equal(Argb(GeoColors.Blue), byValue.GetPixel(25, 90).ToArgb());
            Assert.Equal(Argb(GeoColors.Green), byValue.GetPixel(75, 90).ToArgb());
        }

        [Fact]
        public void ColourRampOfOneColourIsItsStartColour()
        {
            var start = new GeoColor(255, 0, 0, 0);

            Assert.Equal(Argb(start), Argb(GeoColor.GetColors(start, new GeoColor(0, 0, 255, 255), 1).Single()));
        }

        [Fact]
        public void LinearGradientWithANegativeAngleRunsTowardNegativeY()
        {
            // -45 degrees is 315, so the end point lies toward negative y
            var brush = new GeoLinearGradientBrush(new GeoGradientStop[0], 10, -45);

            Assert.Equal(10, brush.EndPoint.X, 3);
            Assert.Equal(-10, brush.EndPoint.Y, 3);
        }

        [Fact]
        public void HeatStyleDrawsAValueBelowItsMinimumIntensityAsNoHeat()
        {
            var style = new HeatStyle { DataColumn = "HEAT", MinIntensity = 10, MaxIntensity = 20, Radius = 10 };

            Bitmap image = Draw(style, new Feature(new GeoPoint(50, 10), "p", new Dictionary<string, string> { { "HEAT", "5" } }));

            Assert.Equal(Argb(GeoColors.White), image.GetPixel(50, 90).ToArgb());
        }

        [Fact]
        public void ARendererNotOpenedYetClearsTheWholeImage()
        {
            var image = new GeoImage(100, 100);
            using (Renderer renderer = new GdiPlusRenderer(image, new GeoBound(0, 0, 100, 100), GeoUnit.Meter))
            {
                renderer.Clear(new GeoSolidBrush(GeoColors.Blue));
            }

            Assert.Equal(Argb(GeoColors.Blue), ((Bitmap)image.NativeImage).GetPixel(75, 90).ToArgb());
        }

        [Fact]
        public void UnlicensedImageCarriesTheTrialWatermark()
        {
            Assert.NotEqual(LicenseStatus.Full, LicenseHelper.GetLicenseStatus());

            Bitmap image = Draw(new FillStyle(GeoColors.Blue));

            // Red at alpha 50 over white: red stays full, green and blue drop.
            Color centre = Enumerable.Range(0, 100).Select(x => image.GetPixel(x, 50)).First(c => c.ToArgb() != Argb(GeoColors.White));
            Assert.True(centre.R == 255 && centre.G < 255 && centre.G == centre.B);
        }

        /// <summary>A 30 x 10 box from (minX, 5), with one field value, which is also its id.</summary>
        private static Feature Box(double minX, string column, string value)
        {
            return new Feature(new GeoBound(minX, 5, minX + 30, 15), value, new Dictionary<string, string> { { column, value } });
        }

        private static Bitmap Draw(Style style, params Feature[] features)
        {
            var layer = new MemoryLayer();
            foreach (string column in features.SelectMany(f => f.FieldValues.Keys).Distinct())
            {
                layer.Columns.Add(new FeatureColumn(column, "String", 10));
            }

            foreach (Feature feature in features)
            {
                layer.Features.Add(feature);
            }

            layer.Styles.Add(style);
            var image = new GeoImage(100, 100);
            using (Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, 100, 100), GeoUnit.Meter))
            {
                renderer.Clear(GeoColors.White);
                new LayerGroup(new Layer[] { layer }).Draw(renderer);
            }

            return (Bitmap)image.NativeImage;
        }

        /// <summary>Pixels darker than mid-grey in the bottom band (rows 80-99) between the two columns.</summary>
        private static int DarkPixels(Bitmap image, int fromX, int toX)
        {
            return Enumerable.Range(fromX, toX - fromX).SelectMany(x => Enumerable.Range(80, 20).Select(y => image.GetPixel(x, y)))
                .Count(c => c.R < 128 && c.G < 128 && c.B < 128);
        }

        private static int Argb(GeoColor color)
        {
            return Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue).ToArgb();
        }
    }
}
