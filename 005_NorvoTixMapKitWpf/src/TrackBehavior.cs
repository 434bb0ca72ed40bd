/*
 * Lets the user draw point, line and polygon features on the map with the mouse and keeps them in
 * an in-memory layer. Clicks append world coordinates to a vertex list. Mouse moves update an end
 * coordinate and rebuild a preview geometry from the vertices plus that coordinate in a second
 * layer. A double click (or a single click in point mode) turns the vertices into a Feature, adds
 * it to the finished layer and raises TrackingCompleted. Each layer is drawn into its own
 * RenderTargetBitmap, shown by its own Image on the manipulation tile. An Alt-click in polygon
 * mode picks an existing polygon so that the new ring becomes a hole in it.
 */
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Geometry = NorvoTix.MapKit.Geometries.Geometry;
using Key = System.Windows.Input.Key;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// 表示地图跟踪行为。
    /// </summary>
    public class TrackBehavior : ManipulationBehavior
    {
        private TrackMode _trackMode;
        private RenderTargetBitmap _renderTargetBitmap;
        private RenderTargetBitmap _inTrackingRenderTargetBitmap;
        private Image _image;
        private Image _inTrackingImage;
        private MemoryLayer _memoryLayer;
        private MemoryLayer _inTrackingLayer;
        /// <summary>
        /// Vertices placed so far, in world coordinates. An empty collection means no shape is in
        /// progress, which several handlers test before acting.
        /// </summary>
        private Collection<GeoCoordinate> _geoCoords;
        /// <summary>
        /// Cursor position appended as the last vertex of the preview. When it is null,
        /// GetResultGeometry returns null, so nothing is previewed until the end point is set
        /// again.
        /// </summary>
        private GeoCoordinate _endCoord;
        /// <summary>
        /// Polygon being cut by an Alt-click ring. While it is set it sits in the preview layer
        /// instead of the finished layer. It can only be set in polygon mode, because changing
        /// TrackMode puts it back and clears it.
        /// </summary>
        private Feature _sourceFeature;

        /// <summary>
        /// 当跟踪完成后出现。
        /// </summary>
        public event EventHandler<TrackingCompletedEventArgs> TrackingCompleted;

        /// <summary>
        /// 当跟踪坐标变化后出现。
        /// </summary>
        public event EventHandler<TrackingCoordinateChangedEventArgs> TrackingCoordinateChanged;

        /// <summary>
        /// 获取或设置跟踪模式。
        /// </summary>
        public TrackMode TrackMode
        {
            get { return _trackMode; }
            set
            {
                if (_trackMode == value)
                {
                    return;
                }
                // Changing mode abandons the shape in progress. A picked polygon goes back
                // unchanged into the finished layer, and the vertices and preview are dropped. A
                // null end coordinate keeps the preview empty until the end point is set again.
                _trackMode = value;
                _endCoord = null;
                if (_sourceFeature != null)
                {
                    _memoryLayer.Features.Add(_sourceFeature);
                    _sourceFeature = null;
                }
                _geoCoords.Clear();
                _inTrackingLayer.Features.Clear();
                _inTrackingRenderTargetBitmap?.Clear();
                Refresh();
            }
        }

        /// <summary>
        /// 获取编辑要素的样式集合。
        /// </summary>
        public Collection<Style> Styles
        {
            get { return _memoryLayer.Styles; }
        }

        /// <summary>
        /// 获取在跟踪时要素的样式集合。
        /// </summary>
        public Collection<Style> InTrackingStyles
        {
            get { return _inTrackingLayer.Styles; }
        }

        /// <summary>
        /// 获取已跟踪的要素集合。
        /// </summary>
        public Collection<Feature> Features
        {
            get { return _memoryLayer.Features; }
        }

        /// <summary>
        /// 初始化类 <see cref="TrackBehavior"/> 的实例。
        /// </summary>
        public TrackBehavior()
        {
            _trackMode = TrackMode.None;
            _endCoord = new GeoCoordinate(0d, 0d);
            _geoCoords = new Collection<GeoCoordinate>();

            _memoryLayer = new MemoryLayer();
            _memoryLayer.DrawingQuality = DrawingQuality.HighSpeed;
            // Finished features: polygons get a translucent white fill with an orange outline,
            // lines a 4px white and a 2px orange line, and points a 12px orange circle with a
            // white edge.
            _memoryLayer.Styles.Add(new FillStyle(new GeoSolidBrush(GeoColor.FromRgba(255, 255, 255, 150)), new GeoPen(GeoColors.Orange, 2)));
            _memoryLayer.Styles.Add(new LineStyle(GeoColors.White, 4));
            _memoryLayer.Styles.Add(new LineStyle(GeoColors.Orange, 2));
            _memoryLayer.Styles.Add(new SymbolStyle(SymbolType.Circle, GeoColors.Orange, new GeoPen(GeoColors.White, 1), 12f));
            _memoryLayer.Open();

            var c1 = GeoColor.FromRgba(255, 255, 255, 180);
            var c2 = GeoColor.FromRgba(0, 153, 255, 255);
            // The preview uses colors c1 and c2, and its fill style's DynamicStrokePen is given a
            // round-capped 2-on-5 dash pattern.
            var ifs = new InTrackingFillStyle(new GeoSolidBrush(c1), new GeoPen(c2, 2), new GeoPen(c2, 2));
            ifs.DynamicStrokePen.DashCap = GeoLineCapMode.Round;
            ifs.DynamicStrokePen.DashPattern = new float[] { 2f, 5f };
            _inTrackingLayer = new MemoryLayer();
            _inTrackingLayer.DrawingQuality = DrawingQuality.HighSpeed;
            _inTrackingLayer.Styles.Add(ifs);
            _inTrackingLayer.Styles.Add(new LineStyle(c1, 4));
            _inTrackingLayer.Styles.Add(new LineStyle(c2, 2));
            _inTrackingLayer.Styles.Add(new SymbolStyle(SymbolType.Circle, c2, new GeoPen(c1, 2), 12f));
            _inTrackingLayer.Open();

            _image = new Image();
            // Not hit-testable, so the overlay does not take mouse input meant for the map.
            _image.IsHitTestVisible = false;
            ManipulationTile.Children.Add(_image);

            _inTrackingImage = new Image();
            _inTrackingImage.IsHitTestVisible = false;
            ManipulationTile.Children.Add(_inTrackingImage);
        }

        /// <summary>
        /// 清除当前的跟踪状态。
        /// </summary>
        public void Clear()
        {
            // Drops all features and the shape in progress without redrawing and without putting a
            // picked polygon back; styles and TrackMode are kept.
            _endCoord = null;
            _sourceFeature = null;

            _renderTargetBitmap?.Clear();
            _inTrackingRenderTargetBitmap?.Clear();
            _memoryLayer.Features.Clear();
            _inTrackingLayer.Features.Clear();
            _geoCoords.Clear();
        }

        /// <inheritdoc/>
        public override ManipulationBehaviorResult OnMapClick(MapClickEventArgs e)
        {
            var result = base.OnMapClick(e);

            // 如果按键盘的 Alt 键，则反转闭合图形。
            if (_trackMode == TrackMode.Polygon && _geoCoords.Count == 0 && Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            {
                // Alt with no vertices yet, in polygon mode, starts a hole. The first finished
                // polygon containing the click is picked, and the click is recorded as the first
                // ring vertex whether or not a polygon was found.
                _sourceFeature = _memoryLayer.Features.FirstOrDefault(f =>
                {
                    return f.Geometry is GeoPolygon && f.Geometry.Contains(new GeoPoint(e.WorldCoordinate));
                });
                _geoCoords.Add(e.WorldCoordinate);
                if (_sourceFeature != null)
                {
                    // Moving the picked polygon out of the finished layer keeps it from being
                    // drawn there, and setting _endCoord to the click gives the preview an end
                    // point.
                    _endCoord = e.WorldCoordinate;
                    _memoryLayer.Features.Remove(_sourceFeature);
                    _inTrackingLayer.Features.Add(_sourceFeature);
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
                        // A point needs only one click, so the click is handed to the double-click
                        // path, which finishes it at once (0 vertices is not below 1 - 1). This
                        // cannot loop, because OnMapDoubleClick only calls back into OnMapClick in
                        // line or polygon mode.
                        result = OnMapDoubleClick(new MapDoubleClickEventArgs(e.ScreenCoordinate, e.WorldCoordinate));
                        break;

                    case TrackMode.Line:
                    case TrackMode.Polygon:
                        _geoCoords.Add(e.WorldCoordinate);
                        if (_geoCoords.Count == 1)
                        {
                            // On the first vertex the preview starts right away with a clone of
                            // the click as its end point, so the stored vertex and _endCoord are
                            // separate objects.
                            UpdateInTrackGeometry(e.WorldCoordinate.Clone());
                        }
                        break;
                }
            }

            // Any click while a mode is active is consumed, including the Alt branch.
            result.Handled = (TrackMode != TrackMode.None);
            return result;
        }

        /// <inheritdoc/>
        public override ManipulationBehaviorResult OnMapDoubleClick(MapDoubleClickEventArgs e)
        {
            var result = base.OnMapDoubleClick(e);

            // 结束点、折线、多边形跟踪。
            int minCount = GetTrackMinCount(_trackMode);
            // Fewer than minCount - 1 vertices means the double click cannot close the shape yet,
            // so it counts as one more click. Example for a polygon (minimum 3): with 1 vertex, 1
            // < 2 adds a second vertex; with 2 vertices, the double-click point supplies the third
            // and the shape finishes.
            if (_geoCoords.Count < minCount - 1)
            {
                result = OnMapClick(new MapClickEventArgs(e.ScreenCoordinate, e.WorldCoordinate));
            }
            else if (_sourceFeature != null || _trackMode != TrackMode.None)
            {
                // The double-click position becomes the last vertex. With a picked polygon the
                // result is its holed clone, so the original feature is replaced rather than
                // restored.
                var feature = new Feature(GetResultGeometry(e.WorldCoordinate));
                _geoCoords.Clear();
                _inTrackingLayer.Features.Clear();
                _memoryLayer.Features.Add(feature);
                _sourceFeature = null;
                result.Handled = true;

                // 清除正在编辑的图形。
                _inTrackingRenderTargetBitmap?.Clear();
                _renderTargetBitmap?.Clear();
                var args = new TrackingCompletedEventArgs(feature);
                // Handlers run after the in-progress state is reset and the feature is already in
                // Features, but before the finished image is redrawn.
                OnTrackFinished(args);

                UpdateImage(_memoryLayer, ref _renderTargetBitmap);
            }

            return result;
        }

        /// <inheritdoc/>
        public override ManipulationBehaviorResult OnMapMouseMove(MapMouseMoveEventArgs e)
        {
            var result = base.OnMapMouseMove(e);

            // 当鼠标移动时，如果开始追踪，则更新追踪图形。
            if (e.OriginalMouseEventArgs != null && e.OriginalManipulationEventArgs == null)
            {
                // The preview updates only for real mouse moves, not manipulation-generated ones,
                // only once a vertex exists, and only when the map's current scale equals the tile
                // viewport's world scale.
                if (TrackMode != TrackMode.None && _geoCoords.Count > 0 && MapInfo.CurrentScale == ManipulationTile.Viewport?.WorldScale)
                {
                    _endCoord = e.WorldCoordinate;

                    UpdateInTrackGeometry(_endCoord);
                }
            }

            return result;
        }

        /// <inheritdoc/>
        public override ManipulationBehaviorResult OnMapMouseUp(MapMouseUpEventArgs e)
        {
            var result = base.OnMapMouseUp(e);

            if (TrackMode != TrackMode.None)
            {
                // Remembers where the button was released so that later refreshes draw the preview
                // to that point; the event is consumed while a mode is active.
                _endCoord = e.WorldCoordinate;
                result.Handled = true;
            }

            return result;
        }

        /// <inheritdoc/>
        public override ManipulationBehaviorResult OnMapDeltaCompleted(MapDeltaCompletedEventArgs e)
        {
            // Both layers are redrawn for the new view before the base class handles the end of
            // the manipulation.
            Refresh();

            return base.OnMapDeltaCompleted(e);
        }

        /// <inheritdoc/>
        public override ManipulationBehaviorResult OnMapMouseWheel(MapMouseWheelEventArgs e)
        {
            var result = base.OnMapMouseWheel(e);

            // Keeps the end point at the cursor so that a later refresh draws the preview there;
            // the wheel event is not marked handled here.
            _endCoord = e.WorldCoordinate;

            return result;
        }

        /// <inheritdoc/>
        public override ManipulationBehaviorResult OnMapKeyDown(MapKeyDownEventArgs e)
        {
            var result = base.OnMapKeyDown(e);

            // Esc键返回上一个节点，当返回至初始节点时清除绘制。
            if (e.Key == Key.Escape && _geoCoords.Count > 0)
            {
                // Esc undoes the last vertex. Emptying the list cancels the shape: the preview
                // bitmap is cleared, and a picked polygon goes back unchanged into the finished
                // layer, which is redrawn. Otherwise the preview is rebuilt from the remaining
                // vertices and the current end point.
                _geoCoords.RemoveAt(_geoCoords.Count - 1);
                if (_geoCoords.Count == 0)
                {
                    _inTrackingRenderTargetBitmap?.Clear();
                    if (_sourceFeature != null)
                    {
                        _inTrackingLayer.Features.Clear();
                        _memoryLayer.Features.Add(_sourceFeature);
                        _renderTargetBitmap?.Clear();
                        _sourceFeature = null;

                        UpdateImage(_memoryLayer, ref _renderTargetBitmap);
                    }
                }
                else
                {
                    UpdateInTrackGeometry(_endCoord);
                }

                result.Handled = true;
            }

            return result;
        }

        /// <inheritdoc/>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);

            // Clear empties the features and the shape in progress but keeps the existing styles,
            // so loaded styles are appended after those already present.
            Clear();

            // Expects Features, Styles and InTrackingStyles children. XElement.Element returns
            // null for a missing child, and the chained Elements call then throws.
            var features = state.Element("Features").Elements().Select(StorageHelper.LoadStorable<Feature>);
            foreach (var feature in features)
            {
                Features.Add(feature);
            }

            var styles = state.Element("Styles").Elements().Select(StorageHelper.LoadStorable<Style>);
            foreach (var style in styles)
            {
                Styles.Add(style);
            }

            var inTrackingStyles = state.Element("InTrackingStyles").Elements().Select(StorageHelper.LoadStorable<Style>);
            foreach (var inTrackingStyle in inTrackingStyles)
            {
                InTrackingStyles.Add(inTrackingStyle);
            }

            // The mode is set through the property last, so a mode that differs from the current
            // one also resets tracking and refreshes with the loaded features.
            TrackMode = state.ReadEnum<TrackMode>("TrackMode");
        }

        /// <inheritdoc/>
        public override XElement SaveAsXml()
        {
            var xElement = base.SaveAsXml();

            // These element names match the ones LoadFromXml reads.
            xElement.AppendEnumerable<Feature>("Features", Features, StorageHelper.SaveStorable);
            xElement.AppendEnumerable<Style>("Styles", Styles, StorageHelper.SaveStorable);
            xElement.AppendEnumerable<Style>("InTrackingStyles", InTrackingStyles, StorageHelper.SaveStorable);
            xElement.AppendEnum("TrackMode", TrackMode);

            return xElement;
        }

        /// <inheritdoc/>
        protected override void RefreshCore()
        {
            // With neither vertices nor finished features, the images are detached instead of
            // drawing empty bitmaps. Otherwise both bitmaps are wiped and rebuilt, the preview
            // from the stored _endCoord.
            if (_geoCoords.Count == 0 && _memoryLayer.Features.Count == 0)
            {
                _image.Source = null;
                _inTrackingImage.Source = null;
            }
            else
            {
                _renderTargetBitmap?.Clear();
                _inTrackingRenderTargetBitmap?.Clear();
                UpdateImage(_memoryLayer, ref _renderTargetBitmap);
                UpdateInTrackGeometry(_endCoord);
            }
        }

        /// <summary>
        /// 跟踪完成后，激发 <see cref="TrackingCompleted"/> 事件。
        /// </summary>
        /// <param name="e">包含事件数据的 <see cref="TrackingCompletedEventArgs"/>。</param>
        protected virtual void OnTrackFinished(TrackingCompletedEventArgs e)
        {
            TrackingCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// 跟踪坐标变化后，激发 <see cref="TrackingCoordinateChanged"/> 事件。
        /// </summary>
        /// <param name="e">包含事件数据的 <see cref="TrackingCoordinateChangedEventArgs"/>。</param>
        protected virtual void OnTrackingCoordinateChanged(TrackingCoordinateChangedEventArgs e)
        {
            TrackingCoordinateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// 更新追踪的图形。
        /// </summary>
        /// <param name="coord">当前移动的坐标。</param>
        private void UpdateInTrackGeometry(GeoCoordinate coord)
        {
            // Stores the end point even when nothing ends up drawn, so a later refresh reuses it.
            _endCoord = coord;
            _inTrackingRenderTargetBitmap?.Clear();
            _inTrackingLayer.Features.Clear();

            var geometry = GetResultGeometry(_endCoord);
            // Nothing is previewed without a first vertex, with a null end point, or in None mode,
            // where GetResultGeometry yields null; the preview bitmap was already cleared above.
            if (_geoCoords.Count == 0 || geometry == null)
            {
                return;
            }

            // The layer holds the result shape plus a point at the cursor, which the symbol style
            // marks. Example: polygon vertices A and B with the cursor at C give polygon A-B-C and
            // a point at C.
            var feature = new Feature(geometry);
            _inTrackingLayer.Features.Add(feature);
            _inTrackingLayer.Features.Add(new Feature(new GeoPoint(_endCoord)));

            // Subscribers get the cursor coordinate and the preview feature before the bitmap is
            // redrawn.
            var args = new TrackingCoordinateChangedEventArgs(coord, feature);
            OnTrackingCoordinateChanged(args);

            UpdateImage(_inTrackingLayer, ref _inTrackingRenderTargetBitmap);
        }

        private void UpdateImage(MemoryLayer memoryLayer, ref RenderTargetBitmap renderTargetBitmap)
        {
            if (ManipulationTile.ActualWidth == 0d)
            {
                // 在使用 XAML 进行设计时会出现这种情况。
                return;
            }

            // The bitmap is made when it is absent or when its pixel width differs from the tile's
            // Width. It is sized from Width and Height truncated to int, and only when both are
            // positive.
            if (renderTargetBitmap == null || renderTargetBitmap.PixelWidth != (int)ManipulationTile.Width)
            {
                if (ManipulationTile.Width > 0 && ManipulationTile.Height > 0)
                {
                    renderTargetBitmap = new RenderTargetBitmap((int)ManipulationTile.Width, (int)ManipulationTile.Height, DotsPerInch, DotsPerInch, PixelFormats.Default);
                }
            }
            // An empty layer skips drawing, leaving the bitmap as the caller cleared it.
            if (!memoryLayer.IsEmpty)
            {
                var renderer = new WpfRenderer(renderTargetBitmap, MapInfo.DrawingBound, MapInfo.MapUnit);
                renderer.Open();
                memoryLayer.Draw(renderer);
                renderer.Close();
            }
            // Because the bitmap is passed by ref, a newly made one is already stored in the
            // matching field, so these reference checks choose which Image shows it.
            if (renderTargetBitmap == _renderTargetBitmap)
            {
                _image.Source = _renderTargetBitmap;
            }
            else if (renderTargetBitmap == _inTrackingRenderTargetBitmap)
            {
                _inTrackingImage.Source = _inTrackingRenderTargetBitmap;
            }
        }

        /// <summary>
        /// 通过给定的坐标，获取跟踪结果图形。
        /// </summary>
        /// <param name="coord">跟踪坐标。</param>
        /// <returns>获取的几何图形。</returns>
        private Geometry GetResultGeometry(GeoCoordinate coord)
        {
            if (coord == null)
            {
                return null;
            }

            Geometry geometry = null;
            switch (TrackMode)
            {
                case TrackMode.None:
                    geometry = null;
                    break;

                case TrackMode.Point:
                    geometry = new GeoPoint(coord);
                    break;

                case TrackMode.Line:
                    // The end coordinate is appended after the vertices without changing
                    // _geoCoords. Example: Line with vertices A and B and end C gives the
                    // three-point line A-B-C.
                    geometry = new GeoLine(_geoCoords.Concat(new GeoCoordinate[] { coord }));
                    break;

                case TrackMode.Polygon:
                    geometry = new GeoPolygon(_geoCoords.Concat(new GeoCoordinate[] { coord }));
                    break;
            }

            // A picked polygon exists only in polygon mode, so geometry here is the drawn polygon.
            // Its outer ring is added as an inner ring of a clone, which leaves the picked
            // feature's own geometry untouched until the shape is finished.
            if (_sourceFeature != null)
            {
                // 反转闭合图形。
                var polygon = geometry as GeoPolygon;
                geometry = _sourceFeature.Geometry.Clone();
                (geometry as GeoPolygon).InnerRings.Add(polygon.OuterRing);
            }

            return geometry;
        }

        private int GetTrackMinCount(TrackMode mode)
        {
            var result = 0;

            // Minimum vertex count for the current TrackMode property: 2 for Line, 3 for Polygon,
            // 1 for Point and 0 for None.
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

                case TrackMode.None:
                    break;
            }

            return result;
        }
    }
}
