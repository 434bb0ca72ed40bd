/*
 * Drives the map host's track and edit behaviours, markers, popups, event manager and XML round
 * trip by calling their handlers directly with points from map.At. The points read back show that
 * pixel (x, y) is world (10x, 3000 - 10y) at the start: pixel (100, 100) is world (1000, 2000) and
 * pixel (200, 150) is world (2000, 1500). Each test builds its own MapHost and closes it at the
 * end. Edit tests add features to EditBehavior and call map.Prepare and Invalidate before sending
 * clicks.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using Xunit;

namespace NorvoTix.MapKit.WinForms.Tests
{
    /// <summary>
    /// Job F2: track and edit shapes, markers and popups, the host's click and the map's XML. The map's own input
    /// dispatch stops at the licence check, so the behaviours' handlers are called here as the map calls them.
    /// </summary>
    public class MapEditingTests
    {
        [Fact]
        public void TrackBehaviorDrawsAPolygonFromClicksAndEditBehaviorMovesIt()
        {
            var map = new MapHost();
            TrackBehavior track = map.Behaviors.TrackBehavior;
            track.TrackMode = TrackMode.Polygon;
            Feature tracked = null;
            track.TrackingCompleted += (s, e) => tracked = e.Feature;

            // In polygon mode the first click is taken as a vertex and marked handled.
            Assert.True(track.OnMapClick(map.At(100, 200)).Handled);
            track.OnMapClick(map.At(200, 200));
            // The clicks give world (1000, 1000) and (2000, 1000), and the double click adds
            // (2000, 2000) and completes the ring.
            track.OnMapDoubleClick(map.At(200, 100));

            var polygon = (GeoPolygon)tracked.Geometry;
            Assert.Equal(new[] { 1000d, 2000d, 2000d }, polygon.OuterRing.Coordinates.Take(3).Select(c => c.X));
            Assert.Same(tracked, track.Features.Single());

            EditBehavior edit = map.Behaviors.EditBehavior;
            edit.Features.Add(tracked);
            map.Prepare(edit);
            edit.Invalidate();
            // World (1700, 1300) lies inside the triangle, since y ≤ x there, so the click selects
            // the tracked feature.
            Assert.True(edit.OnMapClick(map.At(170, 170)).Handled);
            Assert.Equal(tracked.Id, edit.InEditingFeatureIds.Single());

            // Pressed inside the shape, away from its vertices and edges: the whole shape follows the drag.
            Assert.True(edit.OnMapMouseDown(map.At(170, 170)).Handled);
            // Moving 10 px right and 10 px up shifts the shape by (+100, +100) in world units, so
            // the bound's minimum goes from (1000, 1000) to (1100, 1100).
            edit.OnMapMouseMove(map.At(180, 160));
            Assert.True(edit.OnMapMouseUp(map.At(180, 160)).Handled);
            GeoBound moved = tracked.Geometry.GetBound();
            Assert.Equal(1100, moved.MinX, 3);
            Assert.Equal(1100, moved.MinY, 3);
            map.Close();
        }

        [Fact]
        public void TrackingTakesOneClickForAPointAndEscapeUndoesAVertex()
        {
            var map = new MapHost();
            TrackBehavior track = map.Behaviors.TrackBehavior;
            var completed = new List<Feature>();
            track.TrackingCompleted += (s, e) => completed.Add(e.Feature);

            // Before a track mode is set, the click is not handled and completes nothing.
            Assert.False(track.OnMapClick(map.At(100, 100)).Handled);
            track.TrackMode = TrackMode.Point;
            track.OnMapClick(map.At(100, 100));
            Assert.IsType<GeoPoint>(completed.Single().Geometry);

            // A line needs two vertices: after Escape takes the second back, a double click adds one, not a line.
            track.TrackMode = TrackMode.Line;
            track.OnMapClick(map.At(100, 100));
            track.OnMapClick(map.At(150, 100));
            Assert.True(track.OnMapKeyDown(new MapKeyDownEventArgs(Keys.Escape)).Handled);
            track.OnMapKeyDown(new MapKeyDownEventArgs(Keys.Escape));
            // Two Escapes removed both vertices, so a third finds nothing to undo and is not
            // handled.
            Assert.False(track.OnMapKeyDown(new MapKeyDownEventArgs(Keys.Escape)).Handled);
            track.OnMapDoubleClick(map.At(200, 100));
            // The first double click only starts the line again with one vertex, so no second
            // feature is completed.
            Assert.Single(completed);
            track.OnMapDoubleClick(map.At(250, 100));
            // The second double click gives the line its second vertex and completes it.
            Assert.Equal(2, ((GeoLine)completed[1].Geometry).Coordinates.Count);
            map.Close();
        }

        [Fact]
        public void EditClickOnEmptyGroundClearsTheSelection()
        {
            var map = new MapHost();
            EditBehavior edit = map.Behaviors.EditBehavior;
            // The shape covers pixels 100 to 200 on both axes.
            var shape = new Feature(new GeoBound(1000, 1000, 2000, 2000));
            edit.Features.Add(shape);
            map.Prepare(edit);
            edit.Invalidate();

            // World (3500, 2500) is outside the shape, so pressing there starts nothing.
            Assert.False(edit.OnMapMouseDown(map.At(350, 50)).Handled);
            edit.OnMapClick(map.At(150, 150));
            // A click on empty ground is handled only while something is selected; it clears the
            // selection.
            Assert.True(edit.OnMapClick(map.At(350, 50)).Handled);
            Assert.Empty(edit.InEditingFeatureIds);
            // With nothing selected, the same click is no longer handled.
            Assert.False(edit.OnMapClick(map.At(350, 50)).Handled);
            map.Close();
        }

        [Fact]
        public void DoubleClickCoveringEveryVertexOfASmallShapeDeletesIt()
        {
            var map = new MapHost();
            EditBehavior edit = map.Behaviors.EditBehavior;
            // A 40 x 40 world box is 4 x 4 pixels at 10 world units per pixel.
            var shape = new Feature(new GeoBound(1000, 1000, 1040, 1040));
            edit.Features.Add(shape);
            map.Prepare(edit);
            edit.Invalidate();
            // Pixel (102, 198) is world (1020, 1020), the box centre.
            edit.OnMapClick(map.At(102, 198));
            Assert.Equal(shape.Id, edit.InEditingFeatureIds.Single());

            // The shape spans 4 px, well inside the 15 px tolerance: every vertex goes, and so does the shape.
            Assert.True(edit.OnMapDoubleClick(map.At(102, 198)).Handled);
            Assert.Empty(edit.Features);
            Assert.Empty(edit.InEditingFeatureIds);
            map.Close();
        }

        [Fact]
        public void MarkerTakesAClickOnItsImageAndPopupStandsAtItsWorldPosition()
        {
            var map = new MapHost();
            var marker = new Marker { Location = new GeoCoordinate(2000, 1500), Image = new GeoImage(new Bitmap(20, 10)) };
            int clicks = 0;
            marker.Click += (s, e) => clicks++;
            map.Placements.Add(marker);

            // Centered on its location: the 20 x 10 image spans pixels (190, 145)-(210, 155).
            ScreenBoundF bound = marker.GetDrawingBound(map.CurrentBound, map.Width, map.Height, map.Rotation);
            // Pixel (205, 152) is inside the image's span, while (215, 152) is 5 px right of its
            // edge at 210.
            Assert.True(bound.Contains(map.At(205, 152).ScreenCoordinate));
            Assert.False(bound.Contains(map.At(215, 152).ScreenCoordinate));
            Assert.True(marker.HasClickHandler);
            marker.OnClick();
            Assert.Equal(1, clicks);

            var popup = new Popup(new GeoCoordinate(1000, 2000)) { Size = new Size(80, 40) };
            map.Popups.Add(popup);
            Assert.Same(map, popup.Parent);
            // World (1000, 2000) is pixel (100, 100); the 80 x 40 popup is centred horizontally
            // and sits above that point, so its corner is (100 - 40, 100 - 40).
            Assert.Equal(new Point(60, 60), popup.Location);
            map.ZoomTo(new GeoBound(1000, 1000, 5000, 4000));
            // The popup does not move with the zoom until it is repositioned from the new map
            // info.
            popup.Reposite(map.GetMapInfo());
            // The new bound puts world (1000, 2000) at pixel (0, 200), so the corner becomes (0 -
            // 40, 200 - 40).
            Assert.Equal(new Point(-40, 160), popup.Location);
            map.Close();
        }

        [Fact]
        public void AClickBecomesAMapClickThatTheUnlicensedMapKeepsFromTheHost()
        {
            var map = new MapHost();
            var manager = new EventManager();
            manager.RegisterEvents(map);
            var clicks = new List<MapMouseEventArgs>();
            manager.MapClick += (s, e) => clicks.Add(e);
            bool hostClicked = false;
            map.MapClick += (s, e) => hostClicked = true;

            map.Press(100, 100, MouseButtons.Left);
            // The release is 1 px from the press; it still counts as a click, and the reported
            // point is the press point, not the release point.
            map.Release(101, 100, MouseButtons.Left);
            // 600 ms passes the double-click wait, after which the click is raised.
            MapHost.Pump(600);

            // The click is raised once the double-click wait is over, at the press, in world units.
            Assert.Equal(1000, clicks.Single().WorldCoordinate.X, 3);
            Assert.Equal(2000, clicks.Single().WorldCoordinate.Y, 3);
            // The host's own MapClick handler is never called.
            Assert.False(hostClicked);
            map.Close();
        }

        [Fact]
        public void SaveAsXmlAndLoadFromXmlRoundTripTheMap()
        {
            var map = new MapHost();
            var layer = new MemoryLayer { Name = "shapes" };
            layer.Features.Add(new Feature(new GeoBound(0, 0, 1000, 1000)));
            map.AddStaticLayers("base", layer);
            map.MinScale = 1000;
            map.Behaviors.TrackBehavior.TrackMode = TrackMode.Line;
            XElement saved = map.SaveAsXml();

            var copy = new MapHost();
            copy.LoadFromXml(XElement.Parse(saved.ToString()));

            Assert.Equal(GeoUnit.Meter, copy.MapUnit);
            Assert.Equal(1000, copy.MinScale, 3);
            // The scale and the centre come back as saved, along with the min scale and the unit.
            Assert.Equal(map.CurrentScale, copy.CurrentScale, 3);
            Assert.Equal(2000, copy.CurrentCenter.X, 3);
            LayerOverlay overlay = copy.FindOverlay<LayerOverlay>("base");
            // The overlay is found again by its key, and its tile mode and the layer's single
            // feature survive the round trip.
            Assert.Equal(TileMode.MultiTile, overlay.TileMode);
            Assert.Single(overlay.Layers.OfType<MemoryLayer>().Single().Features);
            Assert.Equal(TrackMode.Line, copy.Behaviors.TrackBehavior.TrackMode);
            map.Close();
            copy.Close();
        }

        [Fact]
        public void LoadFromXmlWithoutASpatialReferenceClearsTheOneSet()
        {
            var map = new MapHost();
            XElement saved = map.SaveAsXml();
            var copy = new MapHost();
            copy.SpatialReference = SpatialReferences.GetWgs84();

            copy.LoadFromXml(XElement.Parse(saved.ToString()));

            // Loading from a map that had no spatial reference clears the one set on the copy
            // instead of keeping it.
            Assert.Null(copy.SpatialReference);
            // The map unit stays meters after loading.
            Assert.Equal(GeoUnit.Meter, copy.MapUnit);
            map.Close();
            copy.Close();
        }
    }
}
