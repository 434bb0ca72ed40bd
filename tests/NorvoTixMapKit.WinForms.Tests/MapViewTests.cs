using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using Xunit;

namespace NorvoTix.MapKit.WinForms.Tests
{
    /// <summary>
    /// Job F1: the map shows its overlays, zooms by code, by its viewport behaviour, its zoom bar and zoom box, and
    /// its scale bar, logo and viewport block show their text. The licence stays in force: an unlicensed map paints
    /// blank with its licence text, so the overlays are drawn here the way the map draws them after its check.
    /// </summary>
    public class MapViewTests
    {
        [Fact]
        public void MapShowsItsLayerOverlayAndZoomsByScaleLevels()
        {
            var map = new MapHost();
            var layer = new MemoryLayer();
            layer.Styles.Add(new FillStyle(GeoColors.Red));
            layer.Features.Add(new Feature(new GeoBound(0, 0, 1000, 1000)));
            map.AddDynamicLayers("districts", layer);

            Bitmap shown = MapHost.PaintOverlay(map.FindOverlay<LayerOverlay>("districts"), map.GetMapInfo());
            Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(10, 295).ToArgb());
            Assert.Equal(Color.White.ToArgb(), shown.GetPixel(390, 295).ToArgb());

            // The view's scale snaps to the nearest level, and zooming steps from there to the next one.
            double[] levels = map.Scales.GetScales().ToArray();
            int snapped = System.Array.IndexOf(levels, levels.OrderBy(s => System.Math.Abs(s - map.CurrentScale)).First());
            map.ZoomIn();
            Assert.Equal(levels[snapped + 1], map.CurrentScale, 3);
            map.ZoomOut();
            map.ZoomOut();
            Assert.Equal(levels[snapped - 1], map.CurrentScale, 3);
            Assert.Equal(2000, map.CurrentCenter.X, 3);

            map.CurrentBound = new GeoBound(1000, 1000, 1400, 1300);
            Assert.Equal(1000, map.CurrentBound.MinX, 3);
            Assert.Equal(1300, map.CurrentBound.MaxY, 3);
            map.Close();
        }

        [Fact]
        public void UnlicensedMapPaintsBlankWithItsLicenceText()
        {
            var map = new MapHost();
            var layer = new MemoryLayer();
            layer.Styles.Add(new FillStyle(GeoColors.Red));
            layer.Features.Add(new Feature(new GeoBound(0, 0, 4000, 3000)));
            map.AddDynamicLayers("all", layer);
            map.BackColor = Color.White;

            Bitmap painted = map.PaintMap();

            Assert.Equal("Runtime license not found or invalid", ValidatorHelper.LicenseAttributionText);
            Assert.Equal(Color.White.ToArgb(), painted.GetPixel(100, 100).ToArgb());
            SizeF text = ValidatorHelper.LicenseAttributionTextSizeF;
            Assert.Contains(Enumerable.Range(400 - (int)text.Width, (int)text.Width), x => painted.GetPixel(x, 300 - (int)text.Height / 2).ToArgb() != Color.White.ToArgb());
            map.Close();
        }

        [Fact]
        public void ViewportBehaviorPansWithTheLeftButtonOnly()
        {
            var map = new MapHost();
            ViewportBehavior viewport = map.Behaviors.ViewportBehavior;
            map.Prepare(viewport);

            viewport.OnMapMouseDown(map.At(100, 100));
            Assert.Null(viewport.OnMapMouseMove(map.At(150, 80, MouseButtons.Right)).Viewport);
            MouseBehaviorResult dragged = viewport.OnMapMouseMove(map.At(150, 80));
            viewport.OnMapMouseUp(map.At(150, 80));

            // The map follows the cursor: 50 px right and 20 px up move the center 500 m west and 200 m south.
            Assert.Equal(1500, dragged.Viewport.Value.WorldCenter.X, 3);
            Assert.Equal(1300, dragged.Viewport.Value.WorldCenter.Y, 3);
            Assert.True(dragged.Handled);
            Assert.Null(viewport.OnMapMouseMove(map.At(200, 80)).Viewport);
            map.Close();
        }

