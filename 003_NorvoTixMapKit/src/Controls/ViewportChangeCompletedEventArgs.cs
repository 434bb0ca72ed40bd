using System;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// Provides data for the viewport change completed event.
    /// </summary>
    public class ViewportChangeCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// This field holds a copy of the viewport struct, so later changes to the map's viewport
        /// are not seen through it.
        /// </summary>
        private MapViewport viewport;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewportChangeCompletedEventArgs" /> class.
        /// </summary>
        /// <param name="viewport">The viewport.</param>
        public ViewportChangeCompletedEventArgs(MapViewport viewport)
        {
            this.viewport = viewport;
        }

        /// <summary>
        /// Gets or sets the new viewport.
        /// </summary>
        /// <value>The viewport.</value>
        public MapViewport Viewport
        {
            // Reading this returns another copy, so changing its members does not update the
            // stored viewport; assign a whole viewport to change it.
            get { return viewport; }
            set { viewport = value; }
        }
    }
}
