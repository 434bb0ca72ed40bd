using System;
using CoreGraphics;
using UIKit;

namespace NorvoTix.MapKit.iOS
{
	/// <summary>
	/// Three stacked buttons: zoom in, zoom to full extent, and zoom out.
	/// </summary>
	public class ZoomBoxView : UIView
	{

		private UIButton zoomInButton;
		private UIButton zoomGlobeButton;
		private UIButton zoomOutButton;
		private MapView mapView;

		/// <summary>Initializes a new instance of the <see cref="ZoomBoxView" /> class.</summary>
		public ZoomBoxView(MapView mapView)
		{
			this.MapView = mapView;

			// 144 high is three 48-point buttons stacked at y 0, 48 and 96. Changing the button
			// size means changing this too.
			Frame = new CGRect(10, 30, 48, 144);
			// The flexible bottom and right margins keep the box pinned to the top-left corner on
			// resize or rotation.
			AutoresizingMask = UIViewAutoresizing.FlexibleBottomMargin | UIViewAutoresizing.FlexibleRightMargin;
			BackgroundColor = UIColor.White;

			// Zoom In
			zoomInButton = new UIButton(UIButtonType.Custom);
			zoomInButton.SetImage(UIImage.FromBundle("Images/plus.png"), UIControlState.Normal);
			zoomInButton.Frame = new CGRect(0, 0, 48, 48);
			zoomInButton.TouchUpInside += ZoomInButtonTouchUpInside;

			// Zoom Globe
			zoomGlobeButton = new UIButton(UIButtonType.Custom);
			zoomGlobeButton.SetImage(UIImage.FromBundle("Images/globe.png"), UIControlState.Normal);
			zoomGlobeButton.Frame = new CGRect(0, 48, 48, 48);
			zoomGlobeButton.TouchUpInside += ZoomGlobeButtonTouchUpInside;

			// Zoom Out
			zoomOutButton = new UIButton(UIButtonType.Custom);
			zoomOutButton.SetImage(UIImage.FromBundle("Images/minus.png"), UIControlState.Normal);
			zoomOutButton.Frame = new CGRect(0, 96, 48, 48);
			zoomOutButton.TouchUpInside += ZoomOutButtonTouchUpInside;

			this.AddSubviews(new UIView[] { zoomInButton, zoomGlobeButton, zoomOutButton });

			Layer.CornerRadius = 6;
			Layer.ShadowColor = UIColor.DarkGray.CGColor;
			Layer.ShadowRadius = 2;
			Layer.ShadowOffset = CGSize.Empty;
			Layer.ShadowOpacity = 1;
		}

		/// <summary>Gets or sets the map view.</summary>
		/// <value>The map view.</value>
		public MapView MapView
		{
			get { return mapView; }
			set
			{
				mapView = value;
			}
		}

		/// <summary>Releases unmanaged and - optionally - managed resources.</summary>
		/// <param name="disposing">
		///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Handlers are detached before each button is disposed, so no handler is still
				// attached after disposal.
				this.zoomInButton.TouchUpInside -= ZoomInButtonTouchUpInside;
				this.zoomInButton.Dispose();
				this.zoomInButton = null;
                this.zoomGlobeButton.TouchUpInside -= ZoomGlobeButtonTouchUpInside;
				this.zoomGlobeButton.Dispose();
				this.zoomGlobeButton = null;
				this.zoomOutButton.TouchUpInside -= ZoomOutButtonTouchUpInside;
				this.zoomOutButton.Dispose();
				this.zoomOutButton = null;
			}
		}

		#region Events
		/// <summary>Zooms the in button touch up inside.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		private void ZoomInButtonTouchUpInside(object sender, EventArgs e)
		{
			// If MapView is unset, the tap does nothing.
			this.MapView?.ZoomIn(true);
		}

		/// <summary>Zooms the globe button touch up inside.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		private void ZoomGlobeButtonTouchUpInside(object sender, EventArgs e)
		{
			// If MapView is unset, the tap does nothing.
			this.MapView?.ZoomToFullBound(true);
		}

		/// <summary>Zooms the out button touch up inside.</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		private void ZoomOutButtonTouchUpInside(object sender, EventArgs e)
		{
			// If MapView is unset, the tap does nothing.
			this.MapView?.ZoomOut(true);
		}
		#endregion
	}
}
