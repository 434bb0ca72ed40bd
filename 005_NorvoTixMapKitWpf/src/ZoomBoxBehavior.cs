using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Defines a behavior which zoom to specified screen block.
    /// </summary>
    public class ZoomBoxBehavior : ManipulationBehavior
    {
        /// <summary>
        /// Holds only the zoom box while a drag is in progress; it ignores hit testing so the map
        /// underneath keeps receiving mouse input.
        /// </summary>
        private Grid _container;
        private Rectangle _zoomBox;
        private bool _isDragging;
        private ScreenCoordinateF _startscreenPoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomBoxBehavior" /> class.
        /// </summary>
        public ZoomBoxBehavior()
            : base()
        {
            _isDragging = false;
            _container = new Grid()
            {
                IsHitTestVisible = false
            };
        }

        /// <summary>
        /// Gets the container of the behavior.
        /// </summary>
        public override FrameworkElement Container
        {
            get { return _container; }
        }

        /// <summary>
        /// Called when the mouse left button is pressed.
        /// </summary>
        /// <param name="e">The <see cref="NorvoTix.MapKit.Controls.MapMouseDownEventArgs" /> instance containing the event data.</param>
        /// <returns>A <see cref="ManipulationBehaviorResult"/> instance.</returns>
        public override ManipulationBehaviorResult OnMapMouseDown(MapMouseDownEventArgs e)
        {
            var result = base.OnMapMouseDown(e);

            // A drag starts only when Shift is held at press time; without Shift the press passes
            // to the base handling unchanged.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                // The rectangle is created once and reused for every later drag.
                if (_zoomBox == null)
                {
                    _zoomBox = new Rectangle()
                    {
                        IsHitTestVisible = false,
                        Fill = new SolidColorBrush(Color.FromArgb(100, 50, 80, 200)),
                        Stroke = new SolidColorBrush(Colors.Black),
                        StrokeThickness = 1,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top
                    };
                }

                _startscreenPoint = e.ScreenCoordinate;

                // The box starts as a zero-size rectangle anchored at the press point, so no stale
                // box from the last drag shows.
                _zoomBox.Margin = new Thickness(_startscreenPoint.X, _startscreenPoint.Y, 0, 0);
                _zoomBox.Width = 0;
                _zoomBox.Height = 0;

                _isDragging = true;

                // Marks the press as handled so the map does not also start panning.
                result.Handled = true;
            }

            // Adds the box to the container when a drag began, or clears the container otherwise.
            Refresh();

            return result;
        }

        /// <summary>
        /// Called when the mouse is moved on the map.
        /// </summary>
        /// <param name="e">The <see cref="NorvoTix.MapKit.Controls.MapMouseMoveEventArgs" /> instance containing the event data.</param>
        /// <returns>A <see cref="ManipulationBehaviorResult"/> instance.</returns>
        public override ManipulationBehaviorResult OnMapMouseMove(MapMouseMoveEventArgs e)
        {
            var result = base.OnMapMouseMove(e);

            if (_isDragging)
            {
                var deltaX = e.ScreenCoordinate.X - _startscreenPoint.X;
                var deltaY = e.ScreenCoordinate.Y - _startscreenPoint.Y;
                // A drag up or left gives a negative delta, so the top-left corner moves to the
                // cursor. For a start of (100, 100) and a cursor at (60, 130), left is 60, top is
                // 100, width is 40 and height is 30.
                double left = deltaX < 0 ? _startscreenPoint.X + deltaX : _startscreenPoint.X;
                double top = deltaY < 0 ? _startscreenPoint.Y + deltaY : _startscreenPoint.Y;
                _zoomBox.Margin = new Thickness(left, top, 0, 0);
                // Width and height must stay non-negative, so only the absolute delta is used.
                _zoomBox.Width = Math.Abs(deltaX);
                _zoomBox.Height = Math.Abs(deltaY);

                result.Handled = true;
            }

            return result;
        }

        /// <summary>
        /// Called when the mouse left button is released.
        /// </summary>
        /// <param name="e">The <see cref="NorvoTix.MapKit.Controls.MapMouseUpEventArgs" /> instance containing the event data.</param>
        /// <returns>A <see cref="ManipulationBehaviorResult"/> instance.</returns>
        public override ManipulationBehaviorResult OnMapMouseUp(MapMouseUpEventArgs e)
        {
            var result = base.OnMapMouseUp(e);

            if (_isDragging && _zoomBox.Width == 0 && _zoomBox.Height == 0)
            {
                result.Handled = true;
            }
            else if (_isDragging)
            {
                // The corners come from the box rather than the mouse-up point, so the box as last
                // drawn sets the zoom area.
                var begin = new ScreenCoordinateF((float)_zoomBox.Margin.Left, (float)_zoomBox.Margin.Top);
                var end = new ScreenCoordinateF((float)(_zoomBox.Margin.Left + _zoomBox.Width), (float)(_zoomBox.Margin.Top + _zoomBox.Height));
                // This is the world extent of the current view. It is needed to map the box's
                // screen corners into world coordinates.
                var bound = GeoBound.Create(MapInfo.CurrentCenter, MapInfo.CurrentScale, MapInfo.MapUnit, _container.ActualWidth, _container.ActualHeight);

                var b = GeoConversion.ConvertToWorldCoordinate(begin, bound, _container.ActualWidth, _container.ActualHeight);
                var e1 = GeoConversion.ConvertToWorldCoordinate(end, bound, _container.ActualWidth, _container.ActualHeight);

                // Screen Y grows downward, so the top-left corner gives the maximum world Y and
                // the bottom-right corner gives the minimum.
                bound = new GeoBound(b.X, e1.Y, e1.X, b.Y);

                // On a rotated map the box corners are turned around the current center and then
                // wrapped in an axis-aligned bound, so the new view covers the whole box.
                if (MapInfo.Rotation != 0)
                {
                    var polygon = bound.ToPolygons().First();
                    polygon.Rotate((float)MapInfo.Rotation, MapInfo.CurrentCenter);
                    bound = polygon.GetBound();
                }

                MapViewport viewport = new MapViewport();
                viewport.WorldCenter = bound.GetCentroid();
                // The scale is chosen so the bound fits the container's current pixel size.
                viewport.WorldScale = GeoCommonHelper.GetScale(bound, new GeoSize(_container.ActualWidth, _container.ActualHeight), MapInfo.MapUnit);
                viewport.Rotation = MapInfo.Rotation;

                result.Viewport = viewport;
                result.Handled = true;
            }

            // The drag is reset on every mouse-up, even when no drag was started, so the next
            // Refresh clears the box.
            _isDragging = false;

            Refresh();

            return result;
        }

        /// <summary>
        /// Called when map mouse wheel is up or down.
        /// </summary>
        /// <param name="e">The <see cref="NorvoTix.MapKit.Controls.MapMouseWheelEventArgs" /> instance containing the event data.</param>
        /// <returns>A <see cref="ManipulationBehaviorResult"/> instance.</returns>
        public override ManipulationBehaviorResult OnMapMouseWheel(MapMouseWheelEventArgs e)
        {
            var result = base.OnMapMouseWheel(e);

            // While a box is being dragged, the wheel is swallowed so the view cannot change
            // mid-drag.
            result.Handled = _isDragging;

            return result;
        }

        /// <summary>
        /// Called when double click.
        /// </summary>
        /// <param name="e">The <see cref="NorvoTix.MapKit.Controls.MapDoubleClickEventArgs" /> instance containing the event data.</param>
        /// <returns>A <see cref="ManipulationBehaviorResult"/> instance.</returns>
        public override ManipulationBehaviorResult OnMapDoubleClick(MapDoubleClickEventArgs e)
        {
            var result = base.OnMapDoubleClick(e);

            result.Handled = _isDragging;

            return result;
        }

        /// <summary>
        /// Called when map inputed click.
        /// </summary>
        /// <param name="e">The <see cref="NorvoTix.MapKit.Controls.MapClickEventArgs" /> instance containing the event data.</param>
        /// <returns>A <see cref="ManipulationBehaviorResult"/> instance.</returns>
        public override ManipulationBehaviorResult OnMapClick(MapClickEventArgs e)
        {
            var result = base.OnMapClick(e);

            result.Handled = _isDragging;

            return result;
        }

        /// <summary>
        /// Notifies to refresh the container.
        /// </summary>
        /// <param name="refreshType">The refresh type.</param>
        public override void Refresh(RefreshType refreshType = RefreshType.Redraw)
        {
            if (refreshType == RefreshType.Redraw)
            {
                if (!_isDragging)
                {
                    // The box is removed whenever no drag is in progress.
                    _container.Children.Clear();
                    return;
                }

                // Contains prevents adding the same rectangle twice, which WPF rejects because an
                // element can have only one parent.
                if (!_container.Children.Contains(_zoomBox))
                {
                    _container.Children.Add(_zoomBox);
                }
            }
        }
    }
}
