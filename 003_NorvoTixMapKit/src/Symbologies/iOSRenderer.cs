/*
 * Renders map shapes, images and text into an offscreen Core Graphics bitmap and, when closed,
 * stores the result as a PNG-backed Bitmap on the target GeoImage. OpenCore creates the main
 * bitmap context from the target image's size. Each draw call then asks GetDrawingLevelContext for
 * a context. Bottom and Inherit draw straight into the main context, and other levels draw into
 * CGLayers created on first use and kept in renderingLevelCache. Flush merges the intermediate
 * layers into the main context, and CloseCore flushes, draws the Top layer last, encodes the image
 * and releases the context and caches. Screen Y grows downward, so every drawing method converts
 * it by subtracting from Height.
 */
#region File Imports

using System;
using System.IO;
using System.Linq;
using System.Drawing;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

using NorvoTix.MapKit.Geometries;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#endregion

namespace NorvoTix.MapKit.Symbologies
{
	public class iOSRenderer : Renderer
	{
		#region Fields

		/// <summary>
		/// Distance threshold used by DrawAreaCore and DrawLineCore: a point is dropped when it
		/// lies within this many pixels of the last kept point on both axes.
		/// </summary>
		static readonly int filterPixel = 1;

		/// <summary>
		/// Fallback family used by GetUIFont when the requested family is not among
		/// UIFont.FamilyNames.
		/// </summary>
		static readonly string defaultFontFamily = "Helvetica";

		/// <summary>
		/// Set in OpenCore; CloseCore writes the finished picture into its NativeImage, so it must
		/// be non-null by then.
		/// </summary>
		GeoImage renderTarget;
        /// <summary>
        /// Backing context for RenderingLevel.Bottom and the surface that every layer is finally
        /// drawn into.
        /// </summary>
        CGBitmapContext mainContext;
        /// <summary>
        /// Keyed by GeoColor hash code; entries live until CloseCore disposes them.
        /// </summary>
        Dictionary<int, CGColor> colorCache;
        Dictionary<int, UIFont> fontCache;
        /// <summary>
        /// One CGLayer per non-Bottom level, created on first use; Bottom never appears here.
        /// </summary>
        Dictionary<RenderingLevel, CGLayer> renderingLevelCache;

        #endregion

        #region Constructors

