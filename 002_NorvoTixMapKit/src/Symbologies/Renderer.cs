using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Specifies a rendering device for drawing that can render different to client.
    /// </summary>
    public abstract class Renderer : IDisposable
    {
        private double dotsPerInch;
        private DrawingQuality drawingQuality;

        /// <summary>
        /// Initializes a new renderer without render target.
        /// </summary>
        protected Renderer() : this(null, null, GeoUnit.Unknown)
        {
        }

        /// <summary>
        /// Initializes a new renderer for the render target, bound and unit.
        /// </summary>
        protected Renderer(object renderTarget, GeoBound renderBound, GeoUnit renderUnit)
        {
            RenderTarget = renderTarget;
            RenderBound = renderBound;
            RenderUnit = renderUnit;
            DotsPerInch = GeoCommonHelper.DotsPerInch;
        }

        #region Properties

        private bool IsOpen { get; set; }

        /// <summary>
        /// Gets the underlying system resource that is rendering to.
        /// Use this object to access native API or resource directly.
        /// </summary>
        public virtual object RenderTarget { get; protected set; }

        /// <summary>
        /// Gets the square bound on the ground for rendering.
        /// </summary>
        public GeoBound RenderBound { get; protected set; }

        /// <summary>
        /// Gets the ground unit for rendering.
        /// </summary>
        public GeoUnit RenderUnit { get; protected set; }

        /// <summary>
        /// Gets the dots per inch. 300 dpi is high, 96 dpi is low.
        /// </summary>
        public double DotsPerInch
        {
            get { return dotsPerInch; }
            protected set
            {
                // Changes smaller than 1e-6 are ignored, so the ratio is recalculated only when
                // the value really changes. Because the field starts at 0, setting it to 0 never
                // assigns the ratio, and the ratio stays 0.
                if (Math.Abs(dotsPerInch - value) < 1e-06) return;
                dotsPerInch = value;
                // 96 dpi is the base. For example, 192 dpi gives a ratio of 2 and 300 dpi gives
                // 3.125.
                DotsPerInchEnlargeRatio = dotsPerInch / 96d;
            }
        }

        /// <summary>
        /// Gets the dots per inch enlarge ratio for calculating renderer position.
        /// It usually has the value of dotsPerInch divided by 96.
        /// </summary>
        public double DotsPerInchEnlargeRatio { get; private set; }

        /// <summary>
        /// Gets or sets the quality mode of drawing.
        /// </summary>
        public DrawingQuality DrawingQuality
        {
            get { return drawingQuality; }
            set
            {
                // The derived renderer is notified only on an actual change. This is why Open
                // pushes the initial value explicitly.
                if (drawingQuality == value) return;
                drawingQuality = value;
                UpdateDrawingQuality(drawingQuality);
            }
        }

        /// <summary>
        /// Gets the ground resolution (ground meters per device patch) in horizontal direction. This value can be not one.
        /// </summary>
        public double ResolutionX { get; protected set; }

        /// <summary>
        /// Gets the ground resolution (ground meters per device patch) in vertical direction. This value can be not one.
        /// </summary>
        public double ResolutionY { get; protected set; }

        /// <summary>
        /// Gets the ground scale of map rendering. This value can be not one in most case and is not uesd as a general means of measurement in mapping.
        /// </summary>
        public double RenderScale { get; protected set; }

        /// <summary>
        /// Gets the width of the rendering target in device patch (pixel).
        /// </summary>
        public double Width { get; protected set; }

        /// <summary>
        /// Gets the height of the rendering target in device patch (pixel).
        /// </summary>
        public double Height { get; protected set; }

        /// <summary>
        /// Gets the all labels in current rendering layer.
        /// </summary>
        public Dictionary<GeoPolygon, string> LabelsInAllLayers { get; } = new Dictionary<GeoPolygon, string>();

        /// <summary>
        /// Gets the error message if rendering is tained by any editor. Null indicate all is ok.
        /// This property can be used to reveal error state without throwing exception. The only downside is the caller can forget check this property.
        /// </summary>
        public Exception Error { get; protected set; }

        #endregion Properties

        #region Method

        #region Core

        /// <summary>
        /// Opens the renderer to render to RenderTarget.
        /// </summary>
        public void Open()
        {
            // Open is idempotent. Every public draw and measure call runs it first, so drawing on
            // a renderer that was never opened opens it lazily. Once it is open, these calls
            // return here at once.
            if (IsOpen) return;

            // The access and target checks come before any state changes, so a failed Open leaves
            // IsOpen false and the other properties as they were.
            ValidationHelper.ValidateAccess();
            ValidationHelper.ValidateNotNull(RenderTarget, nameof(RenderTarget));

            // Error is reset only on a real open, not on the early return above. An error recorded
            // during drawing therefore survives until Close.
            Error = null;

            // For an image target, the image takes the render bound and the pixel size is read
            // from it. For other targets, Width and Height keep whatever value they already had.
            var gImage = RenderTarget as GeoImage;
            if (gImage != null)
            {
                gImage.Bound = RenderBound;
                var size = gImage.GetSize();
                Width = size.Width;
                Height = size.Height;
            }

            // Image or Path renderer do not need renderBound and renderUnit initialized
            if (RenderUnit == GeoUnit.Unknown)
            {
                OpenCore();
                IsOpen = true;
                return;
            }

            // Common renderer should have renderBound and renderUnit
            ValidationHelper.ValidateNotNull(RenderBound, nameof(RenderBound));

            // OpenCore runs before the resolution is computed, so any Width or Height that a
            // derived renderer sets in OpenCore is the one used below.
            OpenCore();

            // This gives ground units per pixel. For example, a bound 1000 wide on a 500 pixel
            // image gives a ResolutionX of 2. A Width of zero gives infinity rather than an
            // exception, because this is double division.
            ResolutionX = RenderBound.Width / Width;
            ResolutionY = RenderBound.Height / Height;
            RenderScale = GeoCommonHelper.GetScale(RenderBound, new GeoSize(Width, Height), RenderUnit, DotsPerInch);

            // This is called directly because the DrawingQuality setter skips the update when the
            // value does not change. Without this call, the default quality would never reach the
            // derived renderer.
            UpdateDrawingQuality(DrawingQuality);

            IsOpen = true;
        }

        /// <summary>
        /// Implements <see cref="Open()"/> method and put core code in it.
        /// </summary>
        protected virtual void OpenCore()
        {
        }

        /// <summary>
        /// Clears all graphics and fill the rectangle area with the color.
        /// </summary>
        public virtual void Clear(GeoColor color)
        {
            Clear(new GeoSolidBrush(color));
        }

        /// <summary>
        /// Clears all graphics and fill the rectangle area with the brush.
        /// </summary>
        public virtual void Clear(GeoBrush brush)
        {
            Open();
            // Width and Height are doubles and are narrowed to float here because screen
            // coordinates are float.
            var w = (float)Width;
            var h = (float)Height;
            // The first point is repeated at the end so the ring is closed. The rectangle covers
            // the whole target from the origin to (Width, Height).
            ScreenCoordinateF[] screenPolygon =
            {
                new ScreenCoordinateF(0, 0),
                new ScreenCoordinateF(w, 0),
                new ScreenCoordinateF(w, h),
                new ScreenCoordinateF(0, h),
                new ScreenCoordinateF(0, 0),
            };

            // Passing a null pen fills the area without an outline, so clearing paints only the
            // brush.
            DrawArea(new[] {screenPolygon}, null, brush, 0, 0);
        }

        /// <summary>
        /// Closes the renderer to render to RenderTarget.
        /// </summary>
        public void Close()
        {
            // Close on a renderer that is not open does nothing, so Dispose after Close is
            // harmless.
            if (!IsOpen) return;

            //用于图像渲染器输出水印
            if (RenderTarget != null)
            {
                // The watermark is drawn before Flush so that it is part of the flushed output.
                // Its DrawText call goes through Open, which returns early because IsOpen is still
                // true at this point.
                var lr = ValidationHelper. ValidateLicense();
                DrawinWatermark(LicenseHelper.GetLicenseWatermark(lr.Status));
            }

            // The order is flush, release, then drop caches. CloseCore must still see the target,
            // so the fields are reset only afterwards.
            Flush();
            CloseCore();
            ClearCaches();

            // After Close the renderer holds no target, and Open would fail its null check until a
            // derived class assigns a new RenderTarget.
            RenderTarget = null;
            RenderBound = null;
            RenderUnit = GeoUnit.Unknown;
            // Resolution is reset to 1 rather than 0, so a coordinate conversion after Close does
            // not divide by zero.
            ResolutionX = 1;
            ResolutionY = 1;
            RenderScale = 0;
            Error = null;

            IsOpen = false;
        }

        /// <summary>
        /// Implements <see cref="Close"/> method and put core code in it.
        /// </summary>
        protected virtual void CloseCore()
        {
        }

        /// <summary>
        /// Updates all graphics to RenderTarget immediately if there are any pending drawing operations in queue.
        /// </summary>
        public virtual void Flush()
        {
        }

        #endregion Core

        /// <summary>
        /// The finalizer frees only unmanaged resources and does not call Close, so a renderer that
        /// is never disposed neither flushes nor draws the watermark.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~Renderer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Performs tasks defined by code associated with disposing or extended by derived classes.
        /// </summary>
        public void Dispose()
        {
            // Close runs first, so pending output is flushed and the watermark is drawn while
            // resources still exist. Only then does Dispose(true) release them.
            Close();
            Dispose(true);
            // After an explicit dispose the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs tasks defined by code associated with disposing or extended by derived classes.
        /// </summary>
        /// <param name="disposing">True free managed and unmanaged resources. False free only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #region Render Setting

        /// <summary>
        /// Updates drawing quality by the value.
        /// </summary>
        protected virtual void UpdateDrawingQuality(DrawingQuality drawingQuality)
        {
        }

        /// <summary>
        /// Gets the current topmost rendering level at this moment.
        /// </summary>
        protected virtual RenderingLevel GetCurrentTopmostRenderingLevel()
        {
            return RenderingLevel.Top;
        }

        /// <summary>
        /// Clears all caches base on drawing attribute in draw class.
        /// </summary>
        protected virtual void ClearCaches()
        {
        }

        #endregion Render Setting

        #region Drawing

        /// <summary>
        /// Draws the outline of a line geometry and contained line geometry in geometry collection.
        /// </summary>
        public void DrawLine(Geometry geometry, GeoPen outlinePen, float screenOffsetX = 0, float screenOffsetY = 0, RenderingLevel renderingLevel = RenderingLevel.Inherit)
        {
            ValidationHelper.ValidateNotNull(geometry, nameof(geometry));

            // Geometry types other than lines, multi-lines and collections are silently ignored.
            if (geometry.WellKnownType == WellKnownType.MultiLineString)
            {
                var multiLine = (GeoMultiLine)geometry;
                foreach (var line in multiLine.Lines)
                    DrawLine(line, outlinePen, screenOffsetX, screenOffsetY, renderingLevel);
            }
            else if (geometry.WellKnownType == WellKnownType.LineString)
            {
                DrawLine((GeoLine)geometry, outlinePen, screenOffsetX, screenOffsetY, renderingLevel);
            }
            else if (geometry.WellKnownType == WellKnownType.GeometryCollection)
            {
                var geometryCollection = (GeometryCollection)geometry;
                foreach (var item in geometryCollection.Geometries)
                {
                    // Inside a collection, only line members are drawn. Polygons and points are
                    // skipped and do not raise an error.
                    if (item.WellKnownType == WellKnownType.LineString || item.WellKnownType == WellKnownType.MultiLineString)
                    {
                        DrawLine(item, outlinePen, screenOffsetX, screenOffsetY, renderingLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the outline of a curve.
        /// </summary>
        public void DrawLine(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen)
        {
            DrawLine(screenCoordinates, outlinePen, 0, 0);
        }

        /// <summary>
        /// Draws the outline of a curve.
        /// </summary>
        public void DrawLine(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen, float screenOffsetX, float screenOffsetY)
        {
            DrawLine(screenCoordinates, outlinePen, screenOffsetX, screenOffsetY, RenderingLevel.Inherit);
        }

        /// <summary>
        /// Draws the outline of a curve.
        /// </summary>
        public void DrawLine(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            Open();
            DrawLineCore(screenCoordinates, outlinePen, screenOffsetX, screenOffsetY, renderingLevel);
        }

        /// <summary>
        /// Implements <see cref="DrawLine(IEnumerable{ScreenCoordinateF},GeoPen,float,float,RenderingLevel)"/> method and put core code in it.
        /// </summary>
        protected abstract void DrawLineCore(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen outlinePen, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel);

        /// <summary>
        /// Draws the outline of an ellipse.
        /// </summary>
        public void DrawEllipse(GeoPoint worldCenter, float screenWidth, float screenHeight, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX = 0, float screenOffsetY = 0)
        {
            // Conversion from world to screen needs an opened renderer with a bound. The renderer
            // is validated before the centre is converted.
            ValidationHelper.IsValidRenderer(this);

            ScreenCoordinateF screenCenter = GeoConversion.ConvertToScreenCoordinate(worldCenter.X, worldCenter.Y, RenderBound, ResolutionX, ResolutionY);

            DrawEllipse(screenCenter, screenWidth, screenHeight, outlinePen, fillBrush, screenOffsetX, screenOffsetY);
        }

        /// <summary>
        /// Draws the outline of an ellipse.
        /// </summary>
        public void DrawEllipse(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight, GeoPen outlinePen, GeoBrush fillBrush)
        {
            DrawEllipse(screenCenter, screenWidth, screenHeight, outlinePen, fillBrush, 0, 0);
        }

        /// <summary>
        /// Draws the outline of an ellipse.
        /// </summary>
        public void DrawEllipse(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY)
        {
            DrawEllipse(screenCenter, screenWidth, screenHeight, outlinePen, fillBrush, screenOffsetX, screenOffsetY, RenderingLevel.Inherit);
        }

        /// <summary>
        /// Draws the outline of an ellipse.
        /// </summary>
        public void DrawEllipse(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            Open();
            DrawEllipseCore(screenCenter, screenWidth, screenHeight, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel);
        }

        /// <summary>
        /// Implements <see cref="DrawEllipse(ScreenCoordinateF,float,float,GeoPen,GeoBrush,float,float,RenderingLevel)"/> method and put core code in it.
        /// </summary>
        protected abstract void DrawEllipseCore(ScreenCoordinateF screenCenter, float screenWidth, float screenHeight, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel);

        /// <summary>
        /// Draws the geometry outline and fill the inside of area geometry and contained area geometry in geometry collection.
        /// </summary>
        public void DrawArea(Geometry geometry, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX = 0, float screenOffsetY = 0, RenderingLevel renderingLevel = RenderingLevel.Inherit)
        {
            ValidationHelper.ValidateNotNull(geometry, nameof(geometry));

            // Polygons go through ToPolygons, and each resulting piece is drawn separately through
            // the private overload.
            if (geometry.WellKnownType == WellKnownType.Polygon)
            {
                var polygon = (GeoPolygon)geometry;
                polygon.ToPolygons().ForEach((polygon2) => DrawArea(polygon2, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel));
            }
            else if (geometry.WellKnownType == WellKnownType.MultiPolygon)
            {
                var multiPolygon = (GeoMultiPolygon)geometry;
                foreach (var polygon1 in multiPolygon.Polygons)
                    DrawArea(polygon1, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel);
            }
            else if (geometry.WellKnownType == WellKnownType.GeometryCollection)
            {
                var geometryCollection = (GeometryCollection)geometry;
                foreach (var item in geometryCollection.Geometries)
                {
                    // Inside a collection, only area members are drawn.
                    if (item.WellKnownType == WellKnownType.Polygon || item.WellKnownType == WellKnownType.MultiPolygon)
                    {
                        DrawArea(item, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel);
                    }
                }
            }
        }

        private void DrawArea(GeoPolygon polygon, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            // The outer ring comes first, and the inner rings follow in their stored order.
            // DrawAreaCore receives the rings in this order.
            Collection<ScreenCoordinateF[]> screenPolygon = new Collection<ScreenCoordinateF[]>();

            ScreenCoordinateF[] screenRing = ConvertToScreenCoordinates(polygon.OuterRing.Coordinates).ToArray();
            screenPolygon.Add(screenRing);

            polygon.InnerRings.ForEach(r =>
            {
                ScreenCoordinateF[] screenCoordinates = ConvertToScreenCoordinates(r.Coordinates).ToArray();
                screenPolygon.Add(screenCoordinates);
            });
            DrawArea(screenPolygon, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel);
        }

        private void DrawLine(GeoLine line, GeoPen outlinePen, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            var screenCoordinates = ConvertToScreenCoordinates(line.Coordinates);
            DrawLine(screenCoordinates, outlinePen, screenOffsetX, screenOffsetY, renderingLevel);
        }

        /// <summary>
        /// Each coordinate is mapped with the current RenderBound and resolution, so this only
        /// gives correct positions after an Open with a known unit.
        /// </summary>
        private Collection<ScreenCoordinateF> ConvertToScreenCoordinates(IEnumerable<GeoCoordinate> coordinates)
        {
            Open();
            var screenCoordinates = new Collection<ScreenCoordinateF>();
            foreach (var coordinate in coordinates)
            {
                ScreenCoordinateF screenCoordiante = GeoConversion.ConvertToScreenCoordinate(coordinate.X, coordinate.Y, RenderBound, ResolutionX, ResolutionY);
                screenCoordinates.Add(screenCoordiante);
            }
            return screenCoordinates;
        }

        /// <summary>
        /// Draws the outline of an area geometry.
        /// </summary>
        public void DrawArea(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen, GeoBrush fillBrush)
        {
            DrawArea(screenCoordinates, outlinePen, fillBrush, 0, 0);
        }

        /// <summary>
        /// Draws the outline of an area geometry.
        /// </summary>
        public void DrawArea(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY)
        {
            DrawArea(screenCoordinates, outlinePen, fillBrush, screenOffsetX, screenOffsetY, RenderingLevel.Inherit);
        }

        /// <summary>
        /// Draws the outline of an area geometry.
        /// </summary>
        public void DrawArea(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            Open();
            DrawAreaCore(screenCoordinates, outlinePen, fillBrush, screenOffsetX, screenOffsetY, renderingLevel);
        }

        /// <summary>
        /// Implements <see cref="DrawArea(IEnumerable{ScreenCoordinateF[]},GeoPen,GeoBrush,float,float,RenderingLevel)"/> method and put core code in it.
        /// </summary>
        protected abstract void DrawAreaCore(IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen outlinePen, GeoBrush fillBrush, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel);

        /// <summary>
        /// Draws the specified portion of the specified image, at the specified location.
        /// </summary>
        public void DrawImage(GeoImage image, GeoPoint worldPoint) => DrawImage(image, worldPoint, image.GetSize());

        /// <summary>
        /// Draws the specified image. with the specified size on the specified world point.
        /// </summary>
        public void DrawImage(GeoImage image, GeoPoint worldPoint, GeoSize imageSize) => DrawImage(image, worldPoint, imageSize, 0, new ScreenCoordinateF(0, 0), 0, 0);

        /// <summary>
        /// Draws the specified image. with the specified size on the specified world point. with rotation.
        /// </summary>
        public void DrawImage(GeoImage image, GeoPoint worldPoint, GeoSize imageSize, float angle, ScreenCoordinateF rotationOrigin, float screenOffsetX = 0, float screenOffsetY = 0)
        {
            // The renderer must be valid before the world point is converted, because the
            // conversion uses RenderBound and the resolution.
            ValidationHelper.IsValidRenderer(this);

            ScreenCoordinateF screenPoint = GeoConversion.ConvertToScreenCoordinate(worldPoint.X, worldPoint.Y, RenderBound, ResolutionX, ResolutionY);

            DrawImage(image, screenPoint, imageSize, angle, rotationOrigin, screenOffsetX, screenOffsetY);
        }

        /// <summary>
        /// Draws the specified image. with the specified size on the specified world point.
        /// </summary>
        public void DrawImage(GeoImage image) => DrawImage(image, new ScreenCoordinateF(0, 0));

        /// <summary>
        /// Draws the specified image. with the specified size on the specified screen point.
        /// </summary>
        public void DrawImage(GeoImage image, ScreenCoordinateF screenPoint) => DrawImage(image, screenPoint, image.GetSize());

        /// <summary>
        /// Draws the specified image. with the specified size on the specified screen point.
        /// </summary>
        public void DrawImage(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize)
        {
            DrawImage(image, screenPoint, imageSize, 0, new ScreenCoordinateF(0, 0));
        }

        /// <summary>
        /// Draws the specified image. with the specified size on the specified screen point. with rotation.
        /// </summary>
        public void DrawImage(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize, float angle, ScreenCoordinateF rotationOrigin)
        {
            DrawImage(image, screenPoint, imageSize, angle, rotationOrigin, 0, 0);
        }

        /// <summary>
        /// Draws the specified image. with the specified size on the specified screen point. with rotation.
        /// </summary>
        public void DrawImage(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize, float angle, ScreenCoordinateF rotationOrigin, float screenOffsetX, float screenOffsetY)
        {
            DrawImage(image, screenPoint, imageSize, angle, rotationOrigin, screenOffsetX, screenOffsetY, RenderingLevel.Inherit);
        }

        /// <summary>
        /// Draws the specified image. with the specified size on the specified screen point. with rotation.
        /// </summary>
        public void DrawImage(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize, float angle, ScreenCoordinateF rotationOrigin, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            // An error held by the image is copied onto the renderer, which lets the caller check
            // Error after drawing instead of catching an exception.
            if (image.Error != null) Error = image.Error;

            Open();
            DrawImageCore(image, screenPoint, imageSize, angle, rotationOrigin, screenOffsetX, screenOffsetY, renderingLevel);
        }

        /// <summary>
        /// Implements <see cref="DrawImage(GeoImage,ScreenCoordinateF,GeoSize,float,ScreenCoordinateF,float,float,RenderingLevel)"/> method and put core code in it.
        /// </summary>
        protected abstract void DrawImageCore(GeoImage image, ScreenCoordinateF screenPoint, GeoSize imageSize, float angle, ScreenCoordinateF rotationOrigin, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel);

        /// <summary>
        /// Draws the specified text string at the specified world location with the specified <see cref="GeoFont"/> object.
        /// </summary>
        public void DrawText(GeoPoint worldPoint, string text, GeoPen outlinePen, GeoBrush fillBrush, GeoFont font) => DrawText(worldPoint, text, outlinePen, fillBrush, font, 0, 0, 0, RenderingLevel.Inherit);

        /// <summary>
        /// Draws the specified text string at the specified world location with the specified <see cref="GeoFont"/> object.
        /// </summary>
        public void DrawText(GeoPoint worldPoint, string text, GeoPen outlinePen, GeoBrush fillBrush, GeoFont font, float angle, float screenOffsetX = 0, float screenOffsetY = 0, RenderingLevel renderingLevel = RenderingLevel.Inherit)
        {
            // The renderer is validated first, because the conversion depends on RenderBound and
            // the resolution.
            ValidationHelper.IsValidRenderer(this);

            ScreenCoordinateF screenPoint = GeoConversion.ConvertToScreenCoordinate(worldPoint.X, worldPoint.Y, RenderBound, ResolutionX, ResolutionY);

            // A single point is passed as a one-element path, so point text and path text share
            // one core method.
            DrawText(new[] { screenPoint }, text, outlinePen, fillBrush, font, angle, screenOffsetX, screenOffsetY, renderingLevel);
        }

        /// <summary>
        /// Draws the specified text string along the specifide world path with the specified <see cref="GeoFont"/> object.
        /// </summary>
        /// <param name="screenPath">The array of path.</param>
        /// <param name="text">Text to draw.</param>
        /// <param name="outlinePen"><see cref="GeoPen" /> that determines the color, size and style of the output path.</param>
        /// <param name="fillBrush"><see cref="GeoBrush" /> that determines the fill color of the font.</param>
        /// <param name="font"><see cref="GeoFont" /> that defines the text format.</param>
        /// <param name="angle">Angle of char to x direction.</param>
        public void DrawText(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen, GeoBrush fillBrush, GeoFont font, float angle)
        {
            DrawText(screenPath, text, outlinePen, fillBrush, font, angle, 0, 0);
        }

        /// <summary>
        /// Draws the specified text string along the specifide world path with the specified <see cref="GeoFont"/> object.
        /// </summary>
        /// <param name="screenPath">The array of path.</param>
        /// <param name="text">Text to draw.</param>
        /// <param name="outlinePen"><see cref="GeoPen" /> that determines the color, size and style of the output path.</param>
        /// <param name="fillBrush"><see cref="GeoBrush" /> that determines the fill color of the font.</param>
        /// <param name="font"><see cref="GeoFont" /> that defines the text format.</param>
        /// <param name="angle">Angle of char to x direction</param>
        /// <param name="screenOffsetX">Specify visual correction offset.</param>
        /// <param name="screenOffsetY">Specify visual correction offset.</param>
        public void DrawText(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen, GeoBrush fillBrush, GeoFont font, float angle, float screenOffsetX, float screenOffsetY)
        {
            DrawText(screenPath, text, outlinePen, fillBrush, font, angle, screenOffsetX, screenOffsetY, RenderingLevel.Inherit);
        }

        /// <summary>
        /// Draws the specified text string along the specifide world path with the specified <see cref="GeoFont"/> object.
        /// </summary>
        public void DrawText(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen, GeoBrush fillBrush, GeoFont font, float angle, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel)
        {
            Open();
            DrawTextCore(screenPath, text, outlinePen, fillBrush, font, angle, screenOffsetX, screenOffsetY, renderingLevel);
        }

        /// <summary>
        /// Implements <see cref="DrawText(IEnumerable{ScreenCoordinateF},string,GeoPen,GeoBrush,GeoFont,float,float,float,RenderingLevel)"/> method and put core code in it.
        /// </summary>
        protected abstract void DrawTextCore(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen outlinePen, GeoBrush fillBrush, GeoFont font, float angle, float screenOffsetX, float screenOffsetY, RenderingLevel renderingLevel);

        /// <summary>
        /// Measures the size of the specified text string when drawn with the specified <see cref="GeoFont"/> object.
        /// </summary>
        /// <param name="text">Text to measure.</param>
        /// <param name="font"><see cref="GeoFont" /> that defines the text format.</param>
        /// <returns>Measured size in specified <see cref="GeoFont" /> font unit.</returns>
        public ScreenBoundF MeasureText(string text, GeoFont font)
        {
            Open();
            return MeasureTextCore(text, font);
        }

        /// <summary>
        /// Implements <see cref="MeasureText(string,GeoFont)"/> method and put core code in it.
        /// </summary>
        /// <param name="text">Text to measure.</param>
        /// <param name="font"><see cref="GeoFont" /> that defines the text format.</param>
        /// <returns>Measured size in specified <see cref="GeoFont" /> font unit.</returns>
        protected abstract ScreenBoundF MeasureTextCore(string text, GeoFont font);

        /// <summary>
        /// 绘制试用或失效状态的水印
        /// </summary>
        private void DrawinWatermark(string watermark)
        {
            // A null or empty watermark means no notice is required, and nothing is drawn.
            if (string.IsNullOrEmpty(watermark)) return;

            //切换到物体渲染水印
            DrawingQuality oldDrawingQuality = DrawingQuality;
            // The previous quality is saved and restored after drawing, so the watermark does not
            // change the quality that later drawing uses.
            DrawingQuality = DrawingQuality.HighQualityForLabel;

            // Copies are spaced 256 pixels apart and centred in each cell by adding half a step.
            int cWatermarkStep = 256;
            int cHalfWatermarkStep = cWatermarkStep / 2;

            //计算文字在图片中可以横向和竖向的重复次数
            var xCnt = (int)Math.Ceiling(Width / cWatermarkStep);
            var yCnt = (int)Math.Ceiling(Height / cWatermarkStep);

            //特殊情况下调整文字重复次数
            var xOffset = Width < 256 ? (int)Width / 2 : 0;
            var yOffset = Height < 256 ? (int)Height / 2 : 0;

            //构建水印
            var font = new GeoFont("Arial", 9, GeoFontStyles.Italic);
            // Red with alpha 50 out of 255 keeps the notice faint over the map.
            var brush = new GeoSolidBrush(GeoColor.FromRgba(GeoColors.Red, 50));

            // ReSharper disable once TooWideLocalVariableScope
            var sp = new List<ScreenCoordinateF>();

            //逐点绘制水印
            for (int row = 0; row < xCnt; row++)
            {
                for (int col = 0; col < yCnt; col++)
                {
                    // The outer loop runs across the x direction and the inner loop across the y
                    // direction, whatever the variable names say.
                    int x = xOffset == 0 ? row * cWatermarkStep + cHalfWatermarkStep : xOffset;
                    int y = yOffset == 0 ? col * cWatermarkStep + cHalfWatermarkStep : yOffset;

                    var p = new ScreenCoordinateF(x, y);
                    sp.Add(p);
                }
            }

            //绘制水印
            DrawText(sp, watermark, null, brush, font, 25, 0, 0, GetCurrentTopmostRenderingLevel());

            //还原为数据构造需要的质量模式
            DrawingQuality = oldDrawingQuality;
        }

        #endregion Drawing

        #endregion Method

        #region Extension Method

        /// <summary>
        /// Opens a renderer that supports the render target. Returns null when no renderer supports it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Renderer Open(object renderTarget, GeoBound renderBound, GeoUnit renderUnit)
        {
            Renderer renderer = null;
            var image = renderTarget as GeoImage;
            // Only a Bitmap, or an image whose native image is a Bitmap, gets a renderer. Any
            // other target returns null, so callers must check for null.
            if (renderTarget is Bitmap || image != null && image.NativeImage is Bitmap)
            {
                var gdiPlusRenderer = new GdiPlusRenderer(renderTarget, renderBound, renderUnit);
                // The renderer is returned already open, so its Width, Height and resolution are
                // set.
                gdiPlusRenderer.Open();
                renderer = gdiPlusRenderer;
            }
            return renderer;
        }

        /// <summary>
        /// Opens the renderer to render to RenderTarget for GeoImage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Renderer Open(GeoImage renderTarget, GeoUnit renderUnit) => Open(renderTarget, renderTarget.Bound, renderUnit);

        /// <summary>
        /// Opens the renderer to render to RenderTarget.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Renderer Open(GeoImage renderTarget, GeoBound renderBound, GeoUnit renderUnit) => Open((object)renderTarget, renderBound, renderUnit);

        #endregion Extension Method
    }
}
