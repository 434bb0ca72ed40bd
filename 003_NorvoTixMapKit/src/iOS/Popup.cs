/*
 * Shows a white rounded popup with a downward arrow, anchored at its lower centre. Callers add
 * subviews to Content, then call SizeToFit so the frame wraps the widest and tallest child plus
 * margins and arrow. LayoutSubviews places the background and content inside that frame, and Draw
 * paints the arrow below the background.
 */
using System;
using CoreGraphics;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using System.Linq;
using UIKit;

namespace NorvoTix.MapKit.iOS
{
	public class Popup : Placement
	{

		private static readonly nfloat margin = 7;
		private static readonly nfloat arrowHeight = 15;

		/// <summary>Initializes a new instance of the <see cref="Popup" /> class.</summary>
		public Popup()
			: this(null)
		{

		}

		/// <summary>Initializes a new instance of the <see cref="Popup" /> class.</summary>
		/// <param name="location">The location.</param>
		public Popup(GeoCoordinate location)
			: base(location)
		{
			// A clear view background means only the white background view and the drawn arrow are
			// visible.
			BackgroundColor = UIColor.FromRGBA(0, 0, 0, 0);

			contentView = new UIView();
			backgroundView = new UIView();
			backgroundView.BackgroundColor = UIColor.White;
			backgroundView.Layer.CornerRadius = 4;
			AddSubview(backgroundView);
			AddSubview(contentView);
			AnchorAlignment = GeoAlignment.LowerCenter;
			Layer.ShadowColor = UIColor.Gray.CGColor;
			Layer.ShadowRadius = 2.0f;
			Layer.ShadowOpacity = 0.8f;
			Layer.ShadowOffset = CGSize.Empty;
		}

		public override void Draw(CGRect rect)
		{
			base.Draw(rect);

			var context = UIGraphics.GetCurrentContext();
			var path = new CGPath();
			// The triangle's base is 15 wide and sits 15 above the bottom, matching arrowHeight;
			// its tip is the bottom centre.
			path.MoveToPoint(rect.Width * 0.5f - 7.5f, rect.Height - 15);
			path.AddLineToPoint(rect.Width * 0.5f, rect.Height);
			path.AddLineToPoint(rect.Width * 0.5f + 7.5f, rect.Height - 15);
			context.AddPath(path);
			context.SetFillColor(UIColor.White.CGColor);
			context.FillPath();
			UIGraphics.EndImageContext();
		}

		private UIView contentView;

		/// <summary>Gets the content.</summary>
		/// <value>The content.</value>
		public UIView Content { get { return contentView; } }

		private UIView backgroundView;

		/// <summary>Measures this instance.</summary>
		/// <returns></returns>
		protected override CoreGraphics.CGSize Measure()
		{
			return new CGSize(0, 0);
		}

		/// <summary>Layouts the subviews.</summary>
		public override void LayoutSubviews()
		{
			base.LayoutSubviews();

			// Width and height are the maxima over all children, taken separately; with no
			// children both are 0.
			var maxContentWidth = contentView.Subviews.Any() ? contentView.Subviews.Max(v => v.Frame.Width) : 0;
			var maxContentHeight = contentView.Subviews.Any() ? contentView.Subviews.Max(v => v.Frame.Height) : 0;
			// The background stops arrowHeight above the bottom so the drawn arrow shows beneath
			// it.
			backgroundView.Frame = new CGRect(0, 0, Frame.Width, Frame.Height - arrowHeight);
			contentView.Frame = new CGRect(margin, margin, maxContentWidth, maxContentHeight);
			// Shifts the whole view up by half its height; a 69-high popup moves up 34.5.
			Transform = CGAffineTransform.MakeTranslation(0, -Frame.Height * 0.5f);
		}

		/// <summary>Sizes to fit.</summary>
		public override void SizeToFit()
		{
			base.SizeToFit();

			// With no children, the frame stays as base.SizeToFit left it.
			if (contentView.Subviews.Any())
			{
				var maxContentWidth = contentView.Subviews.Max(v => v.Frame.Width);
				var maxContentHeight = contentView.Subviews.Max(v => v.Frame.Height);
				var lightTotalWidth = margin * 2 + maxContentWidth;
				// A 100×40 child gives 7·2+100 = 114 wide and 7·2+40+15 = 69 high.
				var lightTotalHeight = margin * 2 + maxContentHeight + arrowHeight;

				Frame = new CoreGraphics.CGRect(0, 0, lightTotalWidth, lightTotalHeight);
			}
		}
	}
}
