using System;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// viewport change completed event args
    /// </summary>
	public class ViewportChangeCompletedEventArgs : EventArgs
	{
        private MapViewport viewport;

        /// <summary>
        /// viewport change completed constructor
        /// </summary>
        /// <param name="viewport">viewport</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public ViewportChangeCompletedEventArgs(MapViewport viewport)
		{
		    // The viewport reference is kept as given, not copied, so changes to that object show
		    // through this property.
		    this.viewport = viewport;
		}

        /// <summary>
        /// map viewport
        /// </summary>
	    public MapViewport Viewport
		{
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return viewport; }
            // A handler can replace the viewport, and later handlers on the same event then read
            // the new one.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { viewport = value; }
		}
	}
}
