/*
 * Lets the user trace points, lines and polygons on a WinForms map with the mouse, and keeps the
 * finished shapes for drawing and saving. Clicks add world coordinates to _trackingCoordinates.
 * Mouse moves rebuild a preview in _trackingLayer through UpdateTrackingCoordinate. A double click
 * turns the coordinates into a Feature, stores it in _overlayLayer and raises TrackingCompleted.
 * In polygon mode, an Alt click with no points yet lifts the first finished polygon under the
 * cursor into the preview, so the traced ring is cut from it as a hole.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using Keys = System.Windows.Forms.Keys;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// 跟踪
    /// </summary>
    public class TrackBehavior : MouseBehavior
    {
        /// <summary>
        /// Finished polygon picked by an Alt click; while set, it lives in _trackingLayer instead
        /// of _overlayLayer and is put back on Escape or a mode change.
        /// </summary>
        private Feature _preselectFeature;
        private MemoryLayer _overlayLayer;
        private MemoryLayer _trackingLayer;
        /// <summary>
        /// Vertices placed so far; the cursor position is not among them but is added as the last
        /// vertex when a geometry is built.
        /// </summary>
        private Collection<GeoCoordinate> _trackingCoordinates;
        /// <summary>
        /// Current cursor position in world coordinates, used as the moving end of the preview;
        /// several handlers set it to null.
        /// </summary>
        private GeoCoordinate _interactiveCoordinate;
        private TrackMode _trackMode;
        public TrackBehavior()
        {
            _trackMode = TrackMode.None;
            _interactiveCoordinate = new GeoCoordinate(0, 0);

            _trackingCoordinates = new Collection<GeoCoordinate>();

            // 当前已经完成的要素
            _overlayLayer = new MemoryLayer();
            _overlayLayer.DrawingQuality = DrawingQuality.HighQuality;

            // Finished features draw with a translucent white fill and an orange outline.
            _overlayLayer.Styles.Add(new FillStyle(new GeoSolidBrush(GeoColor.FromRgba(255, 255, 255, 150)), new GeoPen(GeoColors.Orange, 2)));
            // The 4-pixel white line is drawn before the 2-pixel orange line, so each finished
            // line gets a white border.
            _overlayLayer.Styles.Add(new LineStyle(GeoColors.White, 4));
            _overlayLayer.Styles.Add(new LineStyle(GeoColors.Orange, 2));
            _overlayLayer.Styles.Add(new SymbolStyle(SymbolType.Circle, GeoColors.Orange, new GeoPen(GeoColors.White, 1), 12));

            _overlayLayer.Open();

            // 当前跟踪中的要素
            var col = GeoColor.FromRgba(255, 255, 255, 180);
            var theme = GeoColor.FromRgba(0, 153, 255, 255);
            // The preview uses the same layering as the finished layer, but in blue, with a dashed
            // dynamic stroke set on the next lines.
            var trackingLayerStyle = new InTrackingFillStyle(new GeoSolidBrush(col), new GeoPen(theme, 2),
                new GeoPen(theme, 2));
            trackingLayerStyle.DynamicStrokePen.DashCap = GeoLineCapMode.Triangle;
            trackingLayerStyle.DynamicStrokePen.DashPattern = new float[] { 2, 5 };
            _trackingLayer = new MemoryLayer();
            _trackingLayer.DrawingQuality = DrawingQuality.HighQuality;
            _trackingLayer.Styles.Add(trackingLayerStyle);
            _trackingLayer.Styles.Add(new LineStyle(col, 4));
            _trackingLayer.Styles.Add(new LineStyle(theme, 2));
            _trackingLayer.Styles.Add(new SymbolStyle(SymbolType.Circle, theme, new GeoPen(col, 2), 12));
            _trackingLayer.Open();
        }

        /// <summary>
        /// 跟踪模式
        /// </summary>
        public TrackMode TrackMode
        {
            get { return _trackMode; }
            set
            {
                // Setting the same mode again keeps any trace in progress; only a real change
                // discards it.
                if (_trackMode == value)
                    return;

                _trackMode = value;
                _interactiveCoordinate = null;
                // A polygon lifted by an Alt click goes back to the finished features unchanged,
                // so a mode switch never loses it.
                if (_preselectFeature != null)
                {
                    _overlayLayer.Features.Add(_preselectFeature);
                    _preselectFeature = null;
                }
                _trackingCoordinates.Clear();
                _trackingLayer.Features.Clear();
                Refresh();
            }
        }

        /// <summary>
        /// 完成后的要素的样式
        /// </summary>
        public Collection<Style> Styles
        {
            get { return _overlayLayer.Styles; }
        }

        /// <summary>
        /// 跟踪过程中的要素的样式
        /// </summary>
        public Collection<Style> InTrackingStyles
        {
            get { return _trackingLayer.Styles; }
        }

        /// <summary>
        /// 跟踪完成要素
        /// </summary>
        public Collection<Feature> Features
        {
            get { return _overlayLayer.Features; }
        }

        /// <summary>
        /// 清除现有要素
        /// </summary>
        public new void Clear()
        {
            // Unlike the TrackMode setter, this drops _preselectFeature without restoring it,
            // because every finished feature is removed anyway. It does not call Refresh.
            _interactiveCoordinate = null;
            _preselectFeature = null;
            _overlayLayer.Features.Clear();
            _trackingLayer.Features.Clear();
            _trackingCoordinates.Clear();
        }

        /// <summary>
        /// 点击
        /// </summary>
        public override MouseBehaviorResult OnMapClick(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapClick(e);
            // The Alt branch applies only when starting a new polygon, that is, with no vertex
            // placed yet.
            if (_trackMode == TrackMode.Polygon && _trackingCoordinates.Count == 0 && MapHelper.HasKey(Keys.Alt))
            {
                //为叠加要素设置一个起始点
                _preselectFeature = _overlayLayer.Features.FirstOrDefault(f => f.Geometry is GeoPolygon && f.Geometry.Contains(new GeoPoint(e.WorldCoordinate)));
                _trackingCoordinates.Add(e.WorldCoordinate);

                // The lifted polygon is shown in the preview layer right away; the first mouse
                // move then replaces it with the version that has the hole.
                if (_preselectFeature != null)
                {
                    _interactiveCoordinate = e.WorldCoordinate;
                    _overlayLayer.Features.Remove(_preselectFeature);
                    _trackingLayer.Features.Add(_preselectFeature);
                    result.IsInvalidate = true;
                    Refresh();
                }
            }
            else
            {

                switch (TrackMode)
                {
                    case TrackMode.None:
                        break;
                    case TrackMode.Point:
                        // A point is finished by one click. OnMapDoubleClick sees 0 coordinates,
                        // which is not below 1 − 1 = 0, so it completes at once instead of calling
                        // back here.
                        result = OnMapDoubleClick(new MapMouseEventArgs(e.ScreenCoordinate, e.WorldCoordinate, e.MouseButtons));
                        Refresh();
                        break;
                    case TrackMode.Polygon:
                    case TrackMode.Line:
                        _trackingCoordinates.Add(e.WorldCoordinate);
                        // The first vertex starts the preview straight away, so it shows before
                        // the mouse moves.
                        if (_trackingCoordinates.Count == 1)
                        {
                            UpdateTrackingCoordinate(e.WorldCoordinate.Clone());
                        }
                        break;
                }
            }
            // The event counts as handled in any tracing mode, whatever branch ran.
            result.Handled = _trackMode != TrackMode.None;
            return result;
        }


        /// <summary>
        /// 双击
        /// </summary>
        public override MouseBehaviorResult OnMapDoubleClick(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapDoubleClick(e);
            // A double click before enough vertices exist acts as a plain click. A line needs 2,
            // so with 0 placed it adds one; with 1 placed it completes using the double-click
            // point as the second vertex. A polygon completes once 2 vertices exist, the
            // double-click point being the third.
            if (_trackingCoordinates.Count < GetTrackingCoordinateCount(_trackMode) - 1)
            {
                result = OnMapClick(new MapMouseEventArgs(e.ScreenCoordinate, e.WorldCoordinate, e.MouseButtons));
            }
            else if (_preselectFeature != null || _trackMode != TrackMode.None)
            {
                // The double-click position becomes the final vertex, in the same way the cursor
                // does in the preview.
                var feature = new Feature(GetTrackingGeometry(e.WorldCoordinate));
                _trackingCoordinates.Clear();
                _trackingLayer.Features.Clear();
                _overlayLayer.Features.Add(feature);
                _preselectFeature = null;
                result.Handled = true;
                var args = new TrackingCompletedEventArgs(feature);
                OnTrackingCompleted(args);
            }
            return result;
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        public override MouseBehaviorResult OnMapMouseMove(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseMove(e);
            // Nothing is previewed until the first vertex is placed.
            if (TrackMode != TrackMode.None && _trackingCoordinates.Count > 0)
            {
                result.IsInvalidate = true;
                _interactiveCoordinate = e.WorldCoordinate;
                UpdateTrackingCoordinate(_interactiveCoordinate);
            }
            return result;
        }

        /// <summary>
        /// 左键放开
        /// </summary>
        public override MouseBehaviorResult OnMapMouseUp(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseUp(e);
            if (TrackMode != TrackMode.None)
            {
                // Only the coordinate is recorded; vertices are added by clicks, not by button
                // release.
                _interactiveCoordinate = e.WorldCoordinate;
                result.Handled = true;
            }
            return result;
        }

        /// <summary>
        /// 鼠标滚轮
        /// </summary>
        public override MouseBehaviorResult OnMapMouseWheel(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseWheel(e);
            // Keeps the coordinate current during zoom, even when no mode is active.
            _interactiveCoordinate = e.WorldCoordinate;
            return result;
        }

        /// <summary>
        /// 按键
        /// </summary>
        public override MouseBehaviorResult OnMapKeyDown(MapKeyDownEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapKeyDown(e);
            if (e.Key == Keys.Escape && _trackingCoordinates.Count > 0)
            {
                // Escape undoes one vertex per key press; with no vertices it leaves the key
                // unhandled.
                _trackingCoordinates.RemoveAt(_trackingCoordinates.Count - 1);
                // Undoing the Alt-click start vertex returns the lifted polygon to the finished
                // features.
                if (_trackingCoordinates.Count == 0 && _preselectFeature != null)
                {
                    _trackingLayer.Features.Clear();
                    _overlayLayer.Features.Add(_preselectFeature);
                    _preselectFeature = null;
                }
                result.Handled = true;
                Refresh();
            }
            return result;
        }

        /// <summary>
        /// 加载状态
        /// </summary>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // Existing features are cleared first, so the loaded ones replace them rather than add
            // to them.
            Clear();

            state.ReadCollection("Features", Features, d => StorageHelper.LoadStorable<Feature>(d));
            state.ReadCollection("Styles", Styles, d => StorageHelper.LoadStorable<Style>(d));
            state.ReadCollection("InTrackingStyles", InTrackingStyles, d => StorageHelper.LoadStorable<Style>(d));

            // The mode is set last through the property, so a changed mode also clears the tracing
            // state and refreshes.
            TrackMode = state.ReadEnum<TrackMode>("TrackMode");
        }

        /// <summary>
        /// 保存状态
        /// </summary>
        public override XElement SaveAsXml()
        {
            XElement xe = base.SaveAsXml();
            // Writes the same element names that LoadFromXml reads.
            xe.AppendEnumerable("Features", Features, d => d.SaveAsXml());
            xe.AppendEnumerable("Styles", Styles, d => d.SaveAsXml());
            xe.AppendEnumerable("InTrackingStyles", InTrackingStyles, d => d.SaveAsXml());

            xe.AppendEnum("TrackMode", TrackMode);

            return xe;
        }

        #region 事件
        /// <summary>
        /// 触发事件
        /// </summary>
        protected virtual void OnTrackingCompleted(TrackingCompletedEventArgs e)
        {
            if (TrackingCompleted != null)
                TrackingCompleted(this, e);
        }

        public event EventHandler<TrackingCompletedEventArgs> TrackingCompleted;

        /// <summary>
        /// 触发事件
        /// </summary>
        protected virtual void OnTrackingCoordinateChanged(TrackingCoordinateChangedEventArgs e)
        {
            if (TrackingCoordinateChanged != null)
                TrackingCoordinateChanged(this, e);
        }

        public event EventHandler<TrackingCoordinateChangedEventArgs> TrackingCoordinateChanged;
        #endregion

        #region private method
        /// <summary>
        /// Builds the geometry for the current mode from the placed vertices plus tempCoordinate.
        /// For example, a polygon with vertices A and B and cursor C gives the ring A, B, C and a
        /// copy of A.
        /// </summary>
        private Geometry GetTrackingGeometry(GeoCoordinate tempCoordinate)
        {
            if (tempCoordinate == null)
                return null;
            Geometry feature = null;
            switch (TrackMode)
            {
                case TrackMode.None:
                    break;
                case TrackMode.Point:
                    feature = new GeoPoint(tempCoordinate);
                    break;
                case TrackMode.Line:
                    feature = new GeoLine(_trackingCoordinates.Concat(new[] { tempCoordinate }));
                    break;
                case TrackMode.Polygon:
                    // The ring is closed with a copy of its first vertex, as the geometry operations require.
                    feature = new GeoPolygon(_trackingCoordinates.Concat(new[] { tempCoordinate, _trackingCoordinates[0].Clone() }));
                    break;
            }

            // With a lifted polygon, the traced ring becomes an inner ring, a hole, of a clone of
            // that polygon rather than of _preselectFeature's own geometry. The cast holds because
            // _preselectFeature is only set in polygon mode.
            if (_preselectFeature != null)
            {
                GeoPolygon g = (GeoPolygon)feature;
                feature = _preselectFeature.Geometry.Clone();
                ((GeoPolygon)feature).InnerRings.Add(g.OuterRing);
            }
            return feature;
        }

        private void UpdateTrackingCoordinate(GeoCoordinate tempCoordinate)
        {
            _interactiveCoordinate = tempCoordinate;
            // The preview is rebuilt from scratch on each call; this also removes the lifted
            // polygon added by the Alt click.
            _trackingLayer.Features.Clear();
            var feature = GetTrackingGeometry(_interactiveCoordinate);

            // The layer is left empty when nothing is placed yet or the mode yields no geometry.
            if (_trackingCoordinates.Count == 0 || feature == null)
                return;

            var g = new Feature(feature);

            // 绘制的图形
            _trackingLayer.Features.Add(g);
            // 点
            _trackingLayer.Features.Add(new Feature(new GeoPoint(_interactiveCoordinate)));

            // 触发坐标改变事件
            var e = new TrackingCoordinateChangedEventArgs(tempCoordinate, g);
            // The event carries the cursor coordinate and the shape feature, not the cursor
            // marker.
            OnTrackingCoordinateChanged(e);
        }


        /// <summary>
        /// 取得要追踪坐标的个数
        /// </summary>
        private int GetTrackingCoordinateCount(TrackMode trackMode)
        {
            // Minimum vertices per mode: 1 for a point, 2 for a line, 3 for a polygon, and 0
            // otherwise. The switch reads the current TrackMode property.
            int result = 0;
            switch (TrackMode)
            {
                case TrackMode.Line:
                    result = 2;
                    break;
                case TrackMode.Polygon:
                    result = 3;
                    break;
                case TrackMode.Point:
                    result = 1;
                    break;
            }
            return result;
        }
        #endregion
        protected override void DrawCore(System.Drawing.Graphics g, MapInfo mapInfo)
        {
            // Drawing is skipped only when both layers are empty.
            if (!(_overlayLayer.IsEmpty && _trackingLayer.IsEmpty))
                MapHelper.DrawLayers(g, mapInfo, worldRenderer =>
                {
                    // Finished features are drawn first, so the preview appears on top of them.
                    _overlayLayer.Draw(worldRenderer);
                    _trackingLayer.Draw(worldRenderer);
                });
        }
    }
}
