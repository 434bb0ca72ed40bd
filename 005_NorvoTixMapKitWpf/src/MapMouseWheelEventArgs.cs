/*
 * Reports a mouse wheel turn over the map with its screen and world position and the raw WPF wheel
 * event, whose Delta gives the turn's direction and size.
 */
using System;
using NorvoTix.MapKit.Controls;
using System.Windows.Input;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Wpf
{
    public class MapMouseWheelEventArgs : EventArgs
    {
        public MapMouseWheelEventArgs(ScreenCoordinateF screenCoordinate, GeoCoordinate worldCoordinate, MouseWheelEventArgs originalEventArgs)
        {
            this.ScreenCoordinate = screenCoordinate;
            this.WorldCoordinate = worldCoordinate;
            this.OriginalEventArgs = originalEventArgs;
            // Not a constructor parameter, so it holds the default MapViewport until a caller
            // assigns it.
            this.PreviousViewport = default(MapViewport);
        }

        public MapViewport PreviousViewport { get; set; }

        public MouseWheelEventArgs OriginalEventArgs { get; set; }

        public GeoCoordinate WorldCoordinate { get; set; }

        public ScreenCoordinateF ScreenCoordinate { get; set; }
    }
}
