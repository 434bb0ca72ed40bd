/*
 * Draws map features for the MapKit Renderer base onto a WPF RenderTargetBitmap. Each draw call
 * goes through getDrawingContext to a DrawingVisual kept per rendering level, so drawing only
 * records into that visual's open DrawingContext. Nothing reaches the bitmap until Flush closes
 * the contexts and renders the visuals in level order. Pens, brushes, typefaces and images are
 * converted from MapKit symbology by WpfRendererConversion on first use, cached by hash code, and
 * dropped when CloseCore runs. The bitmap must be set as RenderTarget before Flush, which renders
 * into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using Geometry = System.Windows.Media.Geometry;

namespace NorvoTix.MapKit.Wpf
{
    public class WpfRenderer : Renderer
    {
        /// <summary>
        /// Set by the RenderTarget setter and again in OpenCore; Width, Height and DotsPerInch are
        /// read from it, and Flush renders into it.
        /// </summary>
        private RenderTargetBitmap m_renderTargetBitmap;
        /// <summary>
        /// These four caches map a symbology object's GetHashCode to its converted WPF object; each
        /// is null until its getter first runs and is set back to null by dispose.
        /// </summary>
        private Dictionary<int, Pen> m_pens;
        private Dictionary<int, Brush> m_brushes;
        private Dictionary<int, Typeface> m_typefaces;
        private Dictionary<int, ImageSource> m_images;

        /// <summary>
        /// One visual per rendering level, created with its open context in getDrawingContext, then
        /// rendered and removed by Flush.
        /// </summary>
        private Dictionary<RenderingLevel, DrawingVisual> m_drawingVisuals;
        /// <summary>
        /// The open contexts of those visuals under the same keys; a context keeps collecting draw
        /// calls until Flush closes it.
        /// </summary>
        private Dictionary<RenderingLevel, DrawingContext> m_drawingContexts;

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WpfRenderer()
            : this(null, null, GeoUnit.Unknown)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WpfRenderer(object renderTarget, GeoBound renderBound, GeoUnit renderUnit)
            : base(renderTarget, renderBound, renderUnit)
        {
            // Created eagerly because getDrawingContext, Flush and GetCurrentTopmostRenderingLevel
            // use these without null checks.
            m_drawingVisuals = new Dictionary<RenderingLevel, DrawingVisual>();
            m_drawingContexts = new Dictionary<RenderingLevel, DrawingContext>();
        }

        #endregion

        #region Properties

        public override object RenderTarget
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return base.RenderTarget; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                base.RenderTarget = value;
                // Any target that is not a RenderTargetBitmap leaves the field null and keeps the
                // previous Width and Height.
                this.m_renderTargetBitmap = (value as RenderTargetBitmap);
                if (this.m_renderTargetBitmap != null)
                {
                    // BitmapSource Width and Height are in device-independent units, that is
                    // pixels scaled by 96 over the bitmap DPI, not pixel counts.
                    base.Width = (double)this.m_renderTargetBitmap.Width;
                    base.Height = (double)this.m_renderTargetBitmap.Height;
                }
            }
        }
        #endregion

        #region Protected methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OpenCore()
        {
            base.OpenCore();

            this.m_renderTargetBitmap = (this.RenderTarget as RenderTargetBitmap);
            if (this.m_renderTargetBitmap != null)
            {
                // Only the horizontal DPI is used; a non-bitmap target leaves DotsPerInch as the
                // base set it.
                base.DotsPerInch = this.m_renderTargetBitmap.DpiX;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void CloseCore()
        {
            base.CloseCore();

            // Only the conversion caches are dropped here; the per-level visuals and contexts are
            // emptied by Flush.
            dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override RenderingLevel GetCurrentTopmostRenderingLevel()
        {
            // This starts at Inherit, so the result is Inherit when no level has been drawn to yet.
            // It is also never lower than Inherit.
            RenderingLevel result = RenderingLevel.Inherit;
            this.m_drawingContexts.Keys.ForEach(k =>
                    {
                        if (result < k)
                        {
                            result = k;
                        }
                    });
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawEllipseCore(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            DrawingContext drawingContext = getDrawingContext(renderingLevel);

            float x = screenCenter.X + screenOffsetX;
            float y = screenCenter.Y + screenOffsetY;

            // EllipseGeometry takes radii, so width and height are halved: a 20 by 10 ellipse
            // centred at (50, 50) spans 40 to 60 across and 45 to 55 down.
            EllipseGeometry ellipse = new EllipseGeometry(new System.Windows.Point(x, y), screenWidth * 0.5, screenHeight * 0.5);

            // A null GeoBrush or GeoPen becomes a null WPF brush or pen, which DrawGeometry takes
            // as no fill or no outline.
            Brush wpfFillBrush = (fillBrush != null) ? getBrush(fillBrush) : null;
            Pen wpfOutlinePen = (outlinePen != null) ? getPen(outlinePen) : null;

            drawingContext.DrawGeometry(wpfFillBrush, wpfOutlinePen, ellipse);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawImageCore(GeoImage image, ScreenCoordinateF screenUpperLeftPoint, GeoSize imageSize, float angle, ScreenCoordinateF rotationOrigin, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            DrawingContext drawingContext = getDrawingContext(renderingLevel);
            ImageSource imageSource = getImage(image);

            // The rotation is pushed only for a non-zero angle, and the Pop below uses the same
            // test so the context's transform stack stays balanced.
            if (angle != 0)
            {
                RotateTransform rotation = new RotateTransform();
                rotation.CenterX = rotationOrigin.X;
                rotation.CenterY = rotationOrigin.Y;
                // WPF angles turn clockwise on a y-down screen, so negating makes a positive angle
                // turn counterclockwise; the centre is rotationOrigin without the screen offset.
                rotation.Angle = -angle;
                drawingContext.PushTransform(rotation);
            }
            drawingContext.DrawImage(imageSource, new Rect(screenUpperLeftPoint.X + screenOffsetX, screenUpperLeftPoint.Y + screenOffsetY, imageSize.Width, imageSize.Height));
            if (angle != 0)
            {
                drawingContext.Pop();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawTextCore(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen, GeoBrush fillBrush, GeoFont font, float angle, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            DrawingContext drawingContext = getDrawingContext(renderingLevel);

            // The text is measured once, scaled by DotsPerInchEnlargeRatio and centred on every
            // anchor point. At a ratio of one, a 40 by 12 label anchored at (100, 50) is drawn
            // from (80, 44).
            ScreenBoundF textSize = MeasureText(text, font);
            double textWidthHalf = textSize.Width * 0.5 * DotsPerInchEnlargeRatio;
            double textHeightHalf = textSize.Height * 0.5 * DotsPerInchEnlargeRatio;

            // Each point of screenPath gets its own copy of the label; an empty path draws
            // nothing.
            foreach (ScreenCoordinateF currentAnchorPoint in screenPath)
            {
                double x = currentAnchorPoint.X + screenOffsetX - textWidthHalf;
                double y = currentAnchorPoint.Y + screenOffsetY - textHeightHalf;

                if (angle != 0)
                {
                    RotateTransform rotation = new RotateTransform();
                    // The label turns around the anchor itself, without the offset, so an offset
                    // label swings around its anchor.
                    rotation.CenterX = currentAnchorPoint.X;
                    rotation.CenterY = currentAnchorPoint.Y;
                    rotation.Angle = -angle;
                    drawingContext.PushTransform(rotation);
                }

                Brush wpfFillBrush = getBrush(fillBrush);

                // The font size is scaled by the same ratio as the measured size, so the centring
                // above matches the drawn text.
                FormattedText ft = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, getTypeface(font), font.FontSize * DotsPerInchEnlargeRatio, wpfFillBrush);

                if (outlinePen != null)
                {
                    // The outline is stroked first from the glyph geometry at the same origin, so
                    // the filled text drawn next covers the inner half of the stroke.
                    Geometry textGeom = ft.BuildGeometry(new System.Windows.Point(x, y));
                    drawingContext.DrawGeometry(null, getPen(outlinePen), textGeom);
                }

                drawingContext.DrawText(ft, new System.Windows.Point(x, y));

                if (angle != 0)
                {
                    drawingContext.Pop();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawLineCore(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            DrawingContext drawingContext = getDrawingContext(renderingLevel);

            PointCollection screenPoints = new PointCollection();
            // Starting at MaxValue puts the first point far from the previous one, so it is always
            // kept.
            double lastX = double.MaxValue, lastY = double.MaxValue;
            int badPointcount = 0;
            foreach (ScreenCoordinateF currentPoint in screenCoordinates)
            {
                double x = currentPoint.X + screenOffsetX;
                double y = currentPoint.Y + screenOffsetY;

                if (lastX != x || lastY != y)
                {
                    // A point is kept only if it lies more than one unit from the last kept point
                    // in x or in y; for (10, 10), (10.5, 10.8), (12, 10) the middle point is
                    // dropped.
                    if (Math.Abs(x - lastX) > 1 || Math.Abs(y - lastY) > 1)
                    {
                        lastX = x;
                        lastY = y;

                        screenPoints.Add(new System.Windows.Point(x, y));
                    }
                    else
                    {
                        badPointcount++;
                    }
                }
            }

            // A line needs at least two kept points; otherwise nothing is drawn.
            if (screenPoints.Count > 1)
            {
                PathGeometry polyon = new PathGeometry();
                // One open figure: the first point becomes StartPoint and every later point adds a
                // straight segment.
                PathFigure polygonFigure = new PathFigure();
                int index = 0;
                foreach (System.Windows.Point currentPoint in screenPoints)
                {
                    if (index++ == 0)
                    {
                        polygonFigure.StartPoint = new System.Windows.Point(currentPoint.X, currentPoint.Y);
                    }
                    else
                    {
                        LineSegment lineSegment = new LineSegment();
                        lineSegment.Point = new System.Windows.Point(currentPoint.X, currentPoint.Y);
                        polygonFigure.Segments.Add(lineSegment);
                    }
                }

                polyon.Figures.Add(polygonFigure);

                Pen wpfOutlinePen = getPen(outlinePen);


                // getPen returns null only for a null GeoPen; with no fill either, the line is
                // then not drawn.
                if (wpfOutlinePen != null)
                {
                    drawingContext.DrawGeometry(null, wpfOutlinePen, polyon);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawAreaCore(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            DrawingContext drawingContext = getDrawingContext(renderingLevel);

            System.Collections.ObjectModel.Collection<ScreenCoordinateF[]> goodPoints = new System.Collections.ObjectModel.Collection<ScreenCoordinateF[]>();
            double lastX, lastY;
            foreach (ScreenCoordinateF[] currentPart in screenCoordinates)
            {
                ScreenCoordinateF[] screenPoints = new ScreenCoordinateF[currentPart.Length];
                // Reset for each part so the first point of every part is always kept.
                lastX = double.MaxValue;
                lastY = double.MaxValue;
                int badPointcount = 0;
                for (int i = 0; i < currentPart.Length; i++)
                {
                    ScreenCoordinateF currentPoint = currentPart[i];
                    double x = currentPoint.X + screenOffsetX;
                    double y = currentPoint.Y + screenOffsetY;

                    // Only exact repeats of the previous point are dropped here, and kept points
                    // are packed to the front with badPointcount as the shift: for (0,0), (0,0),
                    // (5,0), (5,5) the second is dropped and (5,0), (5,5) land at indexes 1 and 2.
                    if (lastX != x || lastY != y)
                    {
                        lastX = x;
                        lastY = y;

                        screenPoints[i - badPointcount] = new ScreenCoordinateF((float)x, (float)y);
                    }
                    else
                    {
                        badPointcount++;
                    }
                }

                // A part needs at least three remaining points to enclose an area; smaller parts
                // are dropped entirely, and the array is trimmed only when something was removed.
                if (screenPoints.Length - badPointcount > 2)
                {
                    if (badPointcount != 0)
                    {
                        Array.Resize(ref screenPoints, screenPoints.Length - badPointcount);
                    }
                    goodPoints.Add(screenPoints);
                }
            }

            // All parts become figures of one PathGeometry filled in one call; its default
            // even-odd fill rule makes a part lying inside another show as a hole.
            PathGeometry polyon = new PathGeometry();
            foreach (ScreenCoordinateF[] currentPart in goodPoints)
            {
                PathFigure polygonFigure = new PathFigure();

                if (currentPart.Length >= 1)
                {
                    polygonFigure.StartPoint = new System.Windows.Point(currentPart[0].X, currentPart[0].Y);
                }

                int pointIndex = 0;
                // prevPoint tracks the last point added to the figure, which the one-unit test
                // below compares against.
                ScreenCoordinateF prevPoint = currentPart[0];
                foreach (ScreenCoordinateF currentPoint in currentPart)
                {
                    if (pointIndex == 0)
                    {
                        pointIndex++;
                    }
                    else if (pointIndex == currentPart.Length - 1)
                    {
                        // The last point is always added, even when close to the previous one, so
                        // the figure ends at the part's real end point.
                        LineSegment lineSegment = new LineSegment();
                        lineSegment.Point = new System.Windows.Point(currentPoint.X, currentPoint.Y);
                        polygonFigure.Segments.Add(lineSegment);
                        prevPoint = currentPoint;
                        pointIndex++;
                    }
                    else
                    {
                        // Middle points within one unit of the last added point in both x and y
                        // are skipped, still advancing pointIndex so the last-point test stays in
                        // step.
                        if (Math.Abs(currentPoint.X - prevPoint.X) <= 1f && Math.Abs(currentPoint.Y - prevPoint.Y) <= 1f)
                        {
                            pointIndex++;

                            continue;
                        }

                        LineSegment lineSegment = new LineSegment();
                        lineSegment.Point = new System.Windows.Point(currentPoint.X, currentPoint.Y);
                        polygonFigure.Segments.Add(lineSegment);
                        prevPoint = currentPoint;
                        pointIndex++;
                    }
                }
                polyon.Figures.Add(polygonFigure);
            }

            Pen wpfOutlinePen = getPen(outlinePen);
            // Null pen or brush gives no outline or no fill for the whole area.
            Brush wpfFillBrush = getBrush(fillBrush);

            drawingContext.DrawGeometry(wpfFillBrush, wpfOutlinePen, polyon);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ScreenBoundF MeasureTextCore(string text, GeoFont font)
        
        {
            // Measured with the unscaled font size; DrawTextCore applies DotsPerInchEnlargeRatio
            // to the result.
            TextBlock tb = new TextBlock { Text = text, FontSize = font.FontSize, FontStyle = WpfRendererConversion.ConvertToFontStyle(font.FontStyles), FontWeight = WpfRendererConversion.ConvertToFontWeight(font.FontStyles), FontFamily = new FontFamily(font.FontFamily) };

            // Measuring against infinite space yields the text's natural single-line size.
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var w = (float)tb.DesiredSize.Width;
            var h = (float)tb.DesiredSize.Height;

            // The bound sits at the origin; callers use only its width and height.
            return new ScreenBoundF(0, 0, w, h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Flush()
        {
            // The levels are rendered in enum value order, so higher levels paint over lower ones.
            // Inherit is skipped because getDrawingContext stores it under Bottom.
            foreach (RenderingLevel r in Enum.GetValues(typeof(RenderingLevel)))
            {
                if (r == RenderingLevel.Inherit)
                {
                    continue;
                }
                // Levels not drawn to since the last flush have no entry and are skipped.
                if (!m_drawingContexts.ContainsKey(r) || !m_drawingVisuals.ContainsKey(r))
                {
                    continue;
                }
                
                // A DrawingVisual's content is committed only when its DrawingContext is closed,
                // so Close must come before Render.
                m_drawingContexts[r].Close();
                // Each visual is composited over what the bitmap already holds, so content from
                // earlier flushes stays underneath.
                this.m_renderTargetBitmap.Render(this.m_drawingVisuals[r]);
            }

            // Emptied so the next draw call on any level opens a fresh visual, since closed
            // contexts cannot record again.
            m_drawingContexts.Clear();
            m_drawingVisuals.Clear();
        }
        #endregion

        #region Helper methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void dispose()
        {
            // Each cache is cleared and nulled, so its getter recreates it on next use.
            if (m_brushes != null)
            {
                m_brushes.Clear();
                m_brushes = null;
            }
            if (m_pens != null)
            {
                m_pens.Clear();
                m_pens = null;
            }
            if (m_typefaces != null)
            {
                m_typefaces.Clear();
                m_typefaces = null;
            }
            if (m_images != null)
            {
                m_images.Clear();
                m_images = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DrawingContext getDrawingContext(RenderingLevel renderingLevel)
        {
            DrawingContext result = null;
            // Inherit is folded into Bottom, so both share one visual.
            RenderingLevel _renderingLevel = (renderingLevel == RenderingLevel.Inherit) ? RenderingLevel.Bottom : renderingLevel;
            // An open context is reused, so all draws on one level between flushes build up in a
            // single visual.
            if (m_drawingContexts.ContainsKey(_renderingLevel))
            {
                return m_drawingContexts[_renderingLevel];
            }
            else
            {
                DrawingVisual drawingVisual = new DrawingVisual();
                m_drawingVisuals[_renderingLevel] = drawingVisual;
                // RenderOpen starts a new recording for the visual; it stays open in
                // m_drawingContexts until Flush.
                result = drawingVisual.RenderOpen();
                m_drawingContexts[_renderingLevel] = result;

                return result;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageSource getImage(GeoImage image)
        {
            if (m_images == null)
            {
                m_images = new Dictionary<int, ImageSource>();
            }
            // Keyed by hash code, so any two images with the same hash code share one converted
            // source.
            int key = image.GetHashCode();
            if (!m_images.ContainsKey(key))
            {
                MemoryStream ms = new MemoryStream();
                // Conversion runs only on a cache miss: the image is saved to a memory stream and
                // passed to ImageSourceHelper.GetImage.
                image.Save(ms);

                m_images[key] = (ImageSource)ImageSourceHelper.GetImage(ms);
            }

            return m_images[key];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Pen getPen(GeoPen geoPen)
        {
            // A null pen yields null, which the draw methods pass on to WPF as no outline.
            if (geoPen == null)
            {
                return null;
            }

            m_pens = m_pens ?? (m_pens = new Dictionary<int, Pen>());

            int key = geoPen.GetHashCode();
            if (m_pens.ContainsKey(key))
            {
                return m_pens[key];
            }

            // The assignment stores the converted pen and returns it in one step; later pens with
            // the same hash code reuse it.
            return m_pens[key] = WpfRendererConversion.ConvertTo(geoPen);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Brush getBrush(GeoBrush geoBrush)
        {
            // A null brush yields null, which the draw methods pass on to WPF as no fill.
            if (geoBrush == null)
            {
                return null;
            }

            int key = geoBrush.GetHashCode();
            m_brushes = m_brushes ?? (m_brushes = new Dictionary<int, Brush>());

            if (m_brushes.ContainsKey(key))
            {
                return m_brushes[key];
            }

            // Stored and returned in one step; any later brush with the same hash code gets this
            // brush.
            return m_brushes[key] = WpfRendererConversion.ConvertTo(geoBrush);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Typeface getTypeface(GeoFont geoFont)
        {
            if (geoFont == null)
            {
                return null;
            }

            int key = (geoFont.GetHashCode());

            m_typefaces = m_typefaces ?? (m_typefaces = new Dictionary<int, Typeface>());

            if (m_typefaces.ContainsKey(key))
            {
                return m_typefaces[key];
            }

            // Stored and returned in one step; any later font with the same hash code gets this
            // typeface.
            return m_typefaces[key] = WpfRendererConversion.ConvertTo(geoFont);
        }

        #endregion
    }
}
