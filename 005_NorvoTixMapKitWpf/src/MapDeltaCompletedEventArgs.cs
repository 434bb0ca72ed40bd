/*
 * Bundles the end of a touch manipulation on the map: its screen point, the matching world
 * coordinate, and the raw WPF completion event.
 */
using System;
using System.Windows.Input;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Wpf
{
    public class MapDeltaCompletedEventArgs : EventArgs
    {
        public MapDeltaCompletedEventArgs(ScreenCoordinateF screenCoordinate, GeoCoordinate worldCoordinate, ManipulationCompletedEventArgs originalEventArgs)
        {
            this.ScreenCoordinate = screenCoordinate;
            this.WorldCoordinate = worldCoordinate;
            this.OriginalEventArgs = originalEventArgs;
        }

        public GeoCoordinate WorldCoordinate { get; set; }

        public ScreenCoordinateF ScreenCoordinate { get; set; }

        /// <summary>
        /// Kept so handlers can read WPF data not copied here, such as final velocities or total
        /// manipulation.
        /// </summary>
        public ManipulationCompletedEventArgs OriginalEventArgs { get; set; }
    }
}