        [Fact]
        public void WheelAndDoubleClickZoomByLevelsAroundTheCursor()
        {
            var map = new MapHost();
            ViewportBehavior viewport = map.Behaviors.ViewportBehavior;
            double[] levels = map.Scales.GetScales().ToArray();
            map.ZoomTo(map.CurrentCenter, levels[14]);
            map.Prepare(viewport);
            MapMouseEventArgs wheel = map.At(100, 100, MouseButtons.None, 120);

            map.Viewport = viewport.OnMapMouseWheel(wheel).Viewport.Value;

            // Wheel forward: the next finer level, and the world point under the cursor stays at that pixel.
            Assert.Equal(levels[15], map.CurrentScale, 3);
            GeoCoordinate underCursor = map.At(100, 100).WorldCoordinate;
            Assert.Equal(wheel.WorldCoordinate.X, underCursor.X, 3);
            Assert.Equal(wheel.WorldCoordinate.Y, underCursor.Y, 3);

            map.Prepare(viewport);
            Assert.Equal(levels[14], viewport.OnMapMouseWheel(map.At(100, 100, MouseButtons.None, -120)).Viewport.Value.WorldScale, 3);
            Assert.Equal(levels[16], viewport.OnMapDoubleClick(map.At(100, 100)).Viewport.Value.WorldScale, 3);
            map.Close();
        }

        [Fact]
        public void ZoomBarButtonsAndAShiftDragZoomTheMap()
        {
            var map = new MapHost();
            var zoomBar = new ZoomBar();
            map.Parent.Controls.Add(zoomBar);
            zoomBar.BringToFront();
            zoomBar.ConnectTo(map);
            double[] levels = map.Scales.GetScales().ToArray();
            map.ZoomTo(map.CurrentCenter, levels[14]);
            double scale = map.CurrentScale;
            ((Button)zoomBar.Controls["ZoomInButton"]).PerformClick();
            Assert.True(map.CurrentScale < scale);
            ((Button)zoomBar.Controls["ZoomOutButton"]).PerformClick();
            Assert.Equal(scale, map.CurrentScale, 3);

            map.ZoomTo(new GeoBound(0, 0, 4000, 3000));
            ZoomBoxBehavior zoomBox = map.Behaviors.ZoomBoxBehavior;
            map.Prepare(zoomBox);
            MapMouseEventArgs plain = map.At(100, 100);
            plain.Modifiers = Keys.None;
            Assert.False(zoomBox.OnMapMouseDown(plain).Handled);
            MapMouseEventArgs start = map.At(100, 100);
            start.Modifiers = Keys.Shift | Keys.Control;
            Assert.False(zoomBox.OnMapMouseDown(start).Handled);
            start.Modifiers = Keys.Shift;
            Assert.True(zoomBox.OnMapMouseDown(start).Handled);
            zoomBox.OnMapMouseMove(map.At(200, 200));
            map.Viewport = zoomBox.OnMapMouseUp(map.At(200, 200)).Viewport.Value;

            // The box (1000, 1000)-(2000, 2000) fills the view: its center is the map's, its height fits the 300 px.
            Assert.Equal(1500, map.CurrentCenter.X, 3);
            Assert.Equal(1500, map.CurrentCenter.Y, 3);
            Assert.Equal(1000, map.CurrentBound.MinY, 3);
            Assert.Equal(2000, map.CurrentBound.MaxY, 3);

            // A Shift-click released where it was pressed spans no box and leaves the view as it is.
            map.Prepare(zoomBox);
            start = map.At(50, 50);
            start.Modifiers = Keys.Shift;
            zoomBox.OnMapMouseDown(start);
            MouseBehaviorResult click = zoomBox.OnMapMouseUp(map.At(50, 50));
            Assert.True(click.Handled);
            Assert.Null(click.Viewport);
            map.Close();
        }

