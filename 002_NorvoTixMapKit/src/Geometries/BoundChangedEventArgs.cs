using System;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Provides data for an event raised when a bound changes.
    /// </summary>
    public class BoundChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both bounds are stored as given, so a handler sees the same instances the raiser passed
        /// in, and a handler that assigns through the setters changes what later handlers read.
        /// </summary>
        private GeoBound _newBound;
        private GeoBound _oldBound;

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundChangedEventArgs" /> class.
        /// </summary>
        /// <param name="oldBound">The old bound.</param>
        /// <param name="newBound">The new bound.</param>
        public BoundChangedEventArgs(GeoBound oldBound, GeoBound newBound)
        {
            _oldBound = oldBound;
            _newBound = newBound;
        }

        /// <summary>
        /// Gets or sets the old bound.
        /// </summary>
        /// <value>The old bound.</value>
        public GeoBound OldBound
        {
            get { return _oldBound; }
            set { _oldBound = value; }
        }

        /// <summary>
        /// Gets or sets the new bound.
        /// </summary>
        /// <value>The new bound.</value>
        public GeoBound NewBound
        {
            get { return _newBound; }
            set { _newBound = value; }
        }
    }
}
