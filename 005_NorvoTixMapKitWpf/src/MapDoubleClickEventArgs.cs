/*
 * Describes a double click on the map by its screen position and the world coordinate at that
 * point; both properties stay writable after construction.
 */
using System;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Wpf
{
    public class MapDoubleClickEventArgs : EventArgs
    {
        public MapDoubleClickEventArgs(ScreenCoordinateF screenCoordinate, GeoCoordinate worldCoordinate)
        {
            this.WorldCoordinate = worldCoordinate;
            this.ScreenCoordinate = screenCoordinate;
        }
        public ScreenCoordinateF ScreenCoordinate { get; set; }
        public GeoCoordinate WorldCoordinate { get; set; }
    }
}