        [Fact]
        public void ScaleBarLogoAndViewportBlockShowTheirText()
        {
            var map = new MapHost();
            var scaleBar = new ScaleBar();
            var block = new ViewportBlock();
            scaleBar.ConnectTo(map);
            block.ConnectTo(map);
            map.ZoomTo(new GeoBound(0, 0, 8000, 6000));

            // Twenty meters a pixel: of the bar's 1-2.5-5 steps, 2.5 km would take 125 px, over its 120; 1 km takes 50.
            Label scaleLabel = (Label)scaleBar.Controls["ScaleBarLabel"];
            Assert.Equal("1 km.", scaleLabel.Text);
            Assert.InRange(scaleLabel.Width, 49, 50);
            // Forty meters a pixel: 5 km would take 125 px, 2.5 km takes 62.5 and keeps its half kilometer.
            map.ZoomTo(new GeoBound(0, 0, 16000, 12000));
            Assert.Equal("2.5 km.", scaleLabel.Text);
            string view = block.Controls["ViewportLabel"].Text;
            Assert.StartsWith("Center : ", view);
            Assert.Contains("Scale : " + map.CurrentScale.ToString("N0", System.Globalization.CultureInfo.InvariantCulture), view);
            Assert.Contains("Bound : ", view);

            LogoAdornment logo = map.Adornments.OfType<LogoAdornment>().Single();
            logo.Text = "Districts";
            logo.TextBrush = Brushes.Black;
            logo.TextDestRect = new Rectangle(0, 0, logo.Width, logo.Height);
            var image = new Bitmap(400, 300);
            using (Graphics g = Graphics.FromImage(image))
            {
                logo.OnPaint(g, map.GetMapInfo());
            }
            RectangleF corner = logo.Measure(400, 300);
            Assert.Equal(400 - logo.Width, corner.X);
            Assert.Contains(Enumerable.Range((int)corner.X, logo.Width), x => Enumerable.Range((int)corner.Y, logo.Height).Any(y => image.GetPixel(x, y).A > 0));
            map.Close();
        }

        [Fact]
        public void ScaleBarMeasuresADegreeMapInMeters()
        {
            var map = new MapHost();
            var scaleBar = new ScaleBar();
            scaleBar.ConnectTo(map);
            map.MapUnit = GeoUnit.Degree;
            map.ZoomTo(new GeoPoint(10, 50), 13999);

            // 1:13999 is 3.7 meters a pixel whatever the map's unit: 250 m takes 67.5 px, 500 m would take 135.
            Label scaleLabel = (Label)scaleBar.Controls["ScaleBarLabel"];
            Assert.Equal("250 m.", scaleLabel.Text);
            Assert.InRange(scaleLabel.Width, 67, 68);
            map.Close();
        }

        [Theory]
        [InlineData(GeoAlignment.LowerCenter, 190, 161)]
        [InlineData(GeoAlignment.UpperLeft, 200, 191)]
        [InlineData(GeoAlignment.LowerRight, 180, 161)]
        public void MarkerPutsItsAnchorPointOnItsLocation(GeoAlignment anchor, float minX, float minY)
        {
            // World (2000, 1090) is pixel (200, 191) on the 400 x 300 view of (0, 0)-(4000, 3000).
            var marker = new Marker { Location = new GeoCoordinate(2000, 1090), Image = new GeoImage(new Bitmap(20, 30)), AnchorAlignment = anchor };

            ScreenBoundF bound = marker.GetDrawingBound(new GeoBound(0, 0, 4000, 3000), 400, 300, 0);

            Assert.Equal(new[] { minX, minY, minX + 20, minY + 30 }, new[] { bound.MinX, bound.MinY, bound.MaxX, bound.MaxY });
        }
    }
}
