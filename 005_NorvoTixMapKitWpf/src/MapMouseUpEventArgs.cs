/*
 * Reports the end of a press on the map as a screen point and world coordinate, with the WPF
 * inertia-starting event attached.
 */
using System;
using NorvoTix.MapKit.Geometries;
using System.Windows.Input;

namespace NorvoTix.MapKit.Wpf
{
    public class MapMouseUpEventArgs : EventArgs
    {
        public MapMouseUpEventArgs(ScreenCoordinateF screenCoordinate, GeoCoordinate worldCoordinate, ManipulationInertiaStartingEventArgs originalEventArgs)
        {
            this.ScreenCoordinate = screenCoordinate;
            this.WorldCoordinate = worldCoordinate;
            this.OriginalEventArgs = originalEventArgs;
        }

        public ScreenCoordinateF ScreenCoordinate { get; set; }

        public GeoCoordinate WorldCoordinate { get; set; }

        /// <summary>
        /// Lets handlers inspect release velocities or adjust deceleration through the WPF inertia
        /// data.
        /// </summary>
        public ManipulationInertiaStartingEventArgs OriginalEventArgs { get; set; }
    }
}
