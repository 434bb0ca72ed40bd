// Stand-in for Apple's CoreAnimation, written for this project: a CALayer that keeps the
// properties the iOS views set and draws nothing.
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	public class CALayer : NSObject
	{
		public CGPoint AnchorPoint { get; set; } = new CGPoint(0.5, 0.5);

		public nfloat CornerRadius { get; set; }

		public CGColor ShadowColor { get; set; }

		public CGSize ShadowOffset { get; set; }

		public float ShadowOpacity { get; set; }

		public nfloat ShadowRadius { get; set; }
	}
}
