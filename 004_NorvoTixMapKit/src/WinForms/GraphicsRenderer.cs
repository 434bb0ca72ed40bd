/*
 * Draws map geometry through the GDI+ base renderer onto the Graphics object supplied by a
 * GraphicsRenderTarget, taking its width and height from that target when it opens. Each drawing
 * override adds the renderer-wide OffsetX and OffsetY to the offsets passed in for that call, then
 * hands everything to the base implementation. Callers can therefore shift a whole rendering pass
 * by setting the two properties once, while per-call offsets still apply on top.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// 基于窗口平台的GraphicsRenderer扩展渲染器
    /// </summary>
    internal class GraphicsRenderer : GdiPlusRenderer
    {
        #region Fields

        /// <summary>
        /// Kept as the concrete target type so the renderer can read its Graphics and its size,
        /// which the base constructor's parameter does not expose here.
        /// </summary>
        private GraphicsRenderTarget _renderTarget;
        private float _offsetX;
        private float _offsetY;

        #endregion

        #region Constructors

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="target">渲染目标</param>
        /// <param name="bound">地理范围</param>
        /// <param name="unit">地理单位</param>
        public GraphicsRenderer(GraphicsRenderTarget target, GeoBound bound, GeoUnit unit)
            : base(target, bound, unit)
        {
            _renderTarget = target;
        }

        #endregion

        #region overrides

        /// <summary>
        /// Shift added to every drawing call's horizontal offset. It starts at 0, so nothing moves
        /// until it is set.
        /// </summary>
        public float OffsetX
        {
            get { return _offsetX; }
            set { _offsetX = value; }
        }

        public float OffsetY
        {
            get { return _offsetY; }
            set { _offsetY = value; }
        }
        /// <summary>
        /// Calls the base open first, then copies the target's current width and height, so the
        /// renderer's size matches the target each time it is opened.
        /// </summary>
        protected override void OpenCore()
        {
            base.OpenCore();

            this.Width = _renderTarget.Width;
            this.Height = _renderTarget.Height;
        }

        /// <summary>
        /// Does nothing and does not call base.CloseCore, so closing leaves the target's Graphics
        /// as it is.
        /// </summary>
        protected override void CloseCore()
        {
        }

        /// <summary>
        /// Every drawing operation in the base class goes to the target's Graphics rather than to a
        /// surface it owns.
        /// </summary>
        protected override Graphics GetRenderGraphics()
        {
            return _renderTarget.Graphics;
        }

        protected override void DrawAreaCore(
            IEnumerable<ScreenCoordinateF[]> screenCoordinates, GeoPen pen, GeoBrush brush, float offsetX, float offsetY, RenderingLevel level)
        {
            // The offsets add together. For example, a per-call offsetX of 3 with OffsetX set to
            // 10 reaches the base as 13.
            base.DrawAreaCore(screenCoordinates, pen, brush, offsetX + OffsetX, offsetY + OffsetY, level);
        }

        protected override void DrawEllipseCore(ScreenCoordinateF center, float width, float height, GeoPen pen,
            GeoBrush brush, float offsetX, float offsetY, RenderingLevel level)
        {
            base.DrawEllipseCore(center, width, height, pen, brush, offsetX + OffsetX, offsetY + OffsetY, level);
        }

        /// <summary>
        /// The image's own offsets parameter is passed through unchanged. Only offsetX and offsetY
        /// receive the renderer-wide shift.
        /// </summary>
        protected override void DrawImageCore(GeoImage image, ScreenCoordinateF screenCoordinate, GeoSize imageSize, float rotation, ScreenCoordinateF offsets, float offsetX, float offsetY, RenderingLevel level)
        {
            base.DrawImageCore(image, screenCoordinate, imageSize, rotation, offsets, offsetX + OffsetX, offsetY + OffsetY, level);

        }

        protected override void DrawLineCore(IEnumerable<ScreenCoordinateF> screenCoordinates, GeoPen pen, float offsetX, float offsetY, RenderingLevel level)
        {
            base.DrawLineCore(screenCoordinates, pen, offsetX + OffsetX, offsetY + OffsetY, level);
        }

        /// <summary>
        /// The alignment value passes through as is. Only the two positional offsets are shifted,
        /// as in the other overrides.
        /// </summary>
        protected override void DrawTextCore(IEnumerable<ScreenCoordinateF> screenPath, string text, GeoPen pen, GeoBrush brush, GeoFont font, float aligmentX, float offsetX, float offsetY, RenderingLevel level)
        {
            base.DrawTextCore(screenPath, text, pen, brush, font, aligmentX, offsetX + OffsetX, offsetY + OffsetY, level);
        }
        #endregion
    }
}
