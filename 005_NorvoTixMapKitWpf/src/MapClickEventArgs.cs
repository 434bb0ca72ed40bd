/*
 * Carries a map click's point as a screen position and a geographic coordinate, both set in the
 * constructor.
 */
using System;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Wpf
{
    public class MapClickEventArgs : EventArgs
    {
        public MapClickEventArgs(ScreenCoordinateF screenCoordinate, GeoCoordinate worldCoordinate)
        {
            this.WorldCoordinate = worldCoordinate;
            this.ScreenCoordinate = screenCoordinate;
        }

        /// <summary>
        /// Protected setter: only derived classes may reassign it.
        /// </summary>
        public ScreenCoordinateF ScreenCoordinate { get; protected set; }

        public GeoCoordinate WorldCoordinate { get; protected set; }
    }
}
