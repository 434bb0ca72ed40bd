using System.Windows.Forms;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// Pans the map while the left button drags, zooms to the next or previous scale level around
    /// the cursor on the wheel, and zooms in one level around the point of a double click.
    /// </summary>
    public class ViewportBehavior : MouseBehavior
    {
        private bool isPanning;
        private ScreenCoordinateF startScreenCoordinate;
        private GeoPoint startCenter;

        public override MouseBehaviorResult OnMapMouseDown(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseDown(e);

            // The drag is measured from the press, against the center the map had then, so moves
            // that come before the next paint do not add up twice.
            isPanning = true;
            startScreenCoordinate = e.ScreenCoordinate;
            startCenter = MapInfo.CurrentCenter;
            return result;
        }

        public override MouseBehaviorResult OnMapMouseMove(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseMove(e);

            if (isPanning && e.MouseButtons == MouseButtons.Left)
            {
                double resolution = GeoConversion.ConvertToResolution(MapInfo.CurrentScale, MapInfo.MapUnit);
                // The map follows the cursor, so the center moves against the drag; screen Y grows
                // downward while world Y grows upward. The offset is turned by the map rotation to
                // line up with the world axes.
                GeoCoordinate center = startCenter.ToCoordinate();
                center.X -= (e.ScreenCoordinate.X - startScreenCoordinate.X) * resolution;
                center.Y += (e.ScreenCoordinate.Y - startScreenCoordinate.Y) * resolution;
                center.Rotate(MapInfo.Rotation, startCenter.ToCoordinate());

                result.Viewport = new MapViewport(new GeoPoint(center), MapInfo.CurrentScale, MapInfo.Rotation);
                result.Handled = true;
            }
            return result;
        }

        public override MouseBehaviorResult OnMapMouseUp(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseUp(e);
            isPanning = false;
            return result;
        }

        public override MouseBehaviorResult OnMapMouseWheel(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseWheel(e);

            // Wheel forward zooms in; backward, or a zero delta, zooms out.
            double scale = e.Delta > 0
                ? GeoCommonHelper.ZoomScaleIn(MapInfo.CurrentScale, MapInfo.Scales)
                : GeoCommonHelper.ZoomScaleOut(MapInfo.CurrentScale, MapInfo.Scales);
            result.Viewport = ZoomAround(e.WorldCoordinate, scale);
            result.Handled = true;
            return result;
        }

        public override MouseBehaviorResult OnMapDoubleClick(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapDoubleClick(e);
            result.Viewport = ZoomAround(e.WorldCoordinate, GeoCommonHelper.ZoomScaleIn(MapInfo.CurrentScale, MapInfo.Scales));
            result.Handled = true;
            return result;
        }

        /// <summary>
        /// The world point under the cursor stays where it is on the screen.
        /// </summary>
        private MapViewport ZoomAround(GeoCoordinate worldOrigin, double scale)
        {
            GeoPoint center = GeoCommonHelper.GetWorldCenterAfterZooming(MapInfo.CurrentCenter, scale / MapInfo.CurrentScale, new GeoPoint(worldOrigin));
            return new MapViewport(center, scale, MapInfo.Rotation);
        }
    }
}
