using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Resources;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    public class GdiPlusRenderer : Renderer
    {
        private Graphics _graphics;
        private Dictionary<int, Pen> _penCaches;
        private Dictionary<int, System.Drawing.Brush> _brushCaches;
        private Dictionary<int, Font> _fontCaches;
        private Dictionary<RenderingLevel, Bitmap> _additionBitmaps;
        private Dictionary<RenderingLevel, Graphics> _additionGraphics;

        /// <summary>
        /// Initialize a new instance of the GdiPlusRenderer class.
        /// </summary>
        public GdiPlusRenderer()
            : this(null, null, GeoUnit.Unknown)
        { }

        /// <summary>
        /// Initialize a new instance of the GdiPlusRenderer class with the render target, render bound and render unit.
        /// </summary>
        /// <param name="renderTarget">The specified render target.</param>
        /// <param name="renderBound">The render bound.</param>
        /// <param name="renderUnit">The geoCoordinate unit of render bound.</param>
        public GdiPlusRenderer(object renderTarget, GeoBound renderBound, GeoUnit renderUnit)
            : base(renderTarget, renderBound, renderUnit)
        {
            _penCaches = new Dictionary<int, Pen>();
            _brushCaches = new Dictionary<int, System.Drawing.Brush>();
            _fontCaches = new Dictionary<int, Font>();
            _additionBitmaps = new Dictionary<RenderingLevel, Bitmap>();
            _additionGraphics = new Dictionary<RenderingLevel, Graphics>();
        }

        #region Protected Overriders

        protected override void OpenCore()
        {
            Bitmap bitmap = RenderTarget as Bitmap;
            if (bitmap != null)
            {
                Width = bitmap.Width;
                Height = bitmap.Height;
            }

            _graphics = GetRenderGraphics();
            if (Math.Abs(DotsPerInch - GeoCommonHelper.DotsPerInch) < 0.000001 && _graphics != null)
                DotsPerInch = _graphics.DpiX;
        }

        protected virtual Graphics GetRenderGraphics()
        {
            Graphics graphics = null;
            var bitmap = RenderTarget as Bitmap;
            if (bitmap != null)
            {
                graphics = Graphics.FromImage(bitmap);
            }
            else if (RenderTarget is GeoImage)
            {
                bitmap = ((GeoImage)RenderTarget).NativeImage as Bitmap;
                if (bitmap != null)
                    graphics = Graphics.FromImage(bitmap);
            }

            return graphics;
        }

        protected override void CloseCore()
        {
            _graphics?.Dispose();
            _graphics = null;
        }

        protected override void ClearCaches()
        {
            _penCaches.ForEach(penCache => penCache.Value.Dispose());
            _penCaches.Clear();
            _brushCaches.ForEach(brushCache => brushCache.Value.Dispose());
            _brushCaches.Clear();
            _fontCaches.ForEach(fontCache => fontCache.Value.Dispose());
            _fontCaches.Clear();
        }

        public override void Flush()
        {
            foreach (RenderingLevel renderLevel in Enum.GetValues(typeof(RenderingLevel)))
            {
                if (renderLevel == RenderingLevel.Inherit)
                {
                    continue;
                }

                if (_additionBitmaps.ContainsKey(renderLevel))
                {
                    _graphics.DrawImage(_additionBitmaps[renderLevel], new PointF(0, 0));
                    _additionBitmaps[renderLevel].Dispose();
                    _additionBitmaps.Remove(renderLevel);
                }

                if (_additionGraphics.ContainsKey(renderLevel))
                {
                    _additionGraphics[renderLevel].Dispose();
                    _additionGraphics.Remove(renderLevel);
                }
            }
        }

        public override void Clear(GeoColor color)
        {
            Color drawingColor = Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
            _graphics.Clear(drawingColor);
        }

        /// <summary>
        /// Draw the mark by the specified screen points, outline pen and draw offset.
        /// </summary>
        /// <param name="screenCoordinates">The specified screen points to outline the mark.</param>
        /// <param name="outlinePen">The specified pen to draw outline.</param>
        /// <param name="fillBrush">The specified brush to fill.</param>
        /// <param name="screenOffsetX">The offsetX from the normal screen coordinate.</param>
        /// <param name="screenOffsetY">The offsetY from the normal screen coordinate.</param>
        /// <param name="renderingLevel">The rendering level used to control overlays of marks.</param>
        protected override void DrawAreaCore(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen,
            GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            Graphics graphics = GetGraphics(renderingLevel);

            List<PointF[]> pointList = new List<PointF[]>();
            foreach (var screenCoordinationArray in screenCoordinates)
            {
                int previousX = int.MaxValue;
                int previousY = int.MaxValue;
                PointF[] points = screenCoordinationArray
                    .Where(point =>
                    {
                        bool isChanged = false;
                        while ((point.X < -1000000f || point.X > 1000000f ||
                                point.Y < -1000000f) || point.Y > 1000000f)
                        {
                            point.X = point.X / 2;
                            point.Y = point.Y / 2;
                        }
                        if (previousX != (int)point.X || previousY != (int)point.Y)
                        {
                            previousX = (int)point.X;
                            previousY = (int)point.Y;
                            isChanged = true;
                        }
                        return isChanged;
                    })
                    .Select(p => new PointF(p.X + screenOffsetX, p.Y + screenOffsetY)).ToArray();

                if (points.Length <= 2)
                {
                    continue;
                }

                pointList.Add(points);
            }

            int fillCount = pointList.Count;
            var brush = fillBrush != null ? ConvertBrush(fillBrush) : null;
            var pen = outlinePen != null ? ConvertPen(outlinePen) : null;
            if (fillCount == 1)
            {
                if (brush != null)
                {
                    graphics.FillPolygon(brush, pointList[0]);
                }

                if (pen != null && pen.Width > 0)
                {
                    graphics.DrawPolygon(pen, pointList[0]);
                }
                return;
            }

            if (fillCount == 0)
            {
                return;
            }

            GraphicsPath path = null;
            try
            {
                path = new GraphicsPath();
                path.FillMode = FillMode.Winding;
                foreach (PointF[] pointFs in pointList)
                    path.AddPolygon(pointFs);

                if (brush != null)
                {
                    graphics.FillPath(brush, path);
                }

                if (pen != null && pen.Width > 0)
                {
                    graphics.DrawPath(pen, path);
                }
            }
            finally
            {
                if (path != null)
                {
                    path.Dispose();
                }
            }
        }

        protected override void DrawEllipseCore(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight,
            GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            Graphics graphics = GetGraphics(renderingLevel);
            float drawOriginX = screenCenter.X - screenWidth * 0.5f + screenOffsetX;
            float drawOriginY = screenCenter.Y - screenHeight * 0.5f + screenOffsetY;
            var brush = fillBrush != null ? ConvertBrush(fillBrush) : null;
            var pen = outlinePen != null ? ConvertPen(outlinePen) : null;
            if (brush != null)
            {
                graphics.FillEllipse(brush, drawOriginX, drawOriginY, screenWidth, screenHeight);
            }

            if (pen != null && pen.Width > 0)
            {
                graphics.DrawEllipse(pen, drawOriginX, drawOriginY, screenWidth, screenHeight);
            }
        }

        protected override void DrawImageCore(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize,
            float angle, ScreenCoordinateF rotationOrigin, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            var graphics = GetGraphics(renderingLevel);
            Bitmap bitmap = (Bitmap)image.NativeImage;
            if (bitmap == null)
                return;
            float drawOriginX = screenPoint.X + screenOffsetX;
            float drawOriginY = screenPoint.Y + screenOffsetY;

            bitmap.SetResolution((float)DotsPerInch, (float)DotsPerInch);
            var sourceRectangle = new RectangleF(0, 0, bitmap.Width, bitmap.Height);
            if (angle == 0)
            {
                var destRectangle = new RectangleF(drawOriginX, drawOriginY, (float)imageSize.Width, (float)imageSize.Height);
                if (bitmap != null)
                {
                    graphics.DrawImage(bitmap, destRectangle, sourceRectangle, GraphicsUnit.Pixel);
                }
            }
            else
            {
                double angleInRadian = angle * Math.PI / 180;
                double beta = Math.PI - Math.Atan(imageSize.Height / imageSize.Width);
                double diagonal = Math.Sqrt(imageSize.Width * imageSize.Width + imageSize.Height * imageSize.Height) * 0.5;
                double offsetInX = beta + angleInRadian;
                double gapXToCenter = diagonal * Math.Cos(offsetInX);
                double gapYToCenter = diagonal * Math.Sin(offsetInX);
                drawOriginX = drawOriginX + (float)(gapXToCenter + imageSize.Width * 0.5);
                drawOriginY = drawOriginY + (float)(imageSize.Height * 0.5 - gapYToCenter);

                var destRectangle = new RectangleF(0, 0, (float)imageSize.Width, (float)imageSize.Height);
                if (bitmap != null)
                {
                    graphics.TranslateTransform(drawOriginX, drawOriginY);
                    graphics.RotateTransform(-angle);
                    graphics.DrawImage(bitmap, destRectangle, sourceRectangle, GraphicsUnit.Pixel);
                    graphics.RotateTransform(angle);
                    graphics.TranslateTransform(-drawOriginX, -drawOriginY);
                }
            }
        }

        /// <summary>
        /// Draw the text by the specified screen points, outline pen and draw offset.
        /// </summary>
        /// <param name="screenPath">The specified screen points to outline the text.</param>
        /// <param name="text">The specified text.</param>
        /// <param name="outlinePen">The specified pen to draw outline.</param>
        /// <param name="fillBrush">Te specified brush to fill text.</param>
        /// <param name="font">The specified font of text.</param>
        /// <param name="angle">The rotate angle of the text.</param>
        /// <param name="screenOffsetX">The offsetX from the normal screen coordinate.</param>
        /// <param name="screenOffsetY">The offsetY from the normal screen coordinate.</param>
        /// <param name="renderingLevel">The rendering level used to control overlays of marks.</param>
        protected override void DrawTextCore(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen,
            GeoBrush fillBrush, GeoFont font, float angle, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            var graphics = GetGraphics(renderingLevel);
            Font gdiFont = ConvertFont(font);

            SizeF sizef = graphics.MeasureString(text, gdiFont);
            double width = sizef.Width;
            double height = sizef.Height;
            double offsetAngle = 0;
            double offsetX = 0;
            double offsetY = 0;
            if (angle != 0)
            {
                double x = -width * 0.5;
                double y = height * 0.5;
                double rUnSize = Math.Sqrt(width * width + height * height) * 0.5;
                offsetAngle = angle * Math.PI / 180;
                double offsetOriginAngle = offsetAngle - Math.Atan(height / width) + Math.PI;
                offsetX = rUnSize * Math.Cos(offsetOriginAngle) - x;
                offsetY = -(rUnSize * Math.Sin(offsetOriginAngle) - y);
            }

            var brush = fillBrush != null ? ConvertBrush(fillBrush) : null;
            var pen = outlinePen != null ? ConvertPen(outlinePen) : null;
            if (pen == null && brush == null)
                return;
            foreach (ScreenCoordinateF singleScreenPoint in screenPath)
            {
                ScreenCoordinateF drawOrigin = new ScreenCoordinateF((float)(singleScreenPoint.X - width * 0.5),
                    (float)(singleScreenPoint.Y - height * 0.5));
                if (angle == 0)
                {
                    float offsetDrawOriginX = screenOffsetX*(float)(DotsPerInch/GeoCommonHelper.DotsPerInch);
                    float offsetDrawOriginY = screenOffsetY*(float)(DotsPerInch/GeoCommonHelper.DotsPerInch);
                    DrawString(graphics, text, gdiFont, brush, pen,
                        new PointF(drawOrigin.X + offsetDrawOriginX, drawOrigin.Y + offsetDrawOriginY), width, height);
                }
                else
                {
                    float x = (float)(drawOrigin.X + screenOffsetX + offsetX);
                    float y = (float)(drawOrigin.Y + screenOffsetY + offsetY);
                    graphics.TranslateTransform(x, y);
                    graphics.RotateTransform(-angle);
                    DrawString(graphics, text, gdiFont, brush, pen, new PointF(0, 0), width, height);
                    graphics.RotateTransform(angle);
                    graphics.TranslateTransform(-x, -y);
                }
            }
        }

        protected override void DrawLineCore(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen,
            float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            Graphics graphics = GetGraphics(renderingLevel);
            int previousX = int.MaxValue;
            int previousY = int.MaxValue;
            var pointFs = new List<PointF>();
            screenCoordinates.ForEach(point =>
            {
                if (previousX != (int)point.X || previousY != (int)point.Y)
                {
                    previousX = (int)point.X;
                    previousY = (int)point.Y;
                    pointFs.Add(new PointF(point.X + screenOffsetX, point.Y + screenOffsetY));
                }
            });
            if (pointFs.Count == 1)
                pointFs.Add(new PointF(pointFs[0].X + 0.1f, pointFs[0].Y));
            if (pointFs.Count > 1)
            {
                var pen = ConvertPen(outlinePen);
                if (pen != null)
                    graphics.DrawLines(pen, pointFs.ToArray());
            }
        }

        protected override ScreenBoundF MeasureTextCore(string text, GeoFont font)
        {
            SizeF sizef = new SizeF(0, 0);
            if (font != null)
                sizef = _graphics.MeasureString(text, ConvertFont(font));
            return new ScreenBoundF(0, 0, sizef.Width, sizef.Height);
        }

        protected override void UpdateDrawingQuality(DrawingQuality drawingQuality)
        {
            if (_graphics == null)
                return;
            switch (drawingQuality)
            {
                case DrawingQuality.Inherit:
                    _graphics.CompositingQuality = CompositingQuality.Default;
                    _graphics.SmoothingMode = SmoothingMode.Default;
                    _graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                    _graphics.InterpolationMode = InterpolationMode.Default;
                    break;
                case DrawingQuality.HighQuality:
                    _graphics.CompositingQuality = CompositingQuality.HighQuality;
                    _graphics.SmoothingMode = SmoothingMode.HighQuality;
                    _graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                    _graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    break;
                case DrawingQuality.HighSpeed:
                    _graphics.CompositingQuality = CompositingQuality.HighSpeed;
                    _graphics.SmoothingMode = SmoothingMode.HighSpeed;
                    _graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;
                    _graphics.InterpolationMode = InterpolationMode.Low;
                    break;
                case DrawingQuality.HighQualityForLabel:
                    _graphics.CompositingQuality = CompositingQuality.Default;
                    _graphics.SmoothingMode = SmoothingMode.HighQuality;
                    _graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                    _graphics.InterpolationMode = InterpolationMode.Default;
                    break;
            }
        }

        protected override RenderingLevel GetCurrentTopmostRenderingLevel()
        {
            return _additionGraphics.Keys.OrderByDescending(k => k).FirstOrDefault();
        }
        #endregion

        #region Helpers

        #region Graphics
        private Graphics GetGraphics(RenderingLevel renderingLevel)
        {
            if (_graphics == null)
            {
                return null;
            }

            Graphics graphics = null;
            RenderingLevel realRenderingLevel = renderingLevel == RenderingLevel.Inherit
                ? RenderingLevel.Bottom
                : renderingLevel;
            if (realRenderingLevel == RenderingLevel.Bottom)
                return _graphics;

            if (_additionGraphics.ContainsKey(realRenderingLevel))
                graphics = _additionGraphics[realRenderingLevel];
            else
            {
                var bitmap = new Bitmap((int)Width, (int)Height);
                bitmap.SetResolution((float)DotsPerInch, (float)DotsPerInch);
                _additionBitmaps[realRenderingLevel] = bitmap;
                graphics = Graphics.FromImage(_additionBitmaps[realRenderingLevel]);
                _additionGraphics[realRenderingLevel] = graphics;
            }

            graphics.CompositingQuality = _graphics.CompositingQuality;
            graphics.SmoothingMode = _graphics.SmoothingMode;
            graphics.TextRenderingHint = _graphics.TextRenderingHint;
            graphics.InterpolationMode = _graphics.InterpolationMode;

            return graphics;
        }
        #endregion

        #region DrawString
        private void DrawString(Graphics graphics, string string1, Font font, System.Drawing.Brush surroundingBrush, Pen pen,
            PointF pt, double width, double height)
        {
            if (pen?.Brush == null || pen.Color.A == 0)
            {
                if (font.Size >= 0.0234376f && surroundingBrush != null)
                {
                    graphics.DrawString(string1, font, surroundingBrush, pt, StringFormat.GenericDefault);
                }
            }
            else
            {
                GraphicsPath path = null;
                try
                {
                    path = new GraphicsPath();
                    float emSize = (float)(font.Size * DotsPerInch / GeoCommonHelper.DotsPerInch);
                    path.AddString(string1, font.FontFamily, (int)font.Style, emSize * 1.3f, pt, StringFormat.GenericDefault);
                    if (pen != null)
                        graphics.DrawPath(pen, path);
                    if (surroundingBrush != null)
                        graphics.FillPath(surroundingBrush, path);
                }
                finally
                {
                    path?.Dispose();
                }
            }
        }
        #endregion

        #region Cache & Converter
        private Font ConvertFont(GeoFont geoFont)
        {
            if (geoFont == null)
                return null;
            var hnc = geoFont.GetHashCode();
            if (!_fontCaches.ContainsKey(hnc))
                _fontCaches[hnc] = GdiPlusConvertHelper.Convert(geoFont);
            return _fontCaches[hnc];
        }
        private Pen ConvertPen(GeoPen geoPen)
        {
            if (geoPen == null)
                return null;
            var hnc = geoPen.GetHashCode();
            if (!_penCaches.ContainsKey(hnc))
                _penCaches[hnc] = GdiPlusConvertHelper.Convert(geoPen);
            return _penCaches[hnc];
        }
        private System.Drawing.Brush ConvertBrush(GeoBrush geoBrush)
        {
            if (geoBrush == null)
                return null;
            var hnc = geoBrush.GetHashCode();
            if (!_brushCaches.ContainsKey(hnc))
                _brushCaches[hnc] = GdiPlusConvertHelper.Convert(geoBrush);
            return _brushCaches[hnc];
        }
        #endregion
        #endregion
    }
}
