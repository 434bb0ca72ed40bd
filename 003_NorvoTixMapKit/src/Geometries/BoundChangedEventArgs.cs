using System;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Contains data of an event that an extent changes.
    /// </summary>
    public class BoundChangedEventArgs : EventArgs
    {
        private GeoBound newBound;
        private GeoBound oldBound;

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundChangedEventArgs"/> class.
        /// </summary>
        /// <param name="oldBound">The old bound.</param>
        /// <param name="newBound">The new bound.</param>
        public BoundChangedEventArgs(GeoBound oldBound, GeoBound newBound)
        {
            // Both bounds are kept by reference, so later changes to either GeoBound show through
            // these properties.
            this.oldBound = oldBound;
            this.newBound = newBound;
        }

        /// <summary>
        /// Gets or sets the bound before the bound changes.
        /// </summary>
        /// <value>The old bound.</value>
        public GeoBound OldBound
        {
            get { return oldBound; }
            set { oldBound = value; }
        }

        /// <summary>
        /// Gets or sets the bound after the bound changes.
        /// </summary>
        /// <value>The new bound.</value>
        public GeoBound NewBound
        {
            get { return newBound; }
            set { newBound = value; }
        }
    }
}
