/*
 * Event data that pairs a snapped scale value with its index; the constructor sets both, and both
 * properties stay writable afterward.
 */
using System;
using CoreAnimation;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using NorvoTix.MapKit.Geometries;
using UIKit;


namespace NorvoTix.MapKit.Layers
{
	public class GottenSnappedScaleEventArgs:EventArgs
	{
		public GottenSnappedScaleEventArgs(double snappedScale, int snappedScaleIndex) {
			SnappedScale = snappedScale;
			SnappedScaleIndex = snappedScaleIndex;

		}
		public double SnappedScale { get; set; }

		public int SnappedScaleIndex { get; set; }
	}
}
