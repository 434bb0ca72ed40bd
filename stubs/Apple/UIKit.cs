// Stand-in for Apple's UIKit, written for this project. It holds only the types and members the
// iOS views and renderer call. A view keeps its frame, its subviews and its gesture recognizers;
// nothing lays views out or draws them, so Draw and LayoutSubviews run only when the host calls
// them. Images carry their size (and the PNG they were read from) but no pixels; text is measured
// by an estimate.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	[Flags]
	public enum UIViewAutoresizing
	{
		FlexibleLeftMargin = 1,
		FlexibleWidth = 2,
		FlexibleRightMargin = 4,
		FlexibleTopMargin = 8,
		FlexibleHeight = 16,
		FlexibleBottomMargin = 32
	}

	public enum UIViewContentMode
	{
		ScaleToFill
	}

	public enum UIButtonType
	{
		Custom
	}

	public enum UIControlState
	{
		Normal
	}

	public struct UIEdgeInsets
	{
		public static readonly UIEdgeInsets Zero;
	}

	/// <summary>
	/// A view: its frame (Bounds and Center follow from it; Transform does not change it), its
	/// place in the view tree and the gesture recognizers added to it.
	/// </summary>
	public class UIView : NSObject
	{
		private static readonly object viewTree = new object();
		private readonly List<UIView> subviews = new List<UIView>();
		private readonly List<UIGestureRecognizer> gestureRecognizers = new List<UIGestureRecognizer>();

		public UIView()
		{
		}

		public UIView(CGRect frame)
		{
			Frame = frame;
		}

		public CGRect Frame { get; set; }

		public CGRect Bounds
		{
			get { return new CGRect(0, 0, Frame.Width, Frame.Height); }
		}

		public CGPoint Center
		{
			get { return new CGPoint(Frame.X + Frame.Width / 2, Frame.Y + Frame.Height / 2); }
			set { Frame = new CGRect(value.X - Frame.Width / 2, value.Y - Frame.Height / 2, Frame.Width, Frame.Height); }
		}

		public CGAffineTransform Transform { get; set; } = CGAffineTransform.MakeIdentity();

		public CALayer Layer { get; } = new CALayer();

		public nfloat Alpha { get; set; } = 1;

		public bool Hidden { get; set; }

		public UIColor BackgroundColor { get; set; }

		public UIViewAutoresizing AutoresizingMask { get; set; }

		public UIViewContentMode ContentMode { get; set; }

		public bool ClipsToBounds { get; set; }

		public bool MultipleTouchEnabled { get; set; }

		public UIView MaskView { get; set; }

		public UIView Superview { get; private set; }

		public UIView[] Subviews
		{
			get { lock (viewTree) return subviews.ToArray(); }
		}

		public UIGestureRecognizer[] GestureRecognizers
		{
			get { return gestureRecognizers.ToArray(); }
		}

		/// <summary>
		/// The upper-left corner of the frame in the coordinates of the topmost superview.
		/// </summary>
		internal CGPoint OriginInWindow
		{
			get
			{
				var origin = Superview == null ? CGPoint.Empty : Superview.OriginInWindow;
				return new CGPoint(origin.X + Frame.X, origin.Y + Frame.Y);
			}
		}

		public static void Animate(double duration, Action animation, Action completion)
		{
			animation();
			completion();
		}

		public void AddSubview(UIView view)
		{
			InsertSubview(view, int.MaxValue);
		}

		public void AddSubviews(params UIView[] views)
		{
			foreach (var view in views)
				AddSubview(view);
		}

		/// <summary>
		/// Moves the view from its superview, if any, to the given place among the subviews; an
		/// index past the end puts it on top.
		/// </summary>
		public void InsertSubview(UIView view, nint atIndex)
		{
			lock (viewTree)
			{
				view.RemoveFromSuperview();
				subviews.Insert(atIndex < subviews.Count ? (int)atIndex : subviews.Count, view);
				view.Superview = this;
			}
		}

		public void RemoveFromSuperview()
		{
			lock (viewTree)
			{
				Superview?.subviews.Remove(this);
				Superview = null;
			}
		}

		public void AddGestureRecognizer(UIGestureRecognizer gestureRecognizer)
		{
			gestureRecognizers.Add(gestureRecognizer);
			gestureRecognizer.View = this;
		}

		public virtual void LayoutSubviews()
		{
		}

		public virtual void Draw(CGRect rect)
		{
		}

		public virtual void SizeToFit()
		{
		}

		public void SetNeedsDisplay()
		{
		}
	}

	public class UIImageView : UIView
	{
		public UIImageView()
		{
		}

		/// <summary>
		/// The view takes the size of the image.
		/// </summary>
		public UIImageView(UIImage image)
			: base(image == null ? new CGRect() : new CGRect(0, 0, image.CGImage.Width, image.CGImage.Height))
		{
			Image = image;
		}

		public UIImage Image { get; set; }
	}

	public class UITextView : UIView
	{
		public string Text { get; set; }

		public UIFont Font { get; set; }

		public UIEdgeInsets TextContainerInset { get; set; }
	}

	public class UIButton : UIView
	{
		public UIButton(UIButtonType type)
		{
		}

		public event EventHandler TouchUpInside;

		public void SetImage(UIImage image, UIControlState forState)
		{
		}
	}

	/// <summary>
	/// An image of a size. PNG data is read for its size and kept; an image made from a CGImage
	/// writes a transparent PNG of its size.
	/// </summary>
	public class UIImage : NSObject
	{
		private static readonly byte[] pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		private readonly byte[] png;

		private UIImage(CGImage image, byte[] png)
		{
			CGImage = image;
			this.png = png;
		}

		public CGImage CGImage { get; }

		public static UIImage FromImage(CGImage image)
		{
			return new UIImage(image, null);
		}

		/// <summary>
		/// Reads the named file from the application's directory, where the app bundle keeps its
		/// resources; null when there is no such file.
		/// </summary>
		public static UIImage FromBundle(string name)
		{
			var path = Path.Combine(AppContext.BaseDirectory, name);
			if (!File.Exists(path))
				return null;
			using (var stream = File.OpenRead(path))
				return LoadFromData(NSData.FromStream(stream));
		}

		/// <summary>
		/// Null for data that is not PNG.
		/// </summary>
		public static UIImage LoadFromData(NSData data)
		{
			var bytes = data.Bytes;
			if (bytes.Length < 24 || !bytes.Take(8).SequenceEqual(pngSignature))
				return null;
			var width = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16));
			var height = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20));
			return new UIImage(new CGImage(width, height), bytes);
		}

		public NSData AsPNG()
		{
			return NSData.FromStream(new MemoryStream(png ?? EncodeTransparentPng((int)CGImage.Width, (int)CGImage.Height)));
		}

		private static byte[] EncodeTransparentPng(int width, int height)
		{
			var pixels = new MemoryStream();
			using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest))
				zlib.Write(new byte[(width * 4 + 1) * height]);

			var header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8; // bits per channel
			header[9] = 6; // RGBA

			var png = new MemoryStream();
			png.Write(pngSignature);
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", pixels.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteChunk(Stream png, string type, byte[] data)
		{
			var chunk = new byte[data.Length + 12];
			BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			data.CopyTo(chunk, 8);

			// CRC-32 of the type and data
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < chunk.Length - 4; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(chunk.Length - 4), ~crc);
			png.Write(chunk);
		}
	}

	public class UIColor : NSObject
	{
		public UIColor(CGColor color)
		{
			CGColor = color;
		}

		public CGColor CGColor { get; }

		public static UIColor White
		{
			get { return FromWhiteAlpha(1, 1); }
		}

		public static UIColor Black
		{
			get { return FromWhiteAlpha(0, 1); }
		}

		public static UIColor Gray
		{
			get { return FromWhiteAlpha(0.5f, 1); }
		}

		public static UIColor DarkGray
		{
			get { return FromWhiteAlpha(1 / 3f, 1); }
		}

		public static UIColor FromRGBA(int red, int green, int blue, int alpha)
		{
			return new UIColor(new CGColor(red / 255f, green / 255f, blue / 255f, alpha / 255f));
		}

		public static UIColor FromWhiteAlpha(nfloat white, nfloat alpha)
		{
			return new UIColor(new CGColor(white, white, white, alpha));
		}
	}

	public class UIFontDescriptor : NSObject
	{
		private UIFontDescriptor(nfloat size)
		{
			PointSize = size;
		}

		internal nfloat PointSize { get; }

		public static UIFontDescriptor FromName(string fontName, nfloat size)
		{
			return new UIFontDescriptor(size);
		}
	}

	/// <summary>
	/// A font of a size; every family name gives one.
	/// </summary>
	public class UIFont : NSObject
	{
		private UIFont(nfloat size)
		{
			PointSize = size;
		}

		public static string[] FamilyNames
		{
			get { return new[] { "Arial", "Helvetica" }; }
		}

		public nfloat PointSize { get; }

		public static UIFont FromName(string name, nfloat size)
		{
			return new UIFont(size);
		}

		/// <summary>
		/// A size of 0 keeps the descriptor's size.
		/// </summary>
		public static UIFont FromDescriptor(UIFontDescriptor descriptor, nfloat pointSize)
		{
			return new UIFont(pointSize == 0 ? descriptor.PointSize : pointSize);
		}
	}

	/// <summary>
	/// Measures text by an estimate (each character 0.6 of the font size wide, a line 1.2 of it
	/// high) and draws nothing.
	/// </summary>
	public static class UIStringDrawing
	{
		public static CGSize StringSize(this NSString text, UIFont font)
		{
			return new CGSize(text.ToString().Length * font.PointSize * 0.6, font.PointSize * 1.2);
		}

		public static CGSize DrawString(this NSString text, CGPoint point, UIFont font)
		{
			return StringSize(text, font);
		}
	}

	/// <summary>
	/// The stack of current drawing contexts of a thread.
	/// </summary>
	public static class UIGraphics
	{
		[ThreadStatic]
		private static Stack<CGContext> contexts;

		private static Stack<CGContext> Contexts
		{
			get { return contexts ?? (contexts = new Stack<CGContext>()); }
		}

		public static CGContext GetCurrentContext()
		{
			return Contexts.Count > 0 ? Contexts.Peek() : null;
		}

		public static void PushContext(CGContext context)
		{
			Contexts.Push(context);
		}

		public static void PopContext()
		{
			if (Contexts.Count > 0)
				Contexts.Pop();
		}

		/// <summary>
		/// Does nothing: no image contexts are made here.
		/// </summary>
		public static void EndImageContext()
		{
		}
	}
}
