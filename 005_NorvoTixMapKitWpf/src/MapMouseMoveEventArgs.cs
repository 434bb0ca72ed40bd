/*
 * Describes pointer movement over the map in screen and world terms, carrying the raw WPF events
 * it came from: a mouse move and a manipulation delta.
 */
using System;
using System.Windows.Input;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Wpf
{
    public class MapMouseMoveEventArgs : EventArgs
    {
        public MapMouseMoveEventArgs(ScreenCoordinateF screenCoordinate, GeoCoordinate worldCoordinate, MouseEventArgs originMouseEventArgs, ManipulationDeltaEventArgs originalManipulationEventArgs)
        {
            this.ScreenCoordinate = screenCoordinate;
            this.WorldCoordinate = worldCoordinate;
            this.OriginalMouseEventArgs = originMouseEventArgs;
            this.OriginalManipulationEventArgs = originalManipulationEventArgs;
        }

        public ScreenCoordinateF ScreenCoordinate { get; set; }

        public GeoCoordinate WorldCoordinate { get; set; }

        /// <summary>
        /// The constructor stores both original events without checks, so handlers should test each
        /// one before using it.
        /// </summary>
        public MouseEventArgs OriginalMouseEventArgs { get; set; }

        public ManipulationDeltaEventArgs OriginalManipulationEventArgs { get; set; }
    }
}
