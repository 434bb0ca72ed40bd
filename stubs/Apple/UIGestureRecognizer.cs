// Stand-in for UIKit's gesture recognizers, written for this project. Nothing recognizes touches
// here: the host plays a gesture by setting what it measured (a pan's translation, a pinch's
// scale) and calling Drive with the state and the touch location, which calls the handler.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public enum UIGestureRecognizerState
	{
		Possible,
		Began,
		Changed,
		Ended,
		Cancelled,
		Failed
	}

	public delegate bool UIGesturesProbe(UIGestureRecognizer gestureRecognizer, UIGestureRecognizer otherGestureRecognizer);

	public abstract class UIGestureRecognizer : NSObject
	{
		private CGPoint location;

		protected Action Handler { get; set; }

		public UIGestureRecognizerState State { get; set; }

		/// <summary>
		/// The view the recognizer is added to.
		/// </summary>
		public UIView View { get; internal set; }

		public bool DelaysTouchesBegan { get; set; }

		public UIGesturesProbe ShouldRecognizeSimultaneously { get; set; }

		public void RequireGestureRecognizerToFail(UIGestureRecognizer otherGestureRecognizer)
		{
		}

		/// <summary>
		/// The touch location in the given view's coordinates, or in the topmost superview's when
		/// the view is null.
		/// </summary>
		public CGPoint LocationInView(UIView view)
		{
			var origin = View.OriginInWindow;
			var viewOrigin = view == null ? CGPoint.Empty : view.OriginInWindow;
			return new CGPoint(location.X + origin.X - viewOrigin.X, location.Y + origin.Y - viewOrigin.Y);
		}

		/// <summary>
		/// Stand-in only: the host reports the gesture's state and the touch location (in the
		/// coordinates of the view the recognizer is added to), and the handler runs.
		/// </summary>
		public void Drive(UIGestureRecognizerState state, CGPoint location)
		{
			State = state;
			this.location = location;
			Handler();
		}
	}

	public class UITapGestureRecognizer : UIGestureRecognizer
	{
		public UITapGestureRecognizer(Action<UITapGestureRecognizer> action)
		{
			Handler = () => action(this);
		}

		public nuint NumberOfTapsRequired { get; set; } = 1;
	}

	public class UIPanGestureRecognizer : UIGestureRecognizer
	{
		private CGPoint translation;

		public UIPanGestureRecognizer(Action<UIPanGestureRecognizer> action)
		{
			Handler = () => action(this);
		}

		public CGPoint TranslationInView(UIView view)
		{
			return translation;
		}

		public void SetTranslation(CGPoint translation, UIView view)
		{
			this.translation = translation;
		}
	}

	public class UIPinchGestureRecognizer : UIGestureRecognizer
	{
		public UIPinchGestureRecognizer(Action<UIPinchGestureRecognizer> action)
		{
			Handler = () => action(this);
		}

		public nfloat Scale { get; set; } = 1;
	}

	public class UILongPressGestureRecognizer : UIGestureRecognizer
	{
		public UILongPressGestureRecognizer(Action<UILongPressGestureRecognizer> action)
		{
			Handler = () => action(this);
		}
	}

	public class UIRotationGestureRecognizer : UIGestureRecognizer
	{
		public UIRotationGestureRecognizer(Action<UIRotationGestureRecognizer> action)
		{
			Handler = () => action(this);
		}
	}
}
