using System;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// Provides data for the tracking completed event.
    /// </summary>
    public class TrackingCompletedEventArgs : EventArgs
    {
        private Feature feature;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackingCompletedEventArgs" /> class.
        /// </summary>
        /// <param name="feature">The tracking feature.</param>
        public TrackingCompletedEventArgs(Feature feature)
        {
            this.feature = feature;
        }

        /// <summary>
        /// Gets or sets the tracking feature.
        /// </summary>
        /// <value>The tracking feature.</value>
        public Feature Feature
        {
            // A handler may replace the feature here, and later handlers will read the replaced
            // value.
            get { return feature; }
            set { feature = value; }
        }
    }
}
