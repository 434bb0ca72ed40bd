/*
 * Carries a GeoCoordinate paired with a Feature as event data; both are stored as given, without
 * null checks, and stay writable after construction.
 */
using System;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Controls
{
    public class TrackingCoordinateChangedEventArgs : EventArgs
    {
        private Feature trackingFeature;
        private GeoCoordinate trackingCoordinate;

        /// <summary>
        /// The coordinate comes first and the feature second, the reverse of the field order, so
        /// positional callers must keep this order.
        /// </summary>
        public TrackingCoordinateChangedEventArgs(
            GeoCoordinate trackingCoordinate, Feature trackingFeature)
        {
            this.trackingFeature = trackingFeature;
            this.trackingCoordinate = trackingCoordinate;
        }

        public GeoCoordinate TrackingCoordinate
        {
            get { return trackingCoordinate; }
            set { trackingCoordinate = value; }
        }

        public Feature TrackingFeature
        {
            get { return trackingFeature; }
            set { trackingFeature = value; }
        }
    }
}
