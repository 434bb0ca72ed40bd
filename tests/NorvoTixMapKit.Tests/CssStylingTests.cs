/*
 * Checks that a CSS-like stylesheet becomes map styles. One test parses declarations into
 * GeneralStyle values. One loads the shapefiles in a folder as styled layers and checks rendered
 * pixel colours. One checks the event raised for a declaration the parser does not know. Each test
 * instance gets its own temporary folder, made in the constructor and deleted with its contents in
 * Dispose, which xUnit calls after every test.
 */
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
    public class CssStylingTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form gives each test instance a separate folder, so tests running side by
        /// side never share shapefiles.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ntx-css-" + Guid.NewGuid().ToString("N"));

        public CssStylingTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void StyledLayersLoadedFromAFolderDrawInTheStylesheetColours()
        {
            // The polygon covers world x 10..40, y 5..15. The line runs from (55, 10) to (95, 10),
            // leaving a gap between x 40 and 55.
            WriteShapefile("parks", ShapefileType.Polygon, new GeoBound(10, 5, 40, 15).ToPolygon());
            WriteShapefile("roads", ShapefileType.PolyLine, new GeoLine(new[] { new GeoCoordinate(55, 10), new GeoCoordinate(95, 10) }));
            // The double hyphen in #roads--major does two things in the assertions below: the rule
            // still lands on the roads layer, and it yields a style named roads-major.
            CssDocument css = CssDocument.Parse(
                "#parks { fill-color: #0000FF; stroke-color: #000000; stroke-thickness: 1px }\n" +
                "#roads--major { stroke-color: rgb(255, 0, 0); stroke-thickness: 4px }");

            // The group starts empty. LoadStyledLayers adds one layer per shapefile in the folder,
            // named after the file, in the order the assertion expects.
            var group = new LayerGroup(new Layer[0]);
            group.LoadStyledLayers(folder, css);

            Assert.Equal(new[] { "parks", "roads" }, group.Layers.Select(l => l.Name));
            Assert.Equal("roads-major", ((FeatureLayer)group.Layers["roads"]).Styles.Single().Name);

            // 100 x 100 pixels over (0, 0)-(100, 100): world (x, y) at pixel (x, 100 - y), below the watermark.
            var image = new GeoImage(100, 100);
            using (Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, 100, 100), GeoUnit.Meter))
            {
                renderer.Clear(GeoColors.White);
                group.Draw(renderer);
            }

            // Closing the group releases the shapefiles it opened before Dispose deletes the
            // folder.
            group.Close();
            var bitmap = (Bitmap)image.NativeImage;
            // Pixel (x, 100 - y) is world (x, y). So (25, 90) is world (25, 10), inside the blue
            // park, and (75, 90) is world (75, 10), on the red road.
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), bitmap.GetPixel(25, 90).ToArgb());
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bitmap.GetPixel(75, 90).ToArgb());
            // Pixel (48, 90) is world (48, 10), in the gap between the park's edge at x 40 and the
            // road's start at 55, so it keeps the white background.
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(48, 90).ToArgb());
        }

        [Fact]
        public void StylesheetGivesAreaLineAndLabelStylesWithTheirScaleRange()
        {
            CssDocument css = CssDocument.Parse(
                "#lakes { fill-color: rgba(0, 0, 255, 0.5); stroke-color: #336699; stroke-thickness: 2px }\n" +
                "#rivers, #canals { stroke-color: #00FFFF; stroke-thickness: 4 }\n" +
                "#towns { text-column: NAME; font-size: 14px; font-weight: bold; text-align: upper-left; margin: 6px; upper-level: 3; lower-level: 12 }");

            GeneralStyle lakes = css.Styles["lakes"];
            // An alpha of 0.5 times 255 is 127.5, and the expected value is 127, so the fraction
            // is truncated rather than rounded up.
            Assert.Equal(GeoColor.FromRgba(0, 0, 255, 127), ((GeoSolidBrush)lakes.FillBrush).Color);
            Assert.Equal(GeoColor.FromHtml("#336699"), ((GeoSolidBrush)lakes.StrokeBrush).Color);
            Assert.Equal(2, lakes.StrokeThickness);

            // Each selector of a comma list gets the declarations; a thickness needs no unit.
            Assert.All(new[] { css.Styles["rivers"], css.Styles["canals"] }, s => Assert.Equal(4, s.StrokeThickness));

            // Values a web property would refuse (upper-left) and the margin shorthand are kept; the levels index the scales.
            GeneralStyle towns = css.Styles["towns"];
            Assert.Equal("NAME", towns.DataColumn);
            Assert.Equal(14, towns.FontSize);
            Assert.True(towns.FontBoldWeight);
            Assert.Equal(GeoAlignment.UpperLeft, towns.TextAlignment);
            Assert.Equal(6, towns.Margin);
            var levels = new ScaleLevels();
            // upper-level 3 sets MaxScale and lower-level 12 sets MinScale, each looked up through
            // the ScaleLevels indexer.
            Assert.Equal(levels[3].Scale, towns.MaxScale);
            Assert.Equal(levels[12].Scale, towns.MinScale);

            // Named colours are not read.
            Assert.Throws<NotSupportedException>(() => CssDocument.Parse("#lakes { fill-color: red }"));
        }

        [Fact]
        public void UnknownDeclarationRaisesResolvingUnknownStyleDeclaration()
        {
            var seen = new List<ResolvingUnknownStyleDeclarationEventArgs>();
            EventHandler<ResolvingUnknownStyleDeclarationEventArgs> handler = (sender, e) => seen.Add(e);
            // The event is static, so the handler is removed in finally; otherwise it would keep
            // collecting arguments from other tests' parses.
            CssDocument.ResolvingUnknownStyleDeclaration += handler;
            try
            {
                CssDocument.Parse("#roads { stroke-thickness: 2px; Line-Dash: 4 2 }");
            }
            finally
            {
                CssDocument.ResolvingUnknownStyleDeclaration -= handler;
            }

            // Only Line-Dash is unknown, so exactly one event fires. Its name arrives lower-cased,
            // its term keeps the text as written, and Style is the style built for the selector
            // without the '#'.
            ResolvingUnknownStyleDeclarationEventArgs args = seen.Single();
            Assert.Equal("line-dash", args.DeclarationName);
            Assert.Equal("4 2", args.DeclarationTerm);
            Assert.Equal("roads", args.Style.Name);
        }

        /// <summary>
        /// Writes a one-feature shapefile with a 10-wide NAME column holding the file's own name.
        /// ApplyEditing commits the feature before Close.
        /// </summary>
        private void WriteShapefile(string name, ShapefileType type, Geometry geometry)
        {
            ShapefileSource source = ShapefileSource.Create(Path.Combine(folder, name + ".shp"), type, new[] { new DbfColumn("NAME", DbfColumnType.Character, 10, 0) });
            source.AddFeatures(new[] { new Feature(geometry, null, new Dictionary<string, string> { { "NAME", name } }) });
            source.ApplyEditing();
            source.Close();
        }
    }
}
