/*
 * Bundles a geographic coordinate with a Feature as event data for a tracking-coordinate change;
 * the constructor fills both values, and the settable properties let either one be replaced
 * afterwards.
 */
using System;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// track coordinate changed event args
    /// </summary>
	public class TrackingCoordinateChangedEventArgs : EventArgs
	{
		#region | Fields |
		private Feature feature;
		private GeoCoordinate trackingCoordinate;
		#endregion

        /// <summary>
        /// Tracking coordinate changed Constructor
        /// </summary>
        /// <param name="trackingCoordinate">tracking coordinate</param>
        /// <param name="trackingFeature">tracking feature</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public TrackingCoordinateChangedEventArgs(GeoCoordinate trackingCoordinate, Feature trackingFeature)
		{
		    feature = trackingFeature;
		    // The parameter shares this field's name, so "this." is required; without it the
		    // parameter would be assigned to itself and the field would stay unset.
		    this.trackingCoordinate = trackingCoordinate;
		}

        #region | Properties |

        /// <summary>
		/// tracking coordinate
		/// </summary>
		public GeoCoordinate TrackingCoordinate
		{
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return trackingCoordinate; }
            // The setter is public, so a handler can replace the coordinate, and any code holding
            // this same instance then reads the new value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { trackingCoordinate = value; }
		}

		/// <summary>
		/// tracking feature
		/// </summary>
		public Feature TrackingFeature
		{
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return feature; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { feature = value; }
		} 
		#endregion
		 
	}
}
