/*
 * Renderer is the abstract base for drawing map geometry, images and text onto a render target.
 * The static Open factory builds a GdiPlusRenderer for bitmap targets; direct use goes through the
 * instance Open, which sets the pixel size, map-units-per-pixel resolutions and scale from the
 * target and bound. Public Draw methods take world geometries or screen coordinates. They convert
 * world coordinates with those resolutions, call Open lazily, and pass the work to the abstract
 * Core methods that a derived class supplies. Close (and Dispose) draws a license watermark,
 * flushes, lets the subclass release its resources, and resets the per-target state so the
 * renderer can be reopened.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    public abstract class Renderer : IDisposable
    {
        /// <summary>
        /// Starts at 0; the constructor assigns it through the DotsPerInch setter, which also
        /// derives the enlarge ratio.
        /// </summary>
        private double dotsPerInch;
        private double dotsPerInchEnlargeRatio;
        private DrawingQuality drawingQuality;
        /// <summary>
        /// Set only at the very end of a successful Open and cleared last in Close, so a failing
        /// OpenCore leaves the renderer unopened and draw calls made during Close do not reopen it.
        /// </summary>
        private bool isOpened;

        public double DotsPerInch
        {
            get { return dotsPerInch; }
            protected set
            {
                // Changes smaller than 1e-06 are ignored, which also leaves the enlarge ratio
                // untouched.
                if (Math.Abs(dotsPerInch - value) < 1e-06)
                {
                    return;
                }

                dotsPerInch = value;
                // The ratio is relative to 96, so 192 DPI gives 2 and 144 DPI gives 1.5.
                dotsPerInchEnlargeRatio = dotsPerInch / 96d;
            }
        }

        public double DotsPerInchEnlargeRatio
        {
            get { return dotsPerInchEnlargeRatio; }
        }

        public virtual object RenderTarget { get; protected set; }

        /// <summary>
        /// 渲染区域
        /// </summary>
        public GeoBound RenderBound { get; protected set; }

        public GeoUnit RenderUnit { get; protected set; }

        public DrawingQuality DrawingQuality
        {
            get { return drawingQuality; }
            set
            {
                // UpdateDrawingQuality runs only on an actual change; Open also calls it directly
                // so the starting value reaches the subclass.
                if (drawingQuality != value)
                {
                    drawingQuality = value;
                    UpdateDrawingQuality(drawingQuality);
                }
            }
        }

        /// <summary>
        /// 水平分辨率
        /// </summary>
        public double ResolutionX { get; protected set; }

        /// <summary>
        /// 垂直分辨率
        /// </summary>
        public double ResolutionY { get; protected set; }

        public double RenderScale { get; protected set; }

        public double Width { get; protected set; }

        public double Height { get; protected set; }

        public Dictionary<GeoPolygon, string> LabelsInAllLayers { get; }

        public Exception Error { get; protected set; }

        /// <summary>
        /// Only a Bitmap, or a GeoImage wrapping one, gets a renderer; any other target returns
        /// null rather than throwing. The returned renderer is already open.
        /// </summary>
        public static Renderer Open(object renderTarget, GeoBound renderBound, GeoUnit renderUnit)
        {
            Renderer renderer = null;

            var image = renderTarget as GeoImage;
            // Because && binds tighter than ||, a GeoImage qualifies only when its NativeImage is
            // a Bitmap.
            if (renderTarget is System.Drawing.Bitmap || image != null && image.NativeImage is System.Drawing.Bitmap)
            {
                var r = new GdiPlusRenderer(renderTarget, renderBound, renderUnit);
                r.Open();
                renderer = r;
            }

            return renderer;
        }

        public static Renderer Open(GeoImage renderTarget, GeoUnit renderUnit)
        {
            // Uses the image's own Bound as the render bound.
            return Open(renderTarget, renderTarget.Bound, renderUnit);
        }

        public static Renderer Open(GeoImage renderTarget, GeoBound renderBound, GeoUnit renderUnit)
        {
            // The cast to object picks the general overload instead of calling this one again.
            return Open((object)renderTarget, renderBound, renderUnit);
        }

        /// <summary>
        /// Leaves RenderTarget null, so a derived class using this constructor must assign
        /// RenderTarget before Open, which checks it for null.
        /// </summary>
        protected Renderer()
            : this(null, null, GeoUnit.Unknown)
        {
        }

        protected Renderer(object renderTarget, GeoBound renderBound, GeoUnit renderUnit)
        {
            RenderTarget = renderTarget;
            RenderBound = renderBound;
            RenderUnit = renderUnit;

            // Goes through the property setter, so the enlarge ratio is computed here as well.
            DotsPerInch = GeoCommonHelper.DotsPerInch;

            LabelsInAllLayers = new Dictionary<GeoPolygon, string>();
        }

        public void Open()
        {
            if (isOpened)
            {
                return;
            }

            ValidationHelper.CheckLicense();

            ValidationHelper.CheckParamIsNotNull(RenderTarget, (nameof(RenderTarget)));
            // Error is reset only when the renderer actually opens, not on later calls that return
            // early.
            Error = null;

            var image = RenderTarget as GeoImage;
            if (image != null)
            {
                // The image is given the render bound, and its pixel size becomes the renderer's
                // Width and Height. For any other target Width and Height are not set here.
                image.Bound = RenderBound;
                GeoSize size = image.GetSize();
                Width = size.Width;
                Height = size.Height;
            }

            // With an unknown unit no bound is required. Resolutions, scale and the
            // drawing-quality update are skipped, leaving whatever values they already hold.
            if (RenderUnit == GeoUnit.Unknown)
            {
                OpenCore();
                isOpened = true;
                return;
            }

            ValidationHelper.CheckParamIsNotNull(RenderBound, (nameof(RenderBound)));

            // OpenCore runs before the resolutions are computed, so Width and Height are final by
            // then.
            OpenCore();

            // Map units per pixel: a bound 1000 units wide drawn into 500 pixels gives ResolutionX
            // = 2. A Width of 0 produces an infinite double rather than an exception.
            ResolutionX = RenderBound.Width / Width;
            ResolutionY = RenderBound.Height / Height;

            RenderScale = GeoCommonHelper.GetScale(RenderBound, new GeoSize(Width, Height), RenderUnit, DotsPerInch);

            UpdateDrawingQuality(DrawingQuality);

            isOpened = true;
        }

        protected virtual void OpenCore()
        {
        }

        public virtual void Clear(GeoColor color)
        {
            Clear(new GeoSolidBrush(color));
        }

        /// <summary>
        /// Fills the whole target by drawing one area that covers every pixel, with no outline pen
        /// and no offset.
        /// </summary>
        public virtual void Clear(GeoBrush brush)
        {
            // Width and Height are only reliable once Open has run, so it is called before they
            // are read.
            Open();
            var width = (float)Width;
            var height = (float)Height;

            // The ring is closed by repeating (0, 0) as its last point.
            var screenBoundary = new ScreenCoordinateF[]
            {
                new ScreenCoordinateF(0, 0),
                new ScreenCoordinateF(width, 0),
                new ScreenCoordinateF(width, height),
                new ScreenCoordinateF(0, height),
                new ScreenCoordinateF(0, 0)
            };

            DrawArea(new[] { screenBoundary }, null, brush, 0, 0);
        }

        /// <summary>
        /// Does nothing if the renderer is not open, so repeated Close or Dispose calls are
        /// harmless.
        /// </summary>
        public void Close()
        {
            if (!isOpened)
            {
                return;
            }

            if (RenderTarget != null)
            {
                var result = ValidationHelper.GetLicenseResult();
                // Drawn before Flush so the watermark ends up in the flushed output. The DrawText
                // call inside sees isOpened still true and does not reopen.
                DrawWatermark(LicenseHelper.GetWaterMark(result.Status));
            }

            Flush();

            CloseCore();

            ClearCaches();

            // Per-target state is reset so Open can be used again with new values; Width, Height
            // and DrawingQuality keep their last values.
            RenderTarget = null;
            RenderBound = null;
            RenderUnit = GeoUnit.Unknown;

            ResolutionX = 1;
            ResolutionY = 1;

            RenderScale = 0;

            Error = null;

            isOpened = false;
        }

        protected virtual void CloseCore()
        {
        }

        public virtual void Flush()
        {
        }

        /// <summary>
        /// The finalizer calls only Dispose(false); Close, which draws and flushes, runs only
        /// through the public Dispose.
        /// </summary>
        ~Renderer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Close comes first so output is flushed before derived resources are released in
            // Dispose(true).
            Close();

            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected abstract void DrawLineCore(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen,
            float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel);

        protected abstract void DrawEllipseCore(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight,
            GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel);

        protected abstract void DrawAreaCore(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen,
            GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel);

        protected abstract void DrawImageCore(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize, float angle,
            ScreenCoordinateF rotationOrigin, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel);

        protected abstract void DrawTextCore(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen,
            GeoBrush fillBrush, GeoFont font, float angle, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel);

        protected abstract ScreenBoundF MeasureTextCore(string text, GeoFont font);

        protected virtual void UpdateDrawingQuality(DrawingQuality drawingQuality)
        {
        }

        /// <summary>
        /// The watermark is drawn at this level; derived renderers can return a different top
        /// level.
        /// </summary>
        protected virtual RenderingLevel GetCurrentTopmostRenderingLevel()
        {
            return RenderingLevel.Top;
        }

        protected virtual void ClearCaches()
        {
        }

        public void DrawLine(Geometry geometry, GeoPen outlinePen, float screenOffsetX = 0, float screenOffsetY = 0,
            RenderingLevel renderingLevel = RenderingLevel.Inherit)
        {
            ValidationHelper.CheckGeometryIsLinear(geometry, nameof(geometry));

            // Multi-lines are split into single lines, each converted and drawn on its own.
            if (geometry.WellKnownType == WellKnownType.MultiLineString)
            {
                var multiLine = (GeoMultiLine)geometry;
                foreach (var lineString in multiLine.Lines)
                {
                    DrawLineString(lineString, outlinePen, screenOffsetX, screenOffsetY, renderingLevel);
                }
                return;
            }

            if (geometry.WellKnownType == WellKnownType.LineString)
            {
                DrawLineString((GeoLine)geometry, outlinePen, screenOffsetX, screenOffsetY, renderingLevel);
                return;
            }

            // Only line and multi-line members of a collection are drawn, by recursing into this
            // method. Other geometry types are skipped, as is any top-level geometry that matches
            // none of these branches.
            if (geometry.WellKnownType == WellKnownType.GeometryCollection)
            {
                var geometryCollection = (GeometryCollection)geometry;

                foreach (var geo in geometryCollection.Geometries)
                {
                    if (geo.WellKnownType == WellKnownType.LineString || geo.WellKnownType == WellKnownType.MultiLineString)
                    {
                        DrawLine(geo, outlinePen, screenOffsetX, screenOffsetY, renderingLevel);
                    }
                }
            }
        }

        public void DrawLine(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen)
        {
            DrawLine(screenCoordinates, outlinePen, 0, 0);
        }

        public void DrawLine(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen, float screenOffsetX, float screenOffsetY)
        {
            DrawLine(screenCoordinates, outlinePen, screenOffsetX, screenOffsetY, RenderingLevel.Inherit);
        }

        public void DrawLine(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen,
            float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            // Each screen-coordinate draw entry point opens the renderer on first use before
            // calling the subclass.
            Open();

            DrawLineCore(screenCoordinates, outlinePen, screenOffsetX, screenOffsetY, renderingLevel);
        }

        public void DrawEllipse(GeoPoint worldCenter, float screenWidth, float screenHeight,
            GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX = 0, float screenOffsetY = 0)
        {
            // The check runs before the conversion, which reads RenderBound and the resolutions
            // that Open sets.
            ValidationHelper.CheckIsRendererInDrawing(this);

            ScreenCoordinateF screenCenter = GeoConversion.ConvertToScreenCoordinate(worldCenter.X, worldCenter.Y, RenderBound, ResolutionX, ResolutionY);

            DrawEllipse(screenCenter, screenWidth, screenHeight, outlinePen, fillBrush, screenOffsetX, screenOffsetY);
        }

        public void DrawEllipse(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight,
            GeoPen outlinePen, GeoBrush fillBrush)
        {
            DrawEllipse(screenCenter, screenWidth, screenHeight, outlinePen, fillBrush, 0, 0);
        }

        public void DrawEllipse(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight,
            GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY)
        {
            DrawEllipse(screenCenter, screenWidth, screenHeight, outlinePen, fillBrush, screenOffsetX, screenOffsetY,
                RenderingLevel.Inherit);
        }

        public void DrawEllipse(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight, GeoPen outlinePen,
            GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            Open();

            DrawEllipseCore(screenCenter, screenWidth, screenHeight, outlinePen, fillBrush, screenOffsetX, screenOffsetY,
                renderingLevel);
        }

        public void DrawArea(Geometry geometry, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX = 0, float screenOffsetY = 0,
            RenderingLevel renderingLevel = RenderingLevel.Inherit)
        {
            // Polygons are drawn through ToPolygons, multi-polygons one polygon at a time, and
            // collections by recursing into their polygon and multi-polygon members only.
            ValidationHelper.CheckGeometryIsAreaBase(geometry, (nameof(geometry)));

            if (geometry.WellKnownType == WellKnownType.Polygon)
            {
                ((GeoAreaBase)geometry).ToPolygons().ForEach(polygon =>
                    DrawPolygon(polygon, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel));
                return;
            }

            if (geometry.WellKnownType == WellKnownType.MultiPolygon)
            {
                var multiPolygon = (GeoMultiPolygon)geometry;

                foreach (var polygon in multiPolygon.Polygons)
                {
                    DrawPolygon(polygon, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel);
                }
                return;
            }

            if (geometry.WellKnownType == WellKnownType.GeometryCollection)
            {
                var geometryCollection = (GeometryCollection)geometry;
                foreach (var geo in geometryCollection.Geometries)
                {
                    if (geo.WellKnownType == WellKnownType.Polygon || geo.WellKnownType == WellKnownType.MultiPolygon)
                    {
                        DrawArea(geo, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel);
                    }
                }
            }
        }

        public void DrawArea(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen, GeoBrush fillBrush)
        {
            DrawArea(screenCoordinates, outlinePen, fillBrush, 0, 0);
        }

        public void DrawArea(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen, GeoBrush fillBrush,
            float screenOffsetX, float screenOffsetY)
        {
            DrawArea(screenCoordinates, outlinePen, fillBrush, screenOffsetX, screenOffsetY, RenderingLevel.Inherit);
        }

        public void DrawArea(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen, GeoBrush fillBrush,
            float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            Open();

            DrawAreaCore(screenCoordinates, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel);
        }

        public void DrawImage(GeoImage image, GeoPoint worldPoint)
        {
            // With no size given, the image is drawn at its own size from GetSize.
            DrawImage(image, worldPoint, image.GetSize());
        }

        public void DrawImage(GeoImage image, GeoPoint worldPoint, GeoSize imageSize)
        {
            DrawImage(image, worldPoint, imageSize, 0, new ScreenCoordinateF(0, 0), 0, 0);
        }

        public void DrawImage(GeoImage image, GeoPoint worldPoint, GeoSize imageSize, float angle, ScreenCoordinateF rotationOrigin,
            float screenOffsetX = 0, float screenOffsetY = 0)
        {
            // As for ellipses, the check comes before the world-to-screen conversion that depends
            // on the opened bound and resolutions.
            ValidationHelper.CheckIsRendererInDrawing(this);

            ScreenCoordinateF screenPoint = GeoConversion.ConvertToScreenCoordinate(worldPoint.X, worldPoint.Y, RenderBound, ResolutionX, ResolutionY);

            DrawImage(image, screenPoint, imageSize, angle, rotationOrigin, screenOffsetX, screenOffsetY);
        }

        public void DrawImage(GeoImage image)
        {
            DrawImage(image, new ScreenCoordinateF(0, 0));
        }

        public void DrawImage(GeoImage image, ScreenCoordinateF screenPoint)
        {
            DrawImage(image, screenPoint, image.GetSize());
        }

        public void DrawImage(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize)
        {
            DrawImage(image, screenPoint, imageSize, 0, new ScreenCoordinateF(0, 0));
        }

        public void DrawImage(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize, float angle,
            ScreenCoordinateF rotationOrigin)
        {
            DrawImage(image, screenPoint, imageSize, angle, rotationOrigin, 0, 0);
        }

        public void DrawImage(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize, float angle,
            ScreenCoordinateF rotationOrigin, float screenOffsetX, float screenOffsetY)
        {
            DrawImage(image, screenPoint, imageSize, angle, rotationOrigin, screenOffsetX, screenOffsetY, RenderingLevel.Inherit);
        }

        public void DrawImage(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize, float angle,
            ScreenCoordinateF rotationOrigin, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            // The image's error is copied onto the renderer, but drawing still goes ahead.
            if (image.Error != null)
            {
                Error = image.Error;
            }

            Open();

            DrawImageCore(image, screenPoint, imageSize, angle, rotationOrigin, screenOffsetX, screenOffsetY, renderingLevel);
        }

        public void DrawText(GeoPoint worldPoint, string text, GeoPen outlinePen, GeoBrush fillBrush, GeoFont font)
        {
            DrawText(worldPoint, text, outlinePen, fillBrush, font, 0, 0, 0, RenderingLevel.Inherit);
        }

        public void DrawText(GeoPoint worldPoint, string text, GeoPen outlinePen, GeoBrush fillBrush, GeoFont font, float angle,
            float screenOffsetX = 0, float screenOffsetY = 0, RenderingLevel renderingLevel = RenderingLevel.Inherit)
        {
            ValidationHelper.CheckIsRendererInDrawing(this);

            ScreenCoordinateF screenPoint = GeoConversion.ConvertToScreenCoordinate(worldPoint.X, worldPoint.Y, RenderBound, ResolutionX, ResolutionY);

            // A world point becomes a one-point screen path, so all text drawing uses the
            // path-based overload.
            DrawText(new[] { screenPoint }, text, outlinePen, fillBrush, font, angle, screenOffsetX, screenOffsetY,
                renderingLevel);
        }

        public void DrawText(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen, GeoBrush fillBrush,
            GeoFont font, float angle)
        {
            DrawText(screenPath, text, outlinePen, fillBrush, font, angle, 0, 0);
        }

        public void DrawText(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen, GeoBrush fillBrush,
            GeoFont font, float angle, float screenOffsetX, float screenOffsetY)
        {
            DrawText(screenPath, text, outlinePen, fillBrush, font, angle, screenOffsetX, screenOffsetY, RenderingLevel.Inherit);
        }

        public void DrawText(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen, GeoBrush fillBrush,
            GeoFont font, float angle, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            Open();

            DrawTextCore(screenPath, text, outlinePen, fillBrush, font, angle, screenOffsetX, screenOffsetY, renderingLevel);
        }

        /// <summary>
        /// Opens before measuring because the subclass may need the opened target to measure text.
        /// </summary>
        public ScreenBoundF MeasureText(string text, GeoFont font)
        {
            Open();

            return MeasureTextCore(text, font);
        }

        private void DrawWatermark(string watermark)
        {
            // A null or empty watermark from the license status means nothing is drawn.
            if (string.IsNullOrEmpty(watermark))
            {
                return;
            }

            // Assigning through the property calls UpdateDrawingQuality when the value changes,
            // and the new quality stays in place after Close.
            DrawingQuality = DrawingQuality.HighQualityForLabel;

            const int stepSize = 256;
            const int offset = stepSize / 2;

            // The target is tiled in 256-pixel cells, one point per cell: Width 600 gives xCount =
            // ceil(600 / 256) = 3.
            int xCount = (int)Math.Ceiling(Width / stepSize);
            int yCount = (int)Math.Ceiling(Height / stepSize);

            // When a side is shorter than one cell, every point uses its midpoint on that axis:
            // Width 200 gives firstX = 100.
            int firstX = Width < stepSize ? (int)Width / 2 : 0;
            int firstY = Height < stepSize ? (int)Height / 2 : 0;

            GeoFont font = new GeoFont("Arial", 9, GeoFontStyles.Italic);
            GeoSolidBrush brush = new GeoSolidBrush(GeoColor.FromRgba(GeoColors.Red, 50));

            var path = new List<ScreenCoordinateF>();
            for (int i = 0; i < xCount; i++)
            {
                for (int j = 0; j < yCount; j++)
                {
                    // Otherwise points sit at cell centres: i = 0, 1, 2 gives x = 128, 384, 640.
                    int x = firstX == 0 ? (i * stepSize + offset) : firstX;
                    int y = firstY == 0 ? (j * stepSize + offset) : firstY;

                    ScreenCoordinateF coord = new ScreenCoordinateF(x, y);
                    path.Add(coord);
                }
            }

            // All the points go to DrawText as a single path, with no outline, a semi-transparent
            // red fill and an angle of 25, at the topmost rendering level.
            DrawText(path, watermark, null, brush, font, 25, 0, 0, GetCurrentTopmostRenderingLevel());
        }

        /// <summary>
        /// Builds the ring list for DrawArea with the outer ring first and then each inner ring in
        /// order.
        /// </summary>
        private void DrawPolygon(GeoPolygon polygon, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            var screenPolygon = new Collection<ScreenCoordinateF[]>();
            ScreenCoordinateF[] screenOuterRing = ConvertToscreenCoordinates(polygon.OuterRing.Coordinates).ToArray();
            screenPolygon.Add(screenOuterRing);

            polygon.InnerRings.ForEach(r =>
            {
                ScreenCoordinateF[] screenInnerRing = ConvertToscreenCoordinates(r.Coordinates).ToArray();
                screenPolygon.Add(screenInnerRing);
            });

            DrawArea(screenPolygon, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel);
        }

        private void DrawLineString(GeoLine lineString, GeoPen outlinePen, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            // The coordinates are converted eagerly into a collection before the line is drawn.
            IEnumerable<ScreenCoordinateF> screenCoords = ConvertToscreenCoordinates(lineString.Coordinates);

            DrawLine(screenCoords, outlinePen, screenOffsetX, screenOffsetY, renderingLevel);
        }

        /// <summary>
        /// Calls Open first because the conversion reads RenderBound and ResolutionX/Y, which are
        /// only set when the renderer opens.
        /// </summary>
        private Collection<ScreenCoordinateF> ConvertToscreenCoordinates(IEnumerable<GeoCoordinate> coordinates)
        {
            Open();
            var screenCoordinates = new Collection<ScreenCoordinateF>();

            foreach (var worldCoord in coordinates)
            {
                // Each world coordinate is mapped with the render bound and the
                // map-units-per-pixel resolutions from Open.
                ScreenCoordinateF scrrenCoord = GeoConversion.ConvertToScreenCoordinate(worldCoord.X, worldCoord.Y, RenderBound, ResolutionX, ResolutionY);
                screenCoordinates.Add(scrrenCoord);
            }

            return screenCoordinates;
        }
    }
}
