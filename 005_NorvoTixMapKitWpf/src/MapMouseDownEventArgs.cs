/*
 * Reports where a mouse button went down on the map, as a screen position and the geographic
 * coordinate under it.
 */
using System;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Wpf
{
    public class MapMouseDownEventArgs : EventArgs
    {
        public MapMouseDownEventArgs(ScreenCoordinateF screenCoordinate, GeoCoordinate worldCoordinate)
        {
            ScreenCoordinate = screenCoordinate;
            WorldCoordinate = worldCoordinate;
        }

        public ScreenCoordinateF ScreenCoordinate { get; set; }

        public GeoCoordinate WorldCoordinate { get; set; }
    }
}
