// Stand-in for Apple's CoreGraphics, written for this project. The geometry structs do real
// arithmetic (CGAffineTransform appends Rotate, Scale and Translate after the transform it holds,
// as CoreGraphics does); contexts, paths, layers, patterns and colour spaces keep no pixels and
// their drawing calls do nothing. Only the members the iOS views and renderer call are here.
using System;
using ObjCRuntime;

namespace CoreGraphics
{
	public struct CGPoint
	{
		public static readonly CGPoint Empty;

		public CGPoint(nfloat x, nfloat y)
		{
			X = x;
			Y = y;
		}

		public CGPoint(double x, double y)
			: this((nfloat)x, (nfloat)y)
		{
		}

		public nfloat X { get; set; }

		public nfloat Y { get; set; }
	}

	public struct CGSize
	{
		public static readonly CGSize Empty;

		public CGSize(nfloat width, nfloat height)
		{
			Width = width;
			Height = height;
		}

		public CGSize(double width, double height)
			: this((nfloat)width, (nfloat)height)
		{
		}

		public nfloat Width { get; set; }

		public nfloat Height { get; set; }
	}

	public struct CGRect
	{
		public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public CGRect(double x, double y, double width, double height)
			: this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height)
		{
		}

		public CGRect(CGPoint location, CGSize size)
			: this(location.X, location.Y, size.Width, size.Height)
		{
		}

		public nfloat X { get; set; }

		public nfloat Y { get; set; }

		public nfloat Width { get; set; }

		public nfloat Height { get; set; }

		public nfloat Bottom
		{
			get { return Y + Height; }
		}