        /// <summary>
        /// Passes a null target, so OpenCore finds no GeoImage and creates no bitmap context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public iOSRenderer()
			: this(null, null, GeoUnit.Unknown)
		{
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public iOSRenderer(object renderTarget, GeoBound renderBound, GeoUnit renderUnit)
			: base(renderTarget, renderBound, renderUnit)
		{
            // Caches are created here, but the drawing context itself only exists after OpenCore.
            colorCache = new Dictionary<int, CGColor>();
            fontCache = new Dictionary<int, UIFont>();
            renderingLevelCache = new Dictionary<RenderingLevel, CGLayer>();
        }

		#endregion

		#region Implementations

		#region Renderer Implementations

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OpenCore()
		{
			// The 'as' cast yields null for any target that is not a GeoImage, in which case no
			// context is created and Width and Height keep their previous values.
			renderTarget = RenderTarget as GeoImage;

			if (renderTarget != null) {
				// The size is truncated to whole pixels when the bitmap is allocated.
				GeoSize imageSize = renderTarget.GetSize();

                // Initialize contexts
                mainContext = new CGBitmapContext(IntPtr.Zero, (int)imageSize.Width, (int)imageSize.Height, 8, (int)imageSize.Width * 4, CGColorSpace.CreateDeviceRGB(), CGImageAlphaInfo.PremultipliedLast);

                // Assigns target image output size
                Width = imageSize.Width;
				// Width and Height drive every Y flip and layer size below, so they must match the
				// bitmap.
				Height = imageSize.Height;
			}
		}

        /// <summary>
        /// Composites in stacking order: Flush first puts intermediate levels onto the main
        /// context, then Top is drawn over them, so Top always ends up above every other level. The
        /// main context is then encoded to PNG and the caches are emptied so a later Open starts
        /// fresh.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void CloseCore()
		{
            // Draws middle layer into main context
            Flush();

            // Draws top layer into main context
            var targetContext = GetDrawingLevelContext(RenderingLevel.Bottom);
            // No Top layer exists unless something was drawn at that level.
            if (renderingLevelCache.ContainsKey(RenderingLevel.Top))
            {
                var topLayer = renderingLevelCache[RenderingLevel.Top];
                if (topLayer != null)
                {
                    targetContext.DrawLayer(topLayer, new CGRect(0, 0, Width, Height));
                    DisposeImageByLevel(RenderingLevel.Top);
                }
            }

			// Copies the rendered picture to the output image
            (renderTarget.NativeImage as IDisposable)?.Dispose();
			// The cast holds because Bottom resolves to mainContext; the image goes through PNG
			// encoding and a stream to become a Bitmap.
			renderTarget.NativeImage = new Bitmap(UIImage.FromImage(((CGBitmapContext)targetContext).ToImage()).AsPNG().AsStream());

            // Clear context
            mainContext.Dispose();
            // Fonts and colors are released here, so cached objects must not be used after close.
            DisposeUIFont(fontCache);
            DisposeCGColor(colorCache);
        }

        /// <summary>
        /// Builds one CGPath from all rings, flipping Y and thinning each ring. It fills or strokes
        /// that path in a single DrawPath, then overlays a hatch pattern when the brush is a
        /// GeoHatchBrush.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawAreaCore(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
		{
            // Current context
			var c = GetDrawingLevelContext(renderingLevel);
			var graphicsPath = new CGPath();

			try {
				foreach (ScreenCoordinateF[] array in screenCoordinates) {
					// Sized for the worst case where no point is filtered; trimmed later if some
					// were.
					var filteredCoordinates = new ScreenCoordinateF[array.Length];

					// Starting at MaxValue guarantees the first point of every ring is kept.
					double prevX = double.MaxValue;
					double prevY = double.MaxValue;
					int index = 0;

					foreach (ScreenCoordinateF coordinate in array) {
						double scrX = coordinate.X + screenOffsetX;
						// Example with Height 512: screen Y 12 and offset 0 become 500 in Core
						// Graphics' bottom-up space.
						double scrY = Height - coordinate.Y - screenOffsetY;

						// Filtration
						if (Math.Abs(prevX - scrX) <= filterPixel && Math.Abs(prevY - scrY) <= filterPixel) {
							// Comparison is against the last kept point. From (100,50), a point at
							// (100.8,50.5) is dropped, while (102,50) is kept because X moved more
							// than one pixel.
							continue;
						}

						prevX = scrX;
						prevY = scrY;

						filteredCoordinates[index] = new ScreenCoordinateF((float)scrX, (float)scrY);
						index++;
					}

					// A ring with two or fewer surviving points cannot enclose an area, so it is
					// left out of the path.
					if (index <= 2) {
						continue;
					}

					if (index != array.Length) {
						Array.Resize(ref filteredCoordinates, index);
					}

					// Each ring starts a new subpath, so rings are not joined to each other.
					graphicsPath.MoveToPoint((nfloat)filteredCoordinates[0].X, (nfloat)filteredCoordinates[0].Y);
					foreach (var p in filteredCoordinates.Skip(1)) {
						graphicsPath.AddLineToPoint((nfloat)p.X, (nfloat)p.Y);
					}
				}

				// Adds every collected ring at once, so an empty path is added when all rings were
				// skipped.
				c.AddPath(graphicsPath);

				// Determines drawing mode
				var drawingMode = CGPathDrawingMode.Fill;

				// Draws outline
				if (outlinePen != null) {
					c.SetStrokeColor(GetCGColor(outlinePen.Brush));
					c.SetLineWidth((nfloat)outlinePen.Thickness);

					if (outlinePen.DashPattern != null && outlinePen.DashPattern.Length > 0) {
						// The dash values are cast to nfloat one by one; the phase is 1.
						c.SetLineDash(1, outlinePen.DashPattern.Select(p => (nfloat)p).ToArray());
					}

					// Pen only gives Stroke, brush only keeps Fill, and both give FillStroke
					// below.
					drawingMode = CGPathDrawingMode.Stroke;
				}

				// Draws fill
				if (fillBrush != null) {
					c.SetFillColor(GetCGColor(fillBrush));
					if (outlinePen != null) {
						// A hatch brush first fills here with its BackColor, because GetCGColor
						// maps hatch brushes to BackColor.
						drawingMode = CGPathDrawingMode.FillStroke;
					}
				}

				// Commits drawing
				if (fillBrush != null || outlinePen != null) {
					c.DrawPath(drawingMode);
					// Dashing is context state, so it is cleared so later drawing on the same
					// level is not dashed.
					c.SetLineDash(0, new nfloat[0]);
				}

				// For hatch brush
				if (fillBrush is GeoHatchBrush) {
					// DrawPath consumed the current path, so it is added again before the pattern
					// fill in ForeColor.
					var hatchBrush = (GeoHatchBrush)fillBrush;

					c.AddPath(graphicsPath);
					c.SetFillColorSpace(CGColorSpace.CreatePattern(CGColorSpace.CreateDeviceRGB()));

					var color = GetCGColor(hatchBrush.ForeColor);
					var pattern = HatchPatternHelper.GetPattern(hatchBrush.HatchStyle);

					// The pattern is tinted with the ForeColor's components through the pattern
					// color space set above.
					c.SetFillPattern(pattern, color.Components);
					c.FillPath();
				}
			} finally {
				// The path is released even when drawing throws.
				graphicsPath.Dispose();
			}
		}

        /// <summary>
        /// Works out the lower-left corner in Core Graphics space. Example: center (100,100), size
        /// 20×10, Height 512 gives left 90 and bottom 512 − (100 + 5) = 407. It then fills and/or
        /// strokes depending on which of pen and brush are present; with neither, no DrawPath is
        /// issued.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawEllipseCore(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
		{
			double left = screenCenter.X - screenWidth * 0.5 + screenOffsetX;
			double bottom = Height - (screenCenter.Y + screenHeight * 0.5 + screenOffsetY);

			var c = GetDrawingLevelContext(renderingLevel);

			// Create the brush
			if (fillBrush != null) {
				// The fill colour is resolved the same way as for areas, so hatch brushes use
				// their BackColor.
				c.SetFillColor(GetCGColor(fillBrush));
			}

			// Create the pen
			if (outlinePen != null) {
				// Dashes and caps from the pen are not applied to ellipses.
				c.SetStrokeColor(GetCGColor(outlinePen.Brush));
				c.SetLineWidth((nfloat)outlinePen.Thickness);
			}

			// Create the rectangle for the ellipse
			c.AddEllipseInRect(new CGRect((float)left, (float)bottom, screenWidth, screenHeight));

			// Fill and draw the outline
			if (fillBrush != null && outlinePen != null) {
				c.DrawPath(CGPathDrawingMode.FillStroke);
			} else if (fillBrush != null) {
				c.DrawPath(CGPathDrawingMode.Fill);
			} else if (outlinePen != null) {
				c.DrawPath(CGPathDrawingMode.Stroke);
			}
		}

        /// <summary>
        /// Draws an image with its upper-left corner at the offset screen point. For a rotation, it
        /// shifts that corner to where it lands when the image turns about its own center, so the
        /// rotated image keeps the same center. Example: a 2×2 image at 90° moves the corner by dx
        /// 0 and dy +2, which is the lower-left of the unrotated box.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawImageCore(GeoImage image, ScreenCoordinateF screenUpperLeftPoint, GeoSize imageSize, float angle, ScreenCoordinateF rotationOrigin, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
		{
			float left0 = screenUpperLeftPoint.X + screenOffsetX;
			float top0 = screenUpperLeftPoint.Y + screenOffsetY;

			var c = GetDrawingLevelContext(renderingLevel);

			// If no rotation
			if (angle == 0) {
				// ReverseScreenY turns the top edge into the bottom edge that CGRect expects.
				var imageRect = new CGRect(left0, ReverseScreenY(top0, (float)imageSize.Height), imageSize.Width, imageSize.Height);
				// Only images decoded from a stream are disposed here; a native UIImage belongs to
				// the GeoImage.
				bool isNewUIImage = false;
				UIImage tempUIImage = null;

				try {
					tempUIImage = GetUIImageFromGeoImage(image, ref isNewUIImage);
					c.DrawImage(imageRect, tempUIImage.CGImage);
				} finally {
					if (isNewUIImage) {
						tempUIImage.Dispose();
						tempUIImage = null;
					}
				}
			} else {
				// The upper-left corner relative to the image center, with Y pointing up.
				double x = -imageSize.Width * 0.5;
				double y = imageSize.Height * 0.5;
				double angleInRadian = (angle * Math.PI) / (double)180;
				// Angle of the center-to-corner diagonal; adding π minus it points at the
				// upper-left corner before rotation.
				double diagonalFromOriginToCenter = Math.Atan(imageSize.Height / imageSize.Width);
				double pickedRotationRadius = (Math.Sqrt(imageSize.Width * imageSize.Width + imageSize.Height * imageSize.Height)) * 0.5;
				double newRadian = Math.PI - diagonalFromOriginToCenter + angleInRadian;

				double newOriginX = pickedRotationRadius * Math.Cos(newRadian);
				double newOriginY = pickedRotationRadius * Math.Sin(newRadian);

				double dx = newOriginX - x;
				// Negated because screen Y points down while this math uses Y up.
				double dy = -(newOriginY - y);

				left0 += (float)dx;
				top0 += (float)dy;

				bool isNewUIImage = false;
				UIImage tempUIImage = null;

				try {
					tempUIImage = GetUIImageFromGeoImage(image, ref isNewUIImage);

					c.SaveState();
					// After the translation, the corner is at the origin and the rotation turns
					// the image about it.
					c.TranslateCTM(left0, (nfloat)Height - top0);
					c.RotateCTM((nfloat)angleInRadian);

					// The rect spans from the origin downward (negative Y), so the image hangs
					// below the translated corner.
					c.DrawImage(new CGRect(0, -imageSize.Height, imageSize.Width, imageSize.Height), tempUIImage.CGImage);

					c.RestoreState();
				} finally {
					if (isNewUIImage) {
						tempUIImage.Dispose();
						tempUIImage = null;
					}
				}
			}
		}

        /// <summary>
        /// Shifts and flips each point, drops points within filterPixel of the last kept one, and
        /// strokes the rest as one open path. It draws nothing when fewer than two points survive
        /// or when the pen is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawLineCore(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
		{
			// Filters unnecessary coordinates
			var filteredCoordinates = new List<ScreenCoordinateF>();

			float prevCoordinateX = float.MaxValue;
			float prevCoordinateY = float.MaxValue;

            // Converts the screen coordinate into CGPath.
            foreach (ScreenCoordinateF coordinate in screenCoordinates) {
				float scrX = coordinate.X + screenOffsetX;
				float scrY = (float)Height - coordinate.Y - screenOffsetY;

				if (Math.Abs(prevCoordinateX - scrX) <= filterPixel && Math.Abs(prevCoordinateY - scrY) <= filterPixel) {
					continue;
				}

				prevCoordinateX = scrX;
				prevCoordinateY = scrY;

				filteredCoordinates.Add(new ScreenCoordinateF(scrX, scrY));
			}

			// One point cannot form a segment.
			if (filteredCoordinates.Count <= 1) {
				return;
			}

			// Drawing
			if (outlinePen == null) {
				return;
			}

			CGPath graphicsPath = null;

			try {
				graphicsPath = new CGPath();
				graphicsPath.MoveToPoint((nfloat)filteredCoordinates[0].X, (nfloat)filteredCoordinates[0].Y);

				foreach (var point in filteredCoordinates.Skip(1)) {
					graphicsPath.AddLineToPoint((nfloat)point.X, (nfloat)point.Y);
				}

				var c = GetDrawingLevelContext(renderingLevel);

				c.SetStrokeColor(GetCGColor(outlinePen.Brush));
				c.SetLineWidth((nfloat)outlinePen.Thickness);
				// Only the end cap is taken from the pen; the line join stays at the context's
				// current setting.
				c.SetLineCap(GetLineCap(outlinePen.EndCap));

				if (outlinePen.DashPattern != null && outlinePen.DashPattern.Length > 0) {
					c.SetLineDash(1, outlinePen.DashPattern.Select(p => (nfloat)p).ToArray());
				}

				c.AddPath(graphicsPath);
				c.DrawPath(CGPathDrawingMode.Stroke);
				// Clears dashing so it does not leak into later strokes on this level.
				c.SetLineDash(0, new nfloat[0]);
			} finally {
				graphicsPath?.Dispose();
			}
		}

        /// <summary>
        /// Centers the measured text on each path coordinate. For a nonzero angle it adds an offset
        /// so the text rotates about its own center, using the same corner-on-a-circle computation
        /// as DrawImageCore. An optional outline pass is drawn before the fill pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawTextCore(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen, GeoBrush fillBrush, GeoFont font, float angle, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
		{
			var c = GetDrawingLevelContext(renderingLevel);

			// Gets the text drawing dimension
			ScreenBoundF textBound = MeasureText(text, font);
			double textWidth = textBound.Width;
			double textHeight = textBound.Height;

			// Computes the rotation adjustments
			double radianRotation = 0;
			float centerAdjustX = 0;
			float centerAdjustY = 0;

			if (angle != 0) {
				double textHalfWidth = -textWidth * 0.5;
				double textHalfHeight = textHeight * 0.5;
				double rotationRadiusForText = Math.Sqrt(textWidth * textWidth + textHeight * textHeight) * 0.5;
				radianRotation = angle * Math.PI * (1 / 180.0);
				double rotationDiagonalAngle = radianRotation - Math.Atan(textHeight / textWidth) + Math.PI;
				
				centerAdjustX = (float)(rotationRadiusForText * Math.Cos(rotationDiagonalAngle) - textHalfWidth);
				centerAdjustY = (float)-((rotationRadiusForText * Math.Sin(rotationDiagonalAngle)) - textHalfHeight);
			}

			// Color and font
			var textFill = new UIColor(new CGColor(1, 1, 1, 1));
			var textOutline = new UIColor(new CGColor(1, 1, 1, 1));
			nfloat outlineThickness = 0;

			if (fillBrush != null) {
				// The direct cast means any fill brush other than GeoSolidBrush throws
				// InvalidCastException.
				var b = (GeoSolidBrush)fillBrush;
				textFill = new UIColor(GetCGColor(b.Color));
			}

			var uiFont = GetUIFont(font);

			// The flipped text matrix makes glyphs upright in the flipped coordinate systems set
			// up below.
			c.TextMatrix = new CGAffineTransform(1, 0, 0, -1, 0, 0);

			// Determines outline drawing
			if (outlinePen != null) {
				// This is an estimated computation, I don't know why GDI+ draws so big like this.
				// I tried to calculate the expanded path and then fill but the result isn't very good.
				outlineThickness = (nfloat)(uiFont.PointSize * 0.06f + outlinePen.Thickness * 0.1f);
				// Example: a 10-point font and a pen of thickness 2 give an outline of 0.6 + 0.2 =
				// 0.8.
				textOutline = new UIColor(GetCGColor(outlinePen.Brush));
			}

			// Draws the text for each coordinate on the screen positions
			foreach (ScreenCoordinateF screenCoordinate in screenPath) {
				// Upper-left corner that centers the text box on the coordinate.
				var adj = new ScreenCoordinateF((float)(screenCoordinate.X - textWidth * 0.5), (float)(screenCoordinate.Y - textHeight * 0.5));

				// No rotation
				if (angle == 0) {
					// Push context
					UIGraphics.PushContext(c);

					c.SaveState();
					c.TranslateCTM(screenOffsetX, (nfloat)Height - screenOffsetY);
					// Translating to Height and flipping Y restores top-down screen coordinates,
					// so adj can be used as is.
					c.ScaleCTM(1, -1);

					// Outline
					if (outlineThickness > 0) {
						// The stroke pass reads its colour from SetStrokeColor, and the fill pass
						// below draws over it. This leaves a halo around the glyphs.
						c.SetTextDrawingMode(CGTextDrawingMode.Stroke);
						c.SetStrokeColor(textOutline.CGColor);
						c.SetLineWidth(outlineThickness);
						DrawStringWithMultiline(text, uiFont, new CGPoint(adj.X, adj.Y));
					}

					// Draws main strings
					c.SetFillColor(textFill.CGColor);
					c.SetTextDrawingMode(CGTextDrawingMode.Fill);
					DrawStringWithMultiline(text, uiFont, new CGPoint(adj.X, adj.Y));

					c.RestoreState();

					// Pop context
					UIGraphics.PopContext();
				} else {
					float left = adj.X + screenOffsetX + centerAdjustX;
					float top = (float)Height - (adj.Y + screenOffsetY + centerAdjustY);

					c.SaveState();
					c.TranslateCTM(left, top);
					c.ScaleCTM(1, -1);
					// Negative because the Y axis was just flipped, which reverses the sense of
					// rotation.
					c.RotateCTM((float)-radianRotation);

					// Push context
					UIGraphics.PushContext(c);

					// Outline
					if (outlineThickness > 0) {
						c.SetTextDrawingMode(CGTextDrawingMode.Stroke);
						c.SetStrokeColor(textOutline.CGColor);
						c.SetLineWidth(outlineThickness);
						DrawStringWithMultiline(text, uiFont, new CGPoint(0, 0));
					}

					// Draws main strings
					c.SetFillColor(textFill.CGColor);
					c.SetTextDrawingMode(CGTextDrawingMode.Fill);
					DrawStringWithMultiline(text, uiFont, new CGPoint(0, 0));

					c.RestoreState();

					// Pop context
					UIGraphics.PopContext();
				}
			}
		}

        /// <summary>
        /// Resolves the font through a descriptor built from the family name and size, not through
        /// fontCache or its fallback. A measured width or height of zero yields an empty bound.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ScreenBoundF MeasureTextCore(string text, GeoFont font)
		{
			using (var ns = new NSString(text)) {
				UIFontDescriptor descriptor = null;

				try {
					descriptor = UIFontDescriptor.FromName(font.FontFamily, (nfloat)font.FontSize);
					CGSize totalTextDimenision = UIStringDrawing.StringSize(ns, UIFont.FromDescriptor(descriptor, 0));
					ScreenBoundF screenBound = new ScreenBoundF();

					// Evaluates and assigns the text bound
					if (totalTextDimenision.Width != 0 && totalTextDimenision.Height != 0) {
						screenBound = new ScreenBoundF(0, 0, (float)totalTextDimenision.Width, (float)totalTextDimenision.Height);
					}

					return screenBound;
				} finally {
					descriptor?.Dispose();
				}
			}
		}

        /// <summary>
        /// Returns the highest level that has a layer, or the enum default when no layer exists
        /// yet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override RenderingLevel GetCurrentTopmostRenderingLevel()
        {
            return renderingLevelCache.Keys.OrderByDescending(k => k).FirstOrDefault();
        }

        /// <summary>
        /// Inherit maps to Bottom, so every intermediate layer is drawn into the main context. Only
        /// the Middle layer is removed afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Flush()
		{
            var targetContext = GetDrawingLevelContext(RenderingLevel.Inherit);
            var rect = new CGRect(0, 0, Width, Height);

            foreach (var kvp in renderingLevelCache.Where(c => c.Key != RenderingLevel.Bottom && c.Key != RenderingLevel.Top))
            {
                if (kvp.Value != null)
                {
                    targetContext.DrawLayer(kvp.Value, rect);
                }
            }

            DisposeImageByLevel(RenderingLevel.Middle);
        }

		#endregion

		#region Privates

		/// <summary>
		/// Disposes each cached color under a lock on the dictionary, then empties it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DisposeCGColor<T>(Dictionary<T, CGColor> caches)
		{
			lock (caches) {
				foreach (var c in caches) {
					c.Value?.Dispose();
				}
				caches.Clear();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DisposeUIFont<T>(Dictionary<T, UIFont> caches)
		{
			lock (caches) {
				foreach (var c in caches) {
					c.Value?.Dispose();
				}
				caches.Clear();
			}
		}

		/// <summary>
		/// Looks up the font by the GeoFont hash code, which requires a non-null geoFont. Otherwise
		/// it creates the font from the requested family when that exact, case-sensitive name is
		/// installed, or from Helvetica at the same size.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private UIFont GetUIFont(GeoFont geoFont)
		{
			int fontHashCode = geoFont.GetHashCode();

			if (fontCache.ContainsKey(fontHashCode))
			{
				return fontCache[fontHashCode];
			}

			UIFont u = null;
			if (geoFont != null && UIFont.FamilyNames.Any(supportedFamilyName => supportedFamilyName.Equals(geoFont.FontFamily)))
			{
				u = UIFont.FromName(geoFont.FontFamily, (nfloat)geoFont.FontSize);
				fontCache[fontHashCode] = u;
			}
			else
			{
				u = UIFont.FromName(defaultFontFamily, (nfloat)geoFont.FontSize);
				fontCache[fontHashCode] = u;
			}

			return u;
		}

        /// <summary>
        /// Example: Height 512, top 100 and height 50 give 362, the bottom edge in Core Graphics
        /// space.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private float ReverseScreenY(float screenY, float concreteHeight)
        {
            return (float)Height - screenY - concreteHeight;
        }

        /// <summary>
        /// Disposes and forgets one level's layer, so the next draw at that level creates a fresh
        /// one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisposeImageByLevel(RenderingLevel drawingLevel)
        {
            if (renderingLevelCache.ContainsKey(drawingLevel))
            {
                renderingLevelCache[drawingLevel].Dispose();
                renderingLevelCache.Remove(drawingLevel);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static UIImage GetUIImageFromGeoImage(GeoImage image, ref bool isNewImage)
		{
			// A native UIImage is returned as is and isNewImage stays false.
			if (image.NativeImage != null && image.NativeImage is UIImage) {
				return (UIImage)image.NativeImage;
			} else {
				MemoryStream imageStream = new MemoryStream();
				image.Save(imageStream);
				// Rewinding is needed because Save leaves the position at the end, and the NSData
				// would read nothing from there.
				imageStream.Seek(0, SeekOrigin.Begin);
				var tempUIImage = UIImage.LoadFromData(NSData.FromStream(imageStream));
				isNewImage = true;

				return tempUIImage;
			}
		}

        /// <summary>
        /// Only Round maps to a round cap; every other mode becomes Square.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static CGLineCap GetLineCap(GeoLineCapMode drawingLineCap)
		{
			return drawingLineCap == GeoLineCapMode.Round ? CGLineCap.Round : CGLineCap.Square;
		}

        /// <summary>
        /// Splits only on "\r\n" and drops empty lines, drawing each line below the previous one.
        /// Each line is moved down by its measured height in the context's top-down coordinates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DrawStringWithMultiline(string content, UIFont font, CGPoint position)
		{
			nfloat x = position.X;
			nfloat y = position.Y;

			if (content != null) {
				foreach (var line in content.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(s => new NSString(s)).ToArray()) {
					try {
						var size = line.DrawString(new CGPoint(x, y), font);
						y += size.Height;
					} finally {
						line.Dispose();
					}
				}
			}
		}

        /// <summary>
        /// Solid brushes give their Color and hatch brushes their BackColor; any other brush throws
        /// NotSupportedException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CGColor GetCGColor(GeoBrush brush)
		{
			GeoColor color = null;

			if (brush is GeoSolidBrush) {
				color = ((GeoSolidBrush)brush).Color;
			} else if (brush is GeoHatchBrush) {
				color = ((GeoHatchBrush)brush).BackColor;
			} else {
				throw (new NotSupportedException("iOS only supports GeoSolidBrush currently."));
			}

			return GetCGColor(color);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CGColor GetCGColor(GeoColor color)
		{
			int hashCode = color.GetHashCode();

			if (!colorCache.ContainsKey(hashCode)) {
				// Channels are scaled from 0–255 to 0–1. Example: (255,128,0,255) becomes (1,
				// 0.502, 0, 1).
				colorCache[hashCode] = new CGColor(color.Red / 255f, color.Green / 255f, color.Blue / 255f, color.Alpha / 255f);
			}

			return colorCache[hashCode];
		}

        /// <summary>
        /// Inherit is treated as Bottom, which returns the main context with its antialias settings
        /// untouched. Other levels get a layer sized Width×Height and created against mainContext,
        /// so OpenCore must have run. The antialias settings are reapplied on every call to follow
        /// DrawingQuality.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CGContext GetDrawingLevelContext(RenderingLevel renderingLevel)
        {
            renderingLevel = renderingLevel == RenderingLevel.Inherit ? RenderingLevel.Bottom : renderingLevel;

            if (renderingLevel == RenderingLevel.Bottom)
            {
                return mainContext;
            }

            if (!renderingLevelCache.ContainsKey(renderingLevel))
            {
                renderingLevelCache[renderingLevel] = CGLayer.Create(mainContext, new CGSize(Width, Height));
            }

            var context = renderingLevelCache[renderingLevel].Context;

            if (DrawingQuality == DrawingQuality.HighQuality)
            {
                context.SetShouldAntialias(true);
                context.SetAllowsAntialiasing(true);
            }
            else
            {
                context.SetShouldAntialias(false);
                context.SetAllowsAntialiasing(false);
            }

            return context;
        }

		#endregion

		#endregion
	}
}
