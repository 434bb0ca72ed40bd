using CoreGraphics;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using UIKit;

namespace NorvoTix.MapKit.iOS
{
	/// <summary>ArgsMapLongPress</summary>
	public class MapLongPressEventArgs
	{
		/// <summary>Initializes a new instance of the <see cref="MapLongPressEventArgs" /> class.</summary>
		/// <param name="e">The e.</param>
		/// <param name="parentView">The parent view.</param>
		public MapLongPressEventArgs(GestureArguments e, UIView parentView)
		{
			// Keeps the recognizer so handlers can read its state.
			this.GestureRecognizer = e.GestureRecognizer;
			// The point is taken in parentView's space, so that view must match the screen size
			// that MapInfo reports.
			var tapPoint = e.GestureRecognizer.LocationInView(parentView);
			this.ScreenLocation = new ScreenCoordinateF((float)tapPoint.X, (float)tapPoint.Y);
			// Maps the point to a map coordinate using the current bound and the screen size at
			// the moment of the press.
			this.WorldLocation = GeoConversion.ConvertToWorldCoordinate(ScreenLocation, e.MapInfo.CurrentBound, e.MapInfo.ScreenWidth, e.MapInfo.ScreenHeight);
		}

		/// <summary>Gets or sets the gesture recognizer.</summary>
		/// <value>The gesture recognizer.</value>
		public UIGestureRecognizer GestureRecognizer { get; set; }

		/// <summary>Gets or sets the location of the screen.</summary>
		/// <value>The location of the screen.</value>
		public ScreenCoordinateF ScreenLocation { get; set; }

		/// <summary>Gets or sets the world location.</summary>
		/// <value>The world location.</value>
		public GeoCoordinate WorldLocation { get; set; }

		/// <summary>Gets or sets a value indicating whether this <see cref="MapLongPressEventArgs" /> is handled.</summary>
		/// <value>
		///   <c>true</c> if handled; otherwise, <c>false</c>.</value>
		public bool Handled { get; set; }
	}
}
