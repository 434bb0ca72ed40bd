using CoreGraphics;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using UIKit;

namespace NorvoTix.MapKit.iOS
{
	/// <summary>ScaleBarView</summary>
	public class ScaleBarView : UIView
	{

		private static readonly int defaultViewWidth = 120;
		private static readonly int defaultTextHeight = 13;
		private static readonly int defaultViewHeight = 18;
		private double scale = 0;
		private int barWidth;
		private Collection<double> predefinedDistancesInMeter;

		private static readonly UIColor transparentColor = UIColor.FromWhiteAlpha(0, 0);
		private MapView mapView;
		private UITextView textView;
		private UIColor backColor;
		private UIColor foreColor;

		/// <summary>Initializes a new instance of the <see cref="ScaleBarView" /> class.</summary>
		/// <param name="mapView">The map view.</param>
		public ScaleBarView(MapView mapView)
		{
			this.backColor = UIColor.White;
			this.foreColor = UIColor.Black;
			// ScaleBarView
			this.BackgroundColor = transparentColor;
			this.AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleTopMargin;
			// Sits 5 points from the left and bottom of the map. With no map it starts at y 0.
			this.Frame = new CGRect(5, mapView == null ? 0 : (mapView.Bounds.Bottom - defaultViewHeight - 5), defaultViewWidth, defaultViewHeight);
			// Text - Show Scale
			this.TextView = new UIKit.UITextView();
			this.TextView.BackgroundColor = transparentColor;
            this.TextView.Text = "--";
            this.TextView.Frame = new CGRect(0, 0, defaultViewWidth, defaultTextHeight);
			this.TextView.Font = UIKit.UIFont.FromName("Arial", 10);
			this.TextView.TextContainerInset = UIEdgeInsets.Zero;
			this.AddSubview(this.TextView);
			// Get predefined distances
			this.predefinedDistancesInMeter = new Collection<double>();
			// Builds the candidate bar lengths from largest to smallest: 10000 km, 5000 km, 2500
			// km, 1000 km and so on, down to 10 m.
			var distanceInMeter = 10000000.0;
			this.predefinedDistancesInMeter.Add(distanceInMeter);
			while (distanceInMeter > 10)
			{
				// If the first two digits are even (10 or 50), halve. If not (25), divide by 2.5.
				// This keeps the 1, 5, 2.5 pattern.
				if (double.Parse(distanceInMeter.ToString(CultureInfo.InvariantCulture).Substring(0, 2), CultureInfo.InvariantCulture) % 2 == 0)
				{
					distanceInMeter /= 2;
				}
				else
				{
					distanceInMeter /= 2.5;
				}
				this.predefinedDistancesInMeter.Add(distanceInMeter);
			}

			// Without a map there is no event subscription, and Scale stays 0.
			if (mapView == null)
			{
				return;
			}
			this.MapView = mapView;
			this.MapView.CurrentBoundChanged += this.MapViewCurrentBoundChanged;
			this.Scale = this.MapView.CurrentScale;
		}

		/// <summary>Gets or sets the map view.</summary>
		/// <value>The map view.</value>
		public MapView MapView
		{
			get { return mapView; }
			set
            {
	            this.mapView = value;
            }
		}

		/// <summary>Gets or sets the text view.</summary>
		/// <value>The text view.</value>
		public UITextView TextView
		{
			get { return textView; }
			set
            {
	            this.textView = value;
            }
		}

		/// <summary>Gets or sets the color of the back.</summary>
		/// <value>The color of the back.</value>
		public UIColor BackColor
		{
			get { return backColor; }
			set
			{
				this.backColor = value;
			}
		}

		/// <summary>Gets or sets the color of the fore.</summary>
		/// <value>The color of the fore.</value>
		public UIColor ForeColor
		{
			get { return foreColor; }
			set
			{
				this.foreColor = value;
			}
		}

		/// <summary>Gets or sets the scale.</summary>
		/// <value>The scale.</value>
		public double Scale {
			get { return this.scale; }
			set
			{
				// Changes under 1 are ignored, which avoids a redraw on every small bound change.
				if (Math.Abs(this.scale - value) < 1)
				{
					return;
				}
				this.scale = value;

				// The new scale is stored even with no map, but the UI is only updated when a map
				// is present.
				if (this.MapView == null)
				{
					return;
				}
				this.SyncUI();
			}
		}

		/// <summary>Layouts the subviews.</summary>
		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
			// After rotation, change the textViewFrame
			TextView.Frame = new CGRect(0, 0, Frame.Width, defaultTextHeight);
		}

		/// <summary>Renders the <see cref="UIView" /> bounds.</summary>
		/// <param name="rect">The rectangle to be drawn.</param>
		public override void Draw(CGRect rect)
		{
			base.Draw(rect);
			// The bar takes the area below the text line.
			var barFrame = new CGRect(0, defaultTextHeight, Frame.Width, Frame.Height - defaultTextHeight);
			var context = UIGraphics.GetCurrentContext();
			context.SetFillColor(BackColor.CGColor);
			context.FillRect(barFrame);
			context.SetLineWidth(1);
			context.SetFillColor(ForeColor.CGColor);
			// The filled part is barWidth wide, and the outline spans the full width.
			context.FillRect(new CGRect(0, defaultTextHeight, barWidth, Frame.Height - defaultTextHeight));
			context.SetStrokeColor(ForeColor.CGColor);
			context.StrokeRect(barFrame);
			UIGraphics.EndImageContext();
		}

		#region Events
		/// <summary>Handles the <see cref="E:MapViewCurrentBoundChanged" /> event.</summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="BoundChangedEventArgs" /> instance containing the event data.</param>
		private void MapViewCurrentBoundChanged(object sender, BoundChangedEventArgs e)
		{
			// Keeps the bar in step with every change to the map bound.
			this.Scale = this.MapView.CurrentScale;
		}
		#endregion

		/// <summary>Syncs the UI.</summary>
		private void SyncUI()
		{
			// Update barwidth
			var resoltuion = GeoConversion.ConvertToResolution(this.Scale, GeoUnit.Meter);
			// Takes the first (largest) distance whose length in pixels is narrower than the view.
			// For example, at 100 m per pixel and 120 wide, 10000 m gives 100 px and the label "10
			// km.". If none fit, the bar and text keep their old values.
			foreach (var currentDistance in this.predefinedDistancesInMeter)
			{
				var currentPixel = currentDistance / resoltuion;
				if (currentPixel < this.Frame.Width)
				{
					this.barWidth = (int)currentPixel;
					this.TextView.Text = this.GetFormattedDistanceText(currentDistance);
					break;
				}
			}
			SetNeedsDisplay();
		}

		/// <summary>Gets the formatted distance text.</summary>
		/// <param name="distanceInMeter">The distance in meter.</param>
		/// <returns></returns>
		private String GetFormattedDistanceText(double distanceInMeter)
		{
			// Distances of 1000 m and over are shown in kilometres: 5000 becomes "5 km.", 2500
			// becomes "2.5 km.", and 250 becomes "250 m.".
			var text = distanceInMeter.ToString(CultureInfo.InvariantCulture);
			// Meter to Kilometer, divide by 1000 and add km
			if (text.Length > 3)
			{
				text = (distanceInMeter / 1000).ToString(CultureInfo.InvariantCulture);
				text += " km.";
			}
			else
			{
				text += " m.";
			}

			return text;
		}
	}
}
