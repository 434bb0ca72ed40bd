/*
 * Implements zoom-to-box with the mouse while Shift is held. Mouse down records the start corner
 * in both screen and world coordinates and sets isStart. Each move updates the end corner and
 * requests an invalidate, so DrawCore paints the rubber-band rectangle. Mouse up clears isStart.
 * If the two world corners differ, it builds a bound from them and returns a new viewport centred
 * on that bound. The viewport's scale comes from the bound, the screen size and the map unit, and
 * the current rotation is kept. Events that occur while no box is active return the base result
 * unchanged.
 */
using System;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Utilities;
using System.Windows.Forms;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// 地图窗口缩放鼠标操作类
    /// </summary>
    public class ZoomBoxBehavior : MouseBehavior
    {
        /// <summary>
        /// True only between a Shift mouse down and the next mouse up. It gates both the move
        /// handling and the drawing.
        /// </summary>
        private bool isStart;
        private ScreenCoordinateF sStart;
        private ScreenCoordinateF sEnd;
        private GeoCoordinate startPoint;
        private GeoCoordinate endPoint;

        public override MouseBehaviorResult OnMapMouseDown(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseDown(e);

            // The check is an exact comparison, so Shift together with Ctrl or Alt does not start
            // a box.
            if (e.Modifiers == Keys.Shift)
            {
                sStart = e.ScreenCoordinate;
                startPoint = e.WorldCoordinate;

                isStart = true;
                result.Handled = true;
            }

            return result;
        }

        public override MouseBehaviorResult OnMapMouseUp(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseUp(e);

            if (isStart)
            {
                isStart = false;
                // The release point closes the box; a click with no drag gives an empty box and no zoom.
                endPoint = e.WorldCoordinate;
                sEnd = e.ScreenCoordinate;
                // A drag along only one axis still passes this test and yields a zero-width or
                // zero-height bound.
                if (startPoint.X != endPoint.X || startPoint.Y != endPoint.Y)
                {
                    GeoBound bound = new GeoBound(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
                    GeoCoordinate c = bound.GetCentroid().ToCoordinate();
                    // The scale is derived from the box's extent against the screen size, so the
                    // dragged area is what the new view is scaled to.
                    double scale = GeoCommonHelper.GetScale(bound, new GeoSize(MapInfo.ScreenWidth, MapInfo.ScreenHeight), MapInfo.MapUnit);
                    result.Viewport = new MapViewport(new GeoPoint(c.X, c.Y), scale, MapInfo.Rotation);
                    result.NeedToRefresh = true;
                }
                result.Handled = true;
            }

            return result;
        }

        public override MouseBehaviorResult OnMapMouseMove(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseMove(e);

            if (isStart)
            {
                endPoint = e.WorldCoordinate;
                sEnd = e.ScreenCoordinate;

                // Asks for a repaint so DrawCore redraws the rectangle at the new end point.
                result.IsInvalidate = true;
                result.Handled = true;
            }

            return result;
        }

        protected override void DrawCore(System.Drawing.Graphics g, MapInfo mapInfo)
        {
            if (!isStart)
            {
                return;
            }
            // Normalises the corners so dragging up or left still works. For example, start
            // (50,40) and end (10,90) give the rectangle (10,40,40,50).
            float minx = Math.Min(sStart.X, sEnd.X);
            float miny = Math.Min(sStart.Y, sEnd.Y);
            float width = Math.Abs(sStart.X - sEnd.X);
            float height = Math.Abs(sStart.Y - sEnd.Y);
            RectangleF sRect = new RectangleF(minx, miny, width, height);
            // Alpha 100 makes the fill semi-transparent so the map stays visible beneath it, and
            // the black outline marks the edge.
            g.FillRectangle(new SolidBrush(Color.FromArgb(100, 50, 80, 200)), sRect);
            g.DrawRectangle(new Pen(Color.Black, 1), sRect.X, sRect.Y, sRect.Width, sRect.Height);
        }
    }
}
