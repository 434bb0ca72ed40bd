/*
 * Shows a Placement as an image. The constructor adds a stretched UIImageView as the marker's
 * subview and anchors the marker at its lower centre. The Image property swaps that view, and
 * Measure supplies the image's pixel size when the frame is still empty, so Placement.GetAnchor
 * can position the marker.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using UIKit;
using CoreGraphics;

namespace NorvoTix.MapKit.iOS
{
    public class Marker : Placement
    {
        private UIImageView image;

        public Marker()
            : this(null)
        {
        }

        public Marker(GeoCoordinate location)
            : base(location)
        {
            Name = "Marker";
            image = new UIImageView(UIImage.FromBundle("Images/marker.png"));
            image.ContentMode = UIViewContentMode.ScaleToFill;
            // All margins and both dimensions are flexible, so the image view resizes with the
            // marker's frame, and ScaleToFill stretches the bitmap to match.
            image.AutoresizingMask = UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleBottomMargin | UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
            AddSubview(image);
            AnchorAlignment = GeoAlignment.LowerCenter;
        }

        public UIImageView Image
        {
            get { return image; }
            set
            {
                if (image == value)
                    return;
                // The previous view is detached and disposed. Assigning null leaves the marker
                // without an image, and Measure then returns only the frame size.
                image?.RemoveFromSuperview();
                image?.Dispose();
                image = null;
                image = value;
                if (image != null)
                    AddSubview(image);
            }
        }

        protected override CoreGraphics.CGSize Measure()
        {
            var s = base.Measure();
            // A zero width or height means the frame has no size yet. For example, a 0x0 marker
            // with a 32x48 pixel image measures 32x48, which gives a LowerCenter anchor of (16,
            // 48).
            if (s.Width == 0 || s.Height == 0)
            {
                if (image != null)
                {
                    s = new CoreGraphics.CGSize((float)image.Image.CGImage.Width, (float)image.Image.CGImage.Height);
                }
            }
            return s;
        }
    }
}
