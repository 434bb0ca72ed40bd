/*
 * Plays the app around MapView: it builds 400 x 300 maps in metres, drives their gesture
 * recognizers and run loop by hand, and checks the resulting bounds, scales, drawn images, marker
 * and popup positions, scale bar text and tile loading. Most tests first zoom to tenMetresAPoint,
 * a bound whose 4:3 shape matches the view, so world and screen convert at exactly 10 m a point.
 * Screen-to-world checks go through WorldAt, which assumes the 400 x 300 size that CreateMap and
 * the offset map both use. The helpers at the end build the parcel layer, find recognizers, and
 * compare points and bounds to six decimals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CoreGraphics;
using Foundation;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.iOS;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using UIKit;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// The iOS views on the Apple stand-in (stubs/Apple): the test plays the app and UIKit, driving
    /// the gesture recognizers and the run loop.
    /// </summary>
    public class MapViewTests
    {
        // a 400 x 300 view on this bound shows 10 m a point, with (0, 3000) at its upper-left corner
        private static readonly GeoBound tenMetresAPoint = new GeoBound(0, 0, 4000, 3000);
        /// <summary>
        /// The map scale for 1 m a point; tests multiply it by a metres-per-point figure to get the
        /// matching scale, such as 10 * this for tenMetresAPoint.
        /// </summary>
        private static readonly double scaleOfAMetreAPoint = 1 / GeoConversion.ConvertToResolution(1, GeoUnit.Meter);

        [Fact]
        public void MapViewDrawsItsLayerOverlayAndZoomsToABoundThenInOneLevel()
        {
            MapView map = CreateMap();
            // SingleTile mode renders the whole view into one image held by a single
            // SingleTileContainer, which the test then reads pixel by pixel.
            var overlay = new LayerOverlay(new[] { Parcels() }) { TileMode = TileMode.SingleTile };
            map.Overlays.Add(overlay);
            var changes = new List<BoundChangedEventArgs>();
            map.CurrentBoundChanged += (s, e) => changes.Add(e);

            // The bound's 4000:3000 shape matches the 400 x 300 view, so it is taken unchanged, as
            // the next assertion checks.
            map.ZoomTo(tenMetresAPoint);

            AssertBound(0, 0, 4000, 3000, map.CurrentBound);
            Assert.Equal(10 * scaleOfAMetreAPoint, map.CurrentScale, 6);
            UIImage drawn = overlay.Container.Subviews.OfType<SingleTileContainer>().Single().Image;
            // The UIImage is round-tripped through PNG into a System.Drawing Bitmap so that single
            // pixels can be read.
            using (var bitmap = new Bitmap(drawn.AsPNG().AsStream()))
            {
                Assert.Equal((400, 300), (bitmap.Width, bitmap.Height));
                // parcel a fills the lower-left 100 x 100 points
                Assert.Equal(Color.FromArgb(120, 180, 90), bitmap.GetPixel(50, 250));
                // Point (150, 150) is world (1500, 3000 - 1500) = (1500, 1500), which lies between
                // parcel a (0..1000) and parcel b (2000..3000 by 1000..2000), so nothing is drawn
                // there and alpha is 0.
                Assert.Equal(0, bitmap.GetPixel(150, 150).A);
            }

            map.ZoomIn();

            // 37795 snaps to the level 5.9166e8 / 2^14; one level in is 5.9166e8 / 2^15
            double oneLevelIn = 5.916590306768064e+08 / 32768;
            Assert.Equal(oneLevelIn, map.CurrentScale, 6);
            // Half of the 400-point width in metres at the new scale; the bound stays centred on
            // (2000, 1500), and its height is 0.75 of its width because of the 300-point height.
            double halfWidth = 200 * GeoConversion.ConvertToResolution(oneLevelIn, GeoUnit.Meter);
            AssertBound(2000 - halfWidth, 1500 - halfWidth * 0.75, 2000 + halfWidth, 1500 + halfWidth * 0.75, map.CurrentBound);
            // The last change event's OldBound is the bound before ZoomIn, proving that the event
            // fired with the previous extent.
            AssertBound(0, 0, 4000, 3000, changes.Last().OldBound);
        }

        [Fact]
        public void ASingleTileThatCannotBeDrawnShowsTheNoDataImage()
        {
            MapView map = CreateMap();
            // no shapefile is there, so opening the layer fails
            var layer = new ShapefileLayer(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".shp"));
            var overlay = new LayerOverlay(new[] { layer }) { TileMode = TileMode.SingleTile };
            map.Overlays.Add(overlay);

            // Zooming draws the overlay; the layer cannot open, so the container is given the
            // no-data image.
            map.ZoomTo(tenMetresAPoint);

            UIImage shown = overlay.Container.Subviews.OfType<SingleTileContainer>().Single().Image;
            // the 256 x 256 no-data image stands where the 400 x 300 map would be
            using (var bitmap = new Bitmap(shown.AsPNG().AsStream()))
            {
                Assert.Equal((256, 256), (bitmap.Width, bitmap.Height));
            }
        }

        [Fact]
        public void ScalesBeyondTheLevelsAreClampedAndZoomingStopsAtTheLastLevels()
        {
            MapView map = CreateMap();

            // 1e12 lies beyond the largest level, so it is clamped to MaxScale exactly.
            map.ZoomTo(new GeoPoint(0, 0), 1e12);
            Assert.Equal(map.MaxScale, map.CurrentScale);
            // ZoomOut at MaxScale stays there; the tolerance is relative, 1e-9 of the scale.
            map.ZoomOut();
            Assert.Equal(map.MaxScale, map.CurrentScale, map.MaxScale * 1e-9);

            // A scale of 10 lies below the smallest level and is clamped to MinScale.
            map.ZoomTo(new GeoPoint(0, 0), 10);
            Assert.Equal(map.MinScale, map.CurrentScale);
            map.ZoomIn();
            Assert.Equal(map.MinScale, map.CurrentScale, map.MinScale * 1e-9);
        }

        [Fact]
        public void PanMovesTheCentreAndPinchZoomsAboutTheFingers()
        {
            MapView map = CreateMap();
            map.ZoomTo(tenMetresAPoint);

            var pan = Recognizers<UIPanGestureRecognizer>(map).Single();
            // UIKit's y grows downward, so -20 is an upward drag.
            pan.SetTranslation(new CGPoint(30, -20), null);
            // Driving Changed runs the pan handler once with the translation set above.
            pan.Drive(UIGestureRecognizerState.Changed, new CGPoint(230, 130));

            // dragging right and up by (30, 20) points shows what lies 300 m left and 200 m below
            Assert.Equal(1700, map.CurrentCenter.X, 6);
            // The centre moves from (2000, 1500) by 30 x 10 = 300 m and 20 x 10 = 200 m: x = 1700
            // and y = 1300.
            Assert.Equal(1300, map.CurrentCenter.Y, 6);
            // The handler zeroes the translation, so each Changed applies only the movement made
            // since the last one.
            Assert.Equal(0, (double)pan.TranslationInView(null).X);

            var pinch = Recognizers<UIPinchGestureRecognizer>(map).Single();
            // After the pan the bound's MinX is -300 and its MaxY is 2800, so (100, 75) is world
            // (700, 2050).
            GeoCoordinate underFingers = WorldAt(map, 100, 75);
            // A pinch scale of 2 halves metres per point, from 10 to the 5 checked below.
            pinch.Scale = 2;
            pinch.Drive(UIGestureRecognizerState.Changed, new CGPoint(100, 75));

            Assert.Equal(5 * scaleOfAMetreAPoint, map.CurrentScale, 6);
            // The world point under the fingers stays under them, so the zoom pivots on the pinch
            // location, not on the centre.
            Assert.Equal(underFingers.X, WorldAt(map, 100, 75).X, 6);
            Assert.Equal(underFingers.Y, WorldAt(map, 100, 75).Y, 6);
            // The handler resets Scale to 1, so each Changed applies only the new ratio.
            Assert.Equal(1, (double)pinch.Scale);
        }

        [Fact]
        public void TapRaisesMapTapWithTheWorldPointAndDoubleTapZoomsInAboutItUnlessHandled()
        {
            MapView map = CreateMap();
            map.ZoomTo(tenMetresAPoint);
            MapTapEventArgs tapped = null;
            map.MapTap += (s, e) => tapped = e;
            bool handleDoubleTap = true;
            map.MapDoubleTap += (s, e) => e.Handled = handleDoubleTap;
            var taps = Recognizers<UITapGestureRecognizer>(map).ToList();

            // Point (100, 75) maps to x = 100 x 10 = 1000 and y = 3000 - 75 x 10 = 2250.
            taps.Single(t => t.NumberOfTapsRequired == 1).Drive(UIGestureRecognizerState.Ended, new CGPoint(100, 75));

            Assert.Equal(1000, tapped.WorldLocation.X, 6);
            Assert.Equal(2250, tapped.WorldLocation.Y, 6);

            var doubleTap = taps.Single(t => t.NumberOfTapsRequired == 2);
            doubleTap.Drive(UIGestureRecognizerState.Ended, new CGPoint(100, 75));
            // Spinning the run loop for 0.4 s lets any run-loop-driven work from the double tap
            // finish before the scale is read.
            NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(0.4));
            // With Handled set true, the default double-tap zoom is skipped, and the scale stays
            // at 10 m a point.
            Assert.Equal(10 * scaleOfAMetreAPoint, map.CurrentScale, 6);

            handleDoubleTap = false;
            doubleTap.Drive(UIGestureRecognizerState.Ended, new CGPoint(100, 75));
            NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(0.4));
            // Once unhandled, the double tap halves 10 to 5 m a point while keeping (100, 75) on
            // world (1000, 2250).
            Assert.Equal(5 * scaleOfAMetreAPoint, map.CurrentScale, 6);
            Assert.Equal(1000, WorldAt(map, 100, 75).X, 6);
            Assert.Equal(2250, WorldAt(map, 100, 75).Y, 6);
        }

        [Fact]
        public void PinchAndDoubleTapZoomAboutTheFingersOnAMapAwayFromTheWindowOrigin()
        {
            var root = new UIView(new CGRect(0, 0, 600, 400));
            // The map sits 100 points right and 50 down inside a 600 x 400 root view, so window
            // and map points differ.
            var map = new MapView(new CGRect(100, 50, 400, 300)) { MapUnit = GeoUnit.Meter };
            root.AddSubview(map);
            map.ZoomTo(tenMetresAPoint);

            // the touches are in the map's own points, wherever the map sits in the window
            GeoCoordinate pinched = WorldAt(map, 200, 150);
            var pinch = Recognizers<UIPinchGestureRecognizer>(map).Single();
            pinch.Scale = 2;
            pinch.Drive(UIGestureRecognizerState.Changed, new CGPoint(200, 150));
            AssertPoint(pinched.X, pinched.Y, (WorldAt(map, 200, 150).X, WorldAt(map, 200, 150).Y));

            GeoCoordinate tapped = WorldAt(map, 300, 225);
            Recognizers<UITapGestureRecognizer>(map).Single(t => t.NumberOfTapsRequired == 2).Drive(UIGestureRecognizerState.Ended, new CGPoint(300, 225));
            NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(0.4));
            // The pinch made it 5 m a point, and the double tap halves that again to 2.5.
            Assert.Equal(2.5 * scaleOfAMetreAPoint, map.CurrentScale, 6);
            AssertPoint(tapped.X, tapped.Y, (WorldAt(map, 300, 225).X, WorldAt(map, 300, 225).Y));
        }

        [Fact]
        public void MarkerAndPopupPointAtTheScreenPointsOfTheirLocations()
        {
            MapView map = CreateMap();
            map.ZoomTo(tenMetresAPoint);
            // World (1000, 2000) is screen (1000 / 10, (3000 - 2000) / 10) = (100, 100).
            var marker = new Marker(new GeoCoordinate(1000, 2000));
            // World (3000, 1000) is screen (300, 200).
            var popup = new Popup(new GeoCoordinate(3000, 1000));
            popup.Content.AddSubview(new UIView(new CGRect(0, 0, 100, 40)));
            // The popup is sized to its 100 x 40 content before being placed.
            popup.SizeToFit();

            map.Placements.Add(marker);
            map.Placements.Add(popup);
            // Layout runs by hand so that the popup's frame and transform are set before they are
            // read.
            popup.LayoutSubviews();

            // The marker is positioned so that the bottom centre of its pin image sits on the
            // screen point.
            AssertPoint(100, 100, PinTip(marker));
            // the bubble is 7 + 100 + 7 wide and 7 + 40 + 7 + 15 high; its arrow tip sits on the point
            AssertPoint(114, 69, (popup.Frame.Width, popup.Frame.Height));
            // The centre's y plus half the height plus the transform's y offset is the popup's
            // lower edge, where the arrow tip lies.
            AssertPoint(300, 200, (popup.Center.X, popup.Center.Y + popup.Frame.Height / 2 + popup.Transform.y0));

            map.ZoomIn();

            GeoBound bound = map.CurrentBound;
            double resolution = bound.Width / 400;
            // After the zoom the marker is repositioned from the new bound, using resolution =
            // bound width / 400 points.
            AssertPoint((1000 - bound.MinX) / resolution, (bound.MaxY - 2000) / resolution, PinTip(marker));
        }

        [Fact]
        public void MarkerShowsTheImageViewItIsGiven()
        {
            var marker = new Marker(new GeoCoordinate(1000, 2000));
            var pin = new UIImageView(UIImage.FromBundle("Images/marker.png"));

            marker.Image = pin;

            // The assigned image view becomes the marker's only subview.
            Assert.Equal(new UIView[] { pin }, marker.Subviews);
        }

        [Fact]
        public void MarkerTakesAnImageViewAfterItsImageWasCleared()
        {
            var marker = new Marker(new GeoCoordinate(1000, 2000));
            var pin = new UIImageView(UIImage.FromBundle("Images/marker.png"));

            marker.Image = null;
            // Clearing the image leaves no subviews, and a later assignment must still add the new
            // view.
            Assert.Empty(marker.Subviews);
            marker.Image = pin;

            Assert.Equal(new UIView[] { pin }, marker.Subviews);
        }

        [Fact]
        public void ScaleBarShowsTheLongestRoundDistanceThatFitsItsWidth()
        {
            MapView map = CreateMap();
            var scaleBar = new ScaleBarView(map);

            // at 100 m a point, 10 km is 100 of the bar's 120 points and 25 km would be 250
            map.ZoomTo(new GeoPoint(0, 0), 100 * scaleOfAMetreAPoint);
            // The text is the distance plus a unit and a trailing period.
            Assert.Equal("10 km.", scaleBar.TextView.Text);

            // at 0.4 m a point, 25 m is 62.5 points and 50 m would be 125
            map.ZoomTo(new GeoPoint(0, 0), 0.4 * scaleOfAMetreAPoint);
            Assert.Equal("25 m.", scaleBar.TextView.Text);

            // a scale is the same ratio in any map unit, so a degree map shows the same bar
            map.MapUnit = GeoUnit.Degree;
            map.ZoomTo(new GeoPoint(10, 50), 100 * scaleOfAMetreAPoint);
            // Zooming at (10, 50) in degrees with the same scale gives the same 10 km bar as the
            // metre map.
            Assert.Equal("10 km.", scaleBar.TextView.Text);
        }

        [Fact]
        public void ScaleBarShowsTwoAndAHalfKilometresInKilometres()
        {
            MapView map = CreateMap();
            var scaleBar = new ScaleBarView(map);

            // at 25 m a point, 2.5 km is 100 of the bar's 120 points and 5 km would be 200
            map.ZoomTo(new GeoPoint(0, 0), 25 * scaleOfAMetreAPoint);
            // 2.5 km is shown as a decimal in km rather than as 2500 m.
            Assert.Equal("2.5 km.", scaleBar.TextView.Text);
        }

        [Fact]
        public void StaticLayersLoadTileByTileAndReportTheProgress()
        {
            MapView map = CreateMap();
            // AddStaticLayers creates the map's LayerOverlay itself, and the assertion below shows
            // that it is in MultiTile mode.
            map.AddStaticLayers(Parcels());
            DrawingProgressChangedEventArgs progress = null;
            // The args are written and read with Volatile, so the latest ones are seen even if the
            // event is raised off the test thread.
            map.DrawingProgressChanged += (s, e) => Volatile.Write(ref progress, e);

            map.ZoomTo(tenMetresAPoint);

            var overlay = map.Overlays.OfType<LayerOverlay>().Single();
            Assert.Equal(TileMode.MultiTile, overlay.TileMode);
            List<TileContainer> tiles = overlay.Container.Subviews.OfType<TileContainer>().ToList();
            Assert.NotEmpty(tiles);
            // The wait lasts up to 30 s, until the drawn count reaches the number of tile views
            // shown.
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref progress)?.DrawnCount == tiles.Count, TimeSpan.FromSeconds(30)));
            Assert.Equal(tiles.Count, progress.TotalCount);
            Assert.Equal(100, progress.ProgressPercentage);
            // Every tile image is 256 x 256, whatever the view size.
            Assert.All(tiles, t => Assert.Equal((256, 256), ((int)t.Image.CGImage.Width, (int)t.Image.CGImage.Height)));
        }

        [Fact]
        public void KeepExistingTilesKeepsThePannedTilesAndLoadsAfterARefreshOrAZoom()
        {
            MapView map = CreateMap();
            map.AddStaticLayers(Parcels());
            var overlay = map.Overlays.OfType<LayerOverlay>().Single();
            // Counts the tile views at one zoom index, to tell the old level's tiles from new
            // ones.
            Func<int, int> tilesAt = zoom => overlay.Container.Subviews.OfType<TileContainer>().Count(t => t.Zoom == zoom);
            map.ZoomTo(tenMetresAPoint);
            // The index of the current scale among the map's levels, matching the Zoom of the
            // tiles it drew.
            int level = GeoCommonHelper.GetSnappedScaleIndex(map.CurrentScale, map.Scales.GetScales());
            int shown = tilesAt(level);
            overlay.PanningTilesStrategy = PanningTilesStrategy.KeepExistingTiles;

            // panning keeps the tiles shown and requests none for the uncovered edge
            map.ZoomTo(new GeoBound(3000, 0, 7000, 3000));
            Assert.Equal(shown, overlay.Container.Subviews.OfType<TileContainer>().Count());

            // Refresh requests tiles for the current view again at the same level.
            overlay.Refresh();
            Assert.NotEqual(0, tilesAt(level));

            map.ZoomIn();
            // ZoomIn loads tiles at the next index.
            Assert.NotEqual(0, tilesAt(level + 1));
        }

        private static MapView CreateMap()
        {
            // 400 x 300 points at the origin, in metres: the size WorldAt assumes.
            return new MapView(new CGRect(0, 0, 400, 300)) { MapUnit = GeoUnit.Meter };
        }

        private static MemoryLayer Parcels()
        {
            // Two 1000 m squares, a at (0, 0) and b at (2000, 1000), each filled green with a dark
            // outline.
            var layer = new MemoryLayer();
            layer.Columns.Add(new FeatureColumn("NAME", "String", 10));
            layer.Features.Add(Parcel("a", 0, 0));
            layer.Features.Add(Parcel("b", 2000, 1000));
            layer.Styles.Add(new FillStyle(new GeoColor(120, 180, 90), new GeoColor(40, 70, 30)));
            return layer;
        }

        private static Feature Parcel(string name, double x, double y)
        {
            var square = new GeoPolygon(new[] { new GeoCoordinate(x, y), new GeoCoordinate(x + 1000, y), new GeoCoordinate(x + 1000, y + 1000), new GeoCoordinate(x, y + 1000), new GeoCoordinate(x, y) });
            return new Feature(square, name, new Dictionary<string, string> { { "NAME", name } });
        }

        private static IEnumerable<T> Recognizers<T>(MapView map) where T : UIGestureRecognizer
        {
            // the map's second subview takes the touches
            return map.Subviews[1].GestureRecognizers.OfType<T>();
        }

        private static GeoCoordinate WorldAt(MapView map, float x, float y)
        {
            // The view size is fixed at 400 x 300, so this suits only maps of that size.
            return GeoConversion.ConvertToWorldCoordinate(new ScreenCoordinateF(x, y), map.CurrentBound, 400, 300);
        }

        private static (double, double) PinTip(Marker marker)
        {
            CGRect pin = marker.Image.Frame;
            // Adds only the pin's width and height to the marker's origin, so the image is taken
            // to sit at the marker's top-left corner.
            return (marker.Frame.X + pin.Width / 2, marker.Frame.Y + pin.Height);
        }

        private static void AssertBound(double minX, double minY, double maxX, double maxY, GeoBound bound)
        {
            // Each edge is compared to six decimal places.
            Assert.Equal(minX, bound.MinX, 6);
            Assert.Equal(minY, bound.MinY, 6);
            Assert.Equal(maxX, bound.MaxX, 6);
            Assert.Equal(maxY, bound.MaxY, 6);
        }

        private static void AssertPoint(double x, double y, (double X, double Y) actual)
        {
            Assert.Equal(x, actual.X, 6);
            Assert.Equal(y, actual.Y, 6);
        }
    }
}