		public CGSize Size
		{
			get { return new CGSize(Width, Height); }
		}
	}

	/// <summary>
	/// The matrix [xx yx 0; xy yy 0; x0 y0 1]: a point (x, y) goes to (xx·x + xy·y + x0, yx·x + yy·y + y0).
	/// </summary>
	public struct CGAffineTransform
	{
		public nfloat xx;
		public nfloat yx;
		public nfloat xy;
		public nfloat yy;
		public nfloat x0;
		public nfloat y0;

		public CGAffineTransform(nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
		{
			this.xx = xx;
			this.yx = yx;
			this.xy = xy;
			this.yy = yy;
			this.x0 = x0;
			this.y0 = y0;
		}

		public static CGAffineTransform MakeIdentity()
		{
			return new CGAffineTransform(1, 0, 0, 1, 0, 0);
		}

		public static CGAffineTransform MakeTranslation(nfloat tx, nfloat ty)
		{
			return new CGAffineTransform(1, 0, 0, 1, tx, ty);
		}

		/// <summary>
		/// Appends a rotation by the angle in radians.
		/// </summary>
		public void Rotate(nfloat angle)
		{
			var cos = (nfloat)Math.Cos(angle);
			var sin = (nfloat)Math.Sin(angle);
			this = Multiply(this, new CGAffineTransform(cos, sin, -sin, cos, 0, 0));
		}

		public void Scale(nfloat sx, nfloat sy)
		{
			this = Multiply(this, new CGAffineTransform(sx, 0, 0, sy, 0, 0));
		}

		public void Translate(nfloat tx, nfloat ty)
		{
			this = Multiply(this, MakeTranslation(tx, ty));
		}

		public CGPoint TransformPoint(CGPoint point)
		{
			return new CGPoint(xx * point.X + xy * point.Y + x0, yx * point.X + yy * point.Y + y0);
		}

		/// <summary>
		/// The transform that applies a, then b.
		/// </summary>
		private static CGAffineTransform Multiply(CGAffineTransform a, CGAffineTransform b)
		{
			return new CGAffineTransform(
				a.xx * b.xx + a.yx * b.xy,
				a.xx * b.yx + a.yx * b.yy,
				a.xy * b.xx + a.yy * b.xy,
				a.xy * b.yx + a.yy * b.yy,
				a.x0 * b.xx + a.y0 * b.xy + b.x0,
				a.x0 * b.yx + a.y0 * b.yy + b.y0);
		}
	}

	public enum CGPathDrawingMode
	{
		Fill,
		EOFill,
		Stroke,
		FillStroke,
		EOFillStroke
	}

	public enum CGTextDrawingMode
	{
		Fill,
		Stroke
	}

	public enum CGLineCap
	{
		Round = 1,
		Square = 2
	}

	public enum CGImageAlphaInfo
	{
		PremultipliedLast = 1
	}

	public enum CGPatternTiling
	{
		ConstantSpacingMinimalDistortion = 1
	}

	public class CGColor : NativeObject
	{
		public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			Components = new[] { red, green, blue, alpha };
		}

		public nfloat[] Components { get; }
	}

	public class CGColorSpace : NativeObject
	{
		private CGColorSpace()
		{
		}

		public static CGColorSpace CreateDeviceRGB()
		{
			return new CGColorSpace();
		}

		/// <summary>
		/// The base space is ignored, and a plain colour space object is returned. In CoreGraphics,
		/// a pattern colour space is built on the base space given.
		/// </summary>
		public static CGColorSpace CreatePattern(CGColorSpace baseSpace)
		{
			return new CGColorSpace();
		}
	}

	/// <summary>
	/// An image of a size, without pixels.
	/// </summary>
	public class CGImage : NativeObject
	{
		internal CGImage(nint width, nint height)
		{
			Width = width;
			Height = height;
		}

		public nint Width { get; }

		public nint Height { get; }
	}

	public class CGPath : NativeObject
	{
		public void MoveToPoint(nfloat x, nfloat y)
		{
		}

		public void AddLineToPoint(nfloat x, nfloat y)
		{
		}

		public void AddLines(CGPoint[] points)
		{
		}
	}

	public class CGPattern : NativeObject
	{
		public delegate void DrawPattern(CGContext context);

		/// <summary>
		/// Every argument is ignored, so the drawPattern callback is never called. CoreGraphics
		/// calls it to paint each cell when the pattern fills a shape.
		/// </summary>
		public CGPattern(CGRect bounds, CGAffineTransform matrix, nfloat xStep, nfloat yStep, CGPatternTiling tiling, bool isColored, DrawPattern drawPattern)
		{
		}
	}

	/// <summary>
	/// A drawing context whose calls do nothing.
	/// </summary>
	public class CGContext : NativeObject
	{
		internal CGContext()
		{
		}

		public CGAffineTransform TextMatrix { get; set; }

		public void SaveState() { }
		public void RestoreState() { }
		public void TranslateCTM(nfloat tx, nfloat ty) { }
		public void ScaleCTM(nfloat sx, nfloat sy) { }
		public void RotateCTM(nfloat angle) { }
		public void SetFillColor(CGColor color) { }
		public void SetStrokeColor(CGColor color) { }
		public void SetLineWidth(nfloat width) { }
		public void SetLineCap(CGLineCap cap) { }
		public void SetLineDash(nfloat phase, nfloat[] lengths) { }
		public void SetFillColorSpace(CGColorSpace space) { }
		public void SetFillPattern(CGPattern pattern, nfloat[] components) { }
		public void SetTextDrawingMode(CGTextDrawingMode mode) { }
		public void SetShouldAntialias(bool shouldAntialias) { }
		public void SetAllowsAntialiasing(bool allowsAntialiasing) { }
		public void AddPath(CGPath path) { }
		public void AddEllipseInRect(CGRect rect) { }
		public void DrawPath(CGPathDrawingMode mode) { }
		public void FillPath() { }
		public void FillRect(CGRect rect) { }
		public void StrokeRect(CGRect rect) { }
		public void FillEllipseInRect(CGRect rect) { }
		public void DrawImage(CGRect rect, CGImage image) { }
		public void DrawLayer(CGLayer layer, CGRect rect) { }
	}

	public class CGBitmapContext : CGContext
	{
		private readonly nint width;
		private readonly nint height;

		/// <summary>
		/// Only the width and height are kept, for ToImage. CoreGraphics draws into the memory at
		/// data and lays it out by bitsPerComponent, bytesPerRow, the colour space and the alpha
		/// info, all of which this stub ignores.
		/// </summary>
		public CGBitmapContext(IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
		{
			this.width = width;
			this.height = height;
		}

		public CGImage ToImage()
		{
			return new CGImage(width, height);
		}
	}

	public class CGLayer : NativeObject
	{
		private CGLayer()
		{
		}

		public CGContext Context { get; } = new CGContext();

		/// <summary>
		/// The context and size are ignored. CoreGraphics creates the layer at the given size,
		/// suited to drawing into that context.
		/// </summary>
		public static CGLayer Create(CGContext context, CGSize size)
		{
			return new CGLayer();
		}
	}
}
