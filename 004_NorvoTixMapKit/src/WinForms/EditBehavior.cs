/*
 * Lets the user select, move, resize, rotate and reshape vector features on a map with the mouse.
 * Features live in a keyed collection, and a list of ids marks which of them are selected.
 * Invalidate sorts them into two memory layers: unselected ones are rendered once into a cached
 * bitmap, while selected ones are drawn live on each frame with their handles on top. Mouse-down
 * hit-tests pick a drag mode, mouse-move applies that mode's change to the selected geometries in
 * place, and mouse-up ends the drag. A click changes the selection, and a double-click deletes the
 * vertices under the pointer. Changes to either collection set a dirty flag, which makes DrawCore
 * rebuild both layers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WinForms
{
    public class EditBehavior : MouseBehavior
    {
        /// <summary>
        /// Layer for the selected features. DrawCore draws it directly on each frame, so drag
        /// changes show without rebuilding the cache.
        /// </summary>
        MemoryLayer _memFeatureEditing;
        /// <summary>
        /// Layer for the unselected features. Invalidate renders it into the _memberHost bitmap,
        /// and it is not redrawn per frame.
        /// </summary>
        MemoryLayer _memFeatureEditted;
        /// <summary>
        /// Holds the cached bitmap of unselected features, plus the scale, rotation and corner of
        /// the view it was rendered in.
        /// </summary>
        TileHost _memberHost = new TileHost();
        /// <summary>
        /// Dirty flag. Both collection-change handlers set it, Invalidate clears it, and DrawCore
        /// checks it before drawing.
        /// </summary>
        bool _memoryLayerChanged;
        KeyedCollection<Feature> _features = new KeyedCollection<Feature>();
        /// <summary>
        /// Ids of the selected features. Each one must be a key in _features, because
        /// RemoveCoordinate and GetFeatureById index _features with them.
        /// </summary>
        ObservableCollection<string> _inEditingFeatureIds = new ObservableCollection<string>();
        /// <summary>
        /// Current drag mode. Mouse-down hit tests set it, mouse-move reads it, and mouse-up resets
        /// it to None.
        /// </summary>
        InEditingModes _inEditingModes;
        /// <summary>
        /// Despite its name, resize and rotate use this as their pivot: TestResizeRotate sets it to
        /// the centroid of the selection's extent.
        /// </summary>
        GeoPoint _reshapingVertex;
        Feature _reshapingLine;
        /// <summary>
        /// The coordinate being dragged in reshape mode; MoveReshape changes it in place. When
        /// GetLine inserted it, it is the very instance stored in the geometry's coordinate list.
        /// </summary>
        GeoCoordinate _nearestVertex;
        /// <summary>
        /// Latest pointer position in world units. RenderTips uses it to draw the active handle
        /// under the cursor.
        /// </summary>
        GeoCoordinate _currentWorldCoordinate;
        /// <summary>
        /// Screen position of the previous mouse event. Each move measures its delta from here and
        /// then overwrites it, so every transform is an increment, not a total since the press.
        /// </summary>
        ScreenCoordinateF _startMousePosition;
        /// <summary>
        /// Hit-test size in screen pixels. Each test turns it into world length through the current
        /// resolution and takes Math.Abs first, so a negative value acts like a positive one.
        /// </summary>
        double _tolerance;
        PointStyle _reshapingStyle;
        PointStyle _rotationStyle;

        bool _canTranslate;
        bool _canResize;
        bool _canRotate;
        bool _canReshape;

        /// <summary>
        /// Turns on all four edit capabilities and sets a 15-pixel tolerance. It then builds the
        /// two layers, which share one style layout but use different colours.
        /// </summary>
        public EditBehavior()
        {
            _canTranslate = true;
            _canResize = true;
            _canRotate = true;
            _canReshape = true;
            _inEditingModes = InEditingModes.None;
            _tolerance = 15;

            // These handlers only set the dirty flag, so any add, remove or clear on either
            // collection leads to a rebuild on the next draw.
            _features.CollectionChanged += _features_CollectionChanged;
            _inEditingFeatureIds.CollectionChanged += _inEditingFeatureIds_CollectionChanged;

            GeoColor yellowGreen = GeoColors.YellowGreen;
            GeoColor transWhite = GeoColor.FromRgba(255, 255, 255, 150);
            _memFeatureEditing = new MemoryLayer();
            _memFeatureEditing.Open();
            _memFeatureEditing.Styles.Add(new FillStyle(new GeoSolidBrush(transWhite), new GeoPen(yellowGreen, 2)));
            // The wider white line is added before the narrower coloured one, so lines get a light
            // outline around them.
            _memFeatureEditing.Styles.Add(new LineStyle(GeoColors.White, 4));
            _memFeatureEditing.Styles.Add(new LineStyle(yellowGreen, 2));
            _memFeatureEditing.Styles.Add(new SymbolStyle(SymbolType.Circle, yellowGreen, new GeoPen(GeoColors.White, 1), 12));

            GeoColor blue = GeoColor.FromRgba(88, 170, 211);
            GeoColor lightWhite = GeoColor.FromRgba(255, 255, 255, 180);
            _memFeatureEditted = new MemoryLayer();
            _memFeatureEditted.Open();
            _memFeatureEditted.Styles.Add(new FillStyle(new GeoSolidBrush(lightWhite), new GeoPen(blue, 2)));
            _memFeatureEditted.Styles.Add(new LineStyle(GeoColors.White, 4));
            _memFeatureEditted.Styles.Add(new LineStyle(blue, 2));
            _memFeatureEditted.Styles.Add(new SymbolStyle(SymbolType.Circle, blue, new GeoPen(GeoColors.White, 1), 12));

            _reshapingStyle = new SymbolStyle(SymbolType.Circle, yellowGreen, new GeoPen(GeoColors.White, 1), 12);
            GeoImage image = new GeoImage(Properties.Resources.rotateScale);
            _rotationStyle = new IconStyle(image);
            // TestResizeRotate adds the same offset when it hit-tests, so changing OffsetX or
            // OffsetY moves both the drawn icon and its clickable area.
            _rotationStyle.OffsetY = 15;
        }

        public KeyedCollection<Feature> Features
        {
            get { return _features; }
        }

        /// <summary>
        /// Exposes the observable collection under its base type. Edits made through this property
        /// still raise CollectionChanged and mark the layers dirty.
        /// </summary>
        public Collection<string> InEditingFeatureIds
        {
            get { return _inEditingFeatureIds; }
        }

        public PointStyle ReshapingStyle
        {
            get { return _reshapingStyle; }
            set { _reshapingStyle = value; }
        }

        public PointStyle RotationStyle
        {
            get { return _rotationStyle; }
            set { _rotationStyle = value; }
        }

        /// <summary>
        /// Given in screen pixels, so the area that hit tests cover on the ground shrinks as the
        /// map zooms in.
        /// </summary>
        public double ToleranceInPixel
        {
            get { return _tolerance; }
            set { _tolerance = value; }
        }

        public Collection<Style> InEditingStyles
        {
            get { return _memFeatureEditing.Styles; }
        }

        public Collection<Style> EditingStyles
        {
            get { return _memFeatureEditted.Styles; }
        }

        public bool CanTranslate
        {
            get
            {
                return _canTranslate;
            }
            set
            {
                _canTranslate = value;
            }
        }

        public bool CanResize
        {
            get
            {
                return _canResize;
            }
            set
            {
                _canResize = value;
            }
        }

        public bool CanRotate
        {
            get
            {
                return _canRotate;
            }
            set
            {
                _canRotate = value;
            }
        }

        public bool CanReshape
        {
            get
            {
                return _canReshape;
            }
            set
            {
                _canReshape = value;
            }
        }

        protected InEditingModes InEditingModes
        {
            get { return _inEditingModes; }
        }

        #region Methods

        /// <summary>
        /// Rebuilds both layers from _features and the selection ids, then renders the unselected
        /// layer into the cached bitmap.
        /// </summary>
        public override void Invalidate()
        {
            _memFeatureEditted.Features.Clear();
            _memFeatureEditing.Features.Clear();
            foreach (Feature fn in _features)
            {
                if (_inEditingFeatureIds.Contains(fn.Id))
                {
                    _memFeatureEditing.Features.Add(fn);
                }
                else
                {
                    _memFeatureEditted.Features.Add(fn);
                }
            }

            // Sorting the features into layers happens even without MapInfo, but rendering the
            // cache needs screen size and scale, so that part is skipped.
            if (MapInfo == null) return;

            // The bitmap is reused unless the screen size has changed, which avoids reallocating
            // it on every rebuild.
            if (_memberHost.Bitmap == null || _memberHost.Bitmap.Width != MapInfo.ScreenWidth || _memberHost.Bitmap.Height != MapInfo.ScreenHeight)
            {
                _memberHost.Bitmap = new Bitmap((int)MapInfo.ScreenWidth, (int)MapInfo.ScreenHeight);
            }

            _memberHost.Bitmap.Clear();
            RenderLayer(_memFeatureEditted, _memberHost.Bitmap);
            // The view state saved here is the one the bitmap was drawn in. The upper-left corner
            // is rotated about the map centre by the map rotation.
            _memberHost.WorldScale = MapInfo.CurrentScale;
            _memberHost.Rotation = MapInfo.Rotation;
            _memberHost.WorldUpperLeft = MapInfo.CurrentBound.UpperLeft.Clone();
            _memberHost.WorldUpperLeft.Rotate(MapInfo.Rotation, MapInfo.CurrentCenter.ToCoordinate());

            // Geometry changes made while dragging do not touch either collection, so they leave
            // this flag unchanged.
            _memoryLayerChanged = false;
        }

        /// <summary>
        /// Hit-tests every feature, not just the selected ones, with a tolerance box around the
        /// click. The first feature it meets becomes selected.
        /// </summary>
        public override MouseBehaviorResult OnMapClick(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapClick(e);
            if (_memFeatureEditted.Features.Count > 0 ||
                _memFeatureEditing.Features.Count > 0)
            {
                double mapScale = GeoConversion.ConvertToResolution(MapInfo.CurrentScale, MapInfo.MapUnit);
                double toleranceInWorldLength = Math.Abs(_tolerance);
                var singleTapBuffer = GeoBound.Create(e.WorldCoordinate, mapScale, toleranceInWorldLength, toleranceInWorldLength);

                Feature editingFeature = _features.FirstOrDefault(f => f.Geometry.Intersects(singleTapBuffer));

                // The click is taken over only if there is a selection to change. Clicking empty
                // space with nothing selected leaves the result from the base class unchanged.
                if (_inEditingFeatureIds.Count > 0 || editingFeature != null)
                {
                    // Without Shift the old selection is dropped, so clicking empty space
                    // deselects everything. With Shift the hit feature is added to the selection,
                    // and a feature that is already selected stays selected.
                    if (!MapHelper.HasKey(Keys.Shift))
                    {
                        _inEditingFeatureIds.Clear();
                    }

                    if (editingFeature != null && !_inEditingFeatureIds.Contains(editingFeature.Id))
                    {
                        _inEditingFeatureIds.Add(editingFeature.Id);
                    }

                    result.Handled = true;
                    result.IsInvalidate = true;
                    Refresh();
                }
            }

            return result;
        }

        /// <summary>
        /// Always asks for a redraw. Whether the event counts as handled depends on
        /// RemoveCoordinate, which returns true whenever a selection exists.
        /// </summary>
        public override MouseBehaviorResult OnMapDoubleClick(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapDoubleClick(e);
            result.Handled = RemoveCoordinate(e);

            result.IsInvalidate = true;
            return result;
        }

        public override MouseBehaviorResult OnMapMouseMove(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseMove(e);
            // The event counts as handled and needs a redraw only while a drag started at
            // mouse-down is still in progress.
            result.Handled = result.IsInvalidate = _inEditingModes != InEditingModes.None;
            _currentWorldCoordinate = e.WorldCoordinate;

            if (InEditingModes.HasFlag(InEditingModes.Translate)) MoveTranslate(e);
            if (InEditingModes.HasFlag(InEditingModes.Reshape)) MoveReshape(e);
            // TestResizeRotate sets the Rotation and Resize flags together. Joining them with ||
            // makes MoveResizeRotate run once per move, not twice.
            if (InEditingModes.HasFlag(InEditingModes.Rotation) || InEditingModes.HasFlag(InEditingModes.Resize)) MoveResizeRotate(e);

            return result;
        }

        public override MouseBehaviorResult OnMapMouseDown(MapMouseEventArgs e)
        {
            // Saved before anything else, so the first move's delta is measured from the press
            // point.
            _startMousePosition = e.ScreenCoordinate;
            MouseBehaviorResult result = base.OnMapMouseDown(e);

            double mapScale = GeoConversion.ConvertToResolution(MapInfo.CurrentScale, MapInfo.MapUnit);
            double toleranceInWorldLength = Math.Abs(_tolerance);
            var touchDownBuffer = GeoBound.Create(e.WorldCoordinate, mapScale, toleranceInWorldLength, toleranceInWorldLength);
            // The short-circuit order decides priority: grabbing a vertex beats inserting a vertex
            // on an edge, which beats translating, which beats the resize/rotate handle. The first
            // test that matches sets _inEditingModes, and the rest are skipped.
            if (_memFeatureEditing.Features.Count > 0)
            {
                if (GetReshapePoint(touchDownBuffer)
                    || GetLine(e.WorldCoordinate, touchDownBuffer)
                    || TestTranslate(touchDownBuffer)
                    || TestResizeRotate(e.WorldCoordinate, mapScale))
                {
                    result.Handled = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Ends any drag. Handled is true only if a mode was active, and the references into the
        /// dragged geometry are dropped so the next press starts clean.
        /// </summary>
        public override MouseBehaviorResult OnMapMouseUp(MapMouseEventArgs e)
        {
            MouseBehaviorResult result = base.OnMapMouseUp(e);
            result.Handled = _inEditingModes != InEditingModes.None;
            result.IsInvalidate = true;
            _reshapingLine = null;
            _reshapingVertex = null;
            _nearestVertex = null;
            _inEditingModes = InEditingModes.None;

            return result;
        }

        /// <summary>
        /// Empties the features, the selection and both layers. It does not reset _inEditingModes
        /// or rebuild the cached bitmap directly; the collection changes mark it dirty instead.
        /// </summary>
        public void Clear()
        {
            _features.Clear();
            _inEditingFeatureIds.Clear();
            _memFeatureEditted.Features.Clear();
            _memFeatureEditing.Features.Clear();
            _nearestVertex = null;
            _reshapingLine = null;
            _reshapingVertex = null;
        }

        /// <summary>
        /// Reads the same element names that SaveAsXml writes. Collections are filled through the
        /// property getters, and a missing point style falls back to the null passed here.
        /// </summary>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);

            StorageHelper.ReadCollection<Feature>(state, "Features", Features, p => StorageHelper.LoadStorable<Feature>(p));
            StorageHelper.ReadCollection<string>(state, "InEditingFeatureIds", InEditingFeatureIds, StorageHelper.LoadText);
            StorageHelper.ReadCollection<Style>(state, "InEditingStyles", InEditingStyles, p => StorageHelper.LoadStorable<Style>(p));
            StorageHelper.ReadCollection<Style>(state, "EditingStyles", EditingStyles, p => StorageHelper.LoadStorable<Style>(p));
            ReshapingStyle = StorageHelper.ReadStorable<PointStyle>(state, "ReshapingStyle", null);
            RotationStyle = StorageHelper.ReadStorable<PointStyle>(state, "RotationStyle", null);
            CanTranslate = StorageHelper.ReadBoolean(state, "CanTranslate");
            CanResize = StorageHelper.ReadBoolean(state, "CanResize");
            CanRotate = StorageHelper.ReadBoolean(state, "CanRotate");
            CanReshape = StorageHelper.ReadBoolean(state, "CanReshape");
        }

        /// <summary>
        /// Writes features, selection ids, both style lists, both point styles and the four
        /// capability flags, under the names LoadFromXml expects.
        /// </summary>
        public override XElement SaveAsXml()
        {
            XElement root = base.SaveAsXml();

            StorageHelper.AppendEnumerable<Feature>(root, "Features", Features, StorageHelper.SaveStorable);
            StorageHelper.AppendEnumerable<string>(root, "InEditingFeatureIds", InEditingFeatureIds, StorageHelper.SaveText);
            StorageHelper.AppendEnumerable<Style>(root, "InEditingStyles", InEditingStyles, StorageHelper.SaveStorable);
            StorageHelper.AppendEnumerable<Style>(root, "EditingStyles", EditingStyles, StorageHelper.SaveStorable);
            StorageHelper.AppendStorable(root, "ReshapingStyle", ReshapingStyle);
            StorageHelper.AppendStorable(root, "RotationStyle", RotationStyle);
            StorageHelper.AppendBoolean(root, "CanTranslate", CanTranslate);
            StorageHelper.AppendBoolean(root, "CanResize", CanResize);
            StorageHelper.AppendBoolean(root, "CanRotate", CanRotate);
            StorageHelper.AppendBoolean(root, "CanReshape", CanReshape);

            return root;
        }

        /// <summary>
        /// Draws in two passes: first the cached bitmap of unselected features, then the selected
        /// features and their handles, rendered fresh under a rotation about the screen centre.
        /// </summary>
        protected override void DrawCore(Graphics g, MapInfo mapInfo)
        {
            // Rebuilds the layers and cache only when a collection has changed since the last
            // Invalidate.
            if (_memoryLayerChanged) Invalidate();
            _memberHost.Draw(g, mapInfo, null);

            try
            {
                GraphicsRenderTarget renderTarget = new GraphicsRenderTarget(g, (int)mapInfo.ScreenWidth, (int)mapInfo.ScreenHeight);

                Matrix matrix = new Matrix();
                matrix.RotateAt((float)mapInfo.Rotation, new PointF((float)mapInfo.ScreenWidth / 2f, (float)mapInfo.ScreenHeight / 2f));
                g.Transform = matrix;

                // Handles are drawn only inside this block, so with no selection neither features
                // nor handles appear in the live pass.
                if (!_memFeatureEditing.IsEmpty)
                {
                    Renderer layerRenderer = new GraphicsRenderer(renderTarget, mapInfo.CurrentBound, mapInfo.MapUnit);
                    layerRenderer.Open();
                    _memFeatureEditing.Draw(layerRenderer);
                    RenderTips(layerRenderer);
                    layerRenderer.Close();
                }
            }
            finally
            {
                // Resets the transform to identity even if rendering throws, so later drawing on
                // the same Graphics is not left rotated.
                g.Transform = new Matrix();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _memberHost.Dispose();
            }
        }

        /// <summary>
        /// Draws one layer into the given bitmap using the current MapInfo. Empty layers are
        /// skipped, so no Graphics object is created for them.
        /// </summary>
        void RenderLayer(MemoryLayer layer, Bitmap adBitmap)
        {
            if (layer.IsEmpty)
            {
                return;
            }

            using (Graphics g = Graphics.FromImage(adBitmap))
            {
                MapHelper.DrawLayers(g, MapInfo, (renderer) =>
                    {
                        layer.Draw(renderer);
                    });
            }
        }

        // Draw the vertex handles and the resize/rotate handle
        void RenderTips(Renderer renderer)
        {
            // When idle, shows a vertex handle on each vertex of every non-point selected feature,
            // plus the resize/rotate icon at the lower-left corner of the selection's extent.
            if (_inEditingModes == InEditingModes.None)
            {
                foreach (Feature feature in _memFeatureEditing.Features)
                {
                    // Only Polyline and Polygon.
                    if (feature.Geometry.WellKnownType != WellKnownType.Point && CanReshape)
                    {
                        IEnumerable<Feature> toleranceFeatures = feature.Geometry.GetVertices().Select(c => new Feature(new GeoPoint(c)));
                        _reshapingStyle.Draw(toleranceFeatures, renderer);
                    }
                }

                GeoBound extent = GeoBound.CreateToInclude(_memFeatureEditing.Features);
                if (CanRotate || CanResize)
                {
                    Feature firstFeature = _memFeatureEditing.Features.FirstOrDefault();
                    // The icon is shown for a selection of several features or of one line or
                    // polygon. A single selected point gets no icon.
                    if (extent != null && ((_memFeatureEditing.Features.Count > 1) || firstFeature == null || (firstFeature.Geometry.WellKnownType != WellKnownType.Point)))
                    {
                        Feature rotationTest = new Feature(new GeoPoint(extent.LowerLeft));
                        _rotationStyle.Draw(new[] { rotationTest }, renderer);
                    }
                }
            }

            // During a resize/rotate drag, the icon follows the cursor with its offsets set to
            // zero, so it sits exactly under the pointer. The original offsets are put back
            // afterwards because TestResizeRotate relies on them.
            if (_inEditingModes.HasFlag(InEditingModes.Rotation) || _inEditingModes.HasFlag(InEditingModes.Resize))
            {
                float oriOffsetX = _rotationStyle.OffsetX;
                float oriOffsetY = _rotationStyle.OffsetY;
                _rotationStyle.OffsetX = 0;
                _rotationStyle.OffsetY = 0;
                _rotationStyle.Draw(new[] { new Feature(new GeoPoint(_currentWorldCoordinate)) }, renderer);
                _rotationStyle.OffsetX = oriOffsetX;
                _rotationStyle.OffsetY = oriOffsetY;
            }

            // During a reshape drag, one vertex handle is drawn at the cursor to mark the vertex
            // being moved.
            if (_inEditingModes.HasFlag(InEditingModes.Reshape))
            {
                var features = new[] { new Feature(new GeoPoint(_currentWorldCoordinate)) };
                _reshapingStyle.Draw(features, renderer);
            }
        }

        /// <summary>
        /// Moves every selected geometry by the world-space equivalent of the pointer movement
        /// since the previous event.
        /// </summary>
        void MoveTranslate(MapMouseEventArgs e)
        {
            ScreenCoordinateF mouseMove = new ScreenCoordinateF(e.ScreenCoordinate.X - _startMousePosition.X, e.ScreenCoordinate.Y - _startMousePosition.Y);
            _startMousePosition = e.ScreenCoordinate;

            double worldOffsetX;
            double worldOffsetY;
            ConvertoWorldOffset(mouseMove, out worldOffsetX, out worldOffsetY);

            foreach (Feature feature in _memFeatureEditing.Features)
            {
                feature.Geometry.Translate(worldOffsetX, worldOffsetY);
            }
        }

        /// <summary>
        /// Scales and then rotates the selection about the pivot stored in _reshapingVertex, using
        /// the step from the previous pointer position to the current one.
        /// </summary>
        void MoveResizeRotate(MapMouseEventArgs e)
        {
            double mapScale = GeoConversion.ConvertToResolution(MapInfo.CurrentScale, MapInfo.MapUnit);
            // Ten pixels in world units, used as a lower limit on both distances so the scale
            // cannot collapse to zero or blow up near the pivot.
            double tolorenceDistance = 10 * mapScale;

            ScreenCoordinateF mouseMove = new ScreenCoordinateF(e.ScreenCoordinate.X - _startMousePosition.X, e.ScreenCoordinate.Y - _startMousePosition.Y);
            _startMousePosition = e.ScreenCoordinate;

            //Offset value
            double worldOffsetX;
            double worldOffsetY;
            ConvertoWorldOffset(mouseMove, out worldOffsetX, out worldOffsetY);
            // Recovers the previous pointer position in world units by taking this step's world
            // offset away from the current position.
            GeoCoordinate controlerPoint = new GeoCoordinate(e.WorldCoordinate.X - worldOffsetX, e.WorldCoordinate.Y - worldOffsetY);

            // Scale.
            if (CanResize)
            {
                double oldDis = controlerPoint.GetDistanceTo(_reshapingVertex);
                oldDis = oldDis < tolorenceDistance ? tolorenceDistance : oldDis;
                double newDis = e.WorldCoordinate.GetDistanceTo(_reshapingVertex);
                newDis = newDis < tolorenceDistance ? tolorenceDistance : newDis;
                // Example at a resolution of 2: the lower limit is 20. Old distance 50 and new
                // distance 75 give a scale of 1.5. A new distance of 5 is raised to 20, which
                // gives 0.4.
                double scale = newDis / oldDis;
                foreach (Feature feature in _memFeatureEditing.Features)
                {
                    feature.Geometry.ScaleBy(scale, _reshapingVertex);
                }
            }

            // Rotation.
            if (CanRotate)
            {
                double angleA = GetRadian(e.WorldCoordinate.X, e.WorldCoordinate.Y, _reshapingVertex.X, _reshapingVertex.Y);
                double angleB = GetRadian(controlerPoint.X, controlerPoint.Y, _reshapingVertex.X, _reshapingVertex.Y);
                // The difference between the old and new directions from the pivot, converted from
                // radians to degrees. It is applied fresh on each move.
                float currentRotation = (float)((angleA - angleB) * 180.0 / Math.PI);

                foreach (Feature feature in _memFeatureEditing.Features)
                {
                    feature.Geometry.Rotate(currentRotation, _reshapingVertex);
                }
            }
        }

        /// <summary>
        /// Moves the grabbed vertex to the pointer. For a polygon whose first vertex is being
        /// dragged, the matching closing coordinate at the end of the ring is moved as well, which
        /// keeps the ring closed.
        /// </summary>
        void MoveReshape(MapMouseEventArgs e)
        {
            GeoPolygon polygon = _reshapingLine.Geometry as GeoPolygon;
            if (polygon != null)
            {
                GeoCoordinate cooLast = polygon.OuterRing.Coordinates.Last();
                // This comparison runs before _nearestVertex moves. After the move, the two
                // coordinates would no longer be equal.
                if (cooLast.Equals(_nearestVertex))
                {
                    cooLast.X = e.WorldCoordinate.X;
                    cooLast.Y = e.WorldCoordinate.Y;
                }
                else
                {
                    foreach (GeoRing polygonRing in polygon.InnerRings)
                    {
                        GeoCoordinate coordinate = polygonRing.Coordinates.Last();
                        if (coordinate.Equals(_nearestVertex))
                        {
                            coordinate.X = e.WorldCoordinate.X;
                            coordinate.Y = e.WorldCoordinate.Y;
                            break;
                        }
                    }
                }
            }

            _nearestVertex.X = e.WorldCoordinate.X;
            _nearestVertex.Y = e.WorldCoordinate.Y;
        }

        /// <summary>
        /// Deletes every vertex of a selected feature that falls inside the tolerance box, stopping
        /// after the first feature that loses one. If no vertex is hit, the double-click is treated
        /// as a click.
        /// </summary>
        bool RemoveCoordinate(MapMouseEventArgs e)
        {
            if (_inEditingFeatureIds.Count == 0)
            {
                return false;
            }

            if (CanReshape)
            {
                // Remove coordinate.
                double mapScale = GeoConversion.ConvertToResolution(MapInfo.CurrentScale, MapInfo.MapUnit);
                double toleranceInWorldLength = Math.Abs(_tolerance);
                GeoBound touchDownBuffer = GeoBound.Create(e.WorldCoordinate, mapScale, toleranceInWorldLength, toleranceInWorldLength);
                for (int i = 0; i < _inEditingFeatureIds.Count; i++)
                {
                    Feature feature = _features[_inEditingFeatureIds[i]];
                    if (EditCoordinate(touchDownBuffer, feature))
                    {
                        int minNum = GetMinNumberOfCoordinates(feature.Geometry.WellKnownType);

                        // Polygons count the outer ring, closing point included. A triangle stored
                        // as 4 coordinates drops to 3 after one deletion, which is below 4, so the
                        // whole feature is removed. A point is always removed once its vertex is
                        // hit.
                        if ((feature.Geometry is GeoPolygon ? ((GeoPolygon)feature.Geometry).OuterRing.Coordinates.Count : feature.Geometry.GetVertices().Count()) < minNum ||
                            (feature.Geometry is GeoPoint))
                        {
                            _features.Remove(_inEditingFeatureIds[i]);
                            _inEditingFeatureIds.RemoveAt(i);
                        }

                        // The selected layer is rebuilt from the remaining ids, so it no longer
                        // holds a feature that was just deleted.
                        _memFeatureEditing.Features.Clear();
                        _memFeatureEditing.Features.AddRange(_inEditingFeatureIds.Select(GetFeatureById));
                        return true;
                    }
                }
            }

            OnMapClick(new MapMouseEventArgs(e.ScreenCoordinate, e.WorldCoordinate, e.MouseButtons));
            return true;
        }

        /// <summary>
        /// Returns the angle of the direction from (x1,y1) toward (x2,y2), in the range 0 to 2π.
        /// Example: from (0,0) to (1,1), adj and opp are both -1, so Atan gives π/4 and neither
        /// branch changes it.
        /// </summary>
        static double GetRadian(double x1, double y1, double x2, double y2)
        {
            double adj = x1 - x2;
            double opp = y1 - y2;
            double g = Math.Atan(opp / adj);
            if (adj > 0)
            {
                g += Math.PI;
            }
            else if (adj < 0 && opp > 0)
            {
                g += 2 * Math.PI;
            }

            return g;
        }

        /// <summary>
        /// Turns a screen-pixel offset into a world offset. Y is negated because screen Y grows
        /// downward, the result is rotated by the map rotation, and then it is scaled by the
        /// resolution. Example: (10,5) pixels with no rotation at a resolution of 2 gives (20,-10).
        /// </summary>
        void ConvertoWorldOffset(ScreenCoordinateF screenCoordinateOffset, out double x, out double y)
        {
            GeoCoordinate worldOffsetFromOrigin = new GeoCoordinate(screenCoordinateOffset.X, -screenCoordinateOffset.Y);
            worldOffsetFromOrigin.Rotate(MapInfo.Rotation, new GeoCoordinate(0, 0));
            double mapScale = GeoConversion.ConvertToResolution(MapInfo.CurrentScale, MapInfo.MapUnit);
            x = worldOffsetFromOrigin.X * mapScale;
            y = worldOffsetFromOrigin.Y * mapScale;
        }

        /// <summary>
        /// Inserts coo after the start point of the first segment that crosses the box. Example:
        /// for A,B,C, if segment BC is hit, B has index 1 and coo goes in at 2, giving A,B,coo,C.
        /// </summary>
        static bool GetCooNearestVertex(GeoCoordinate coo, GeoBound extent, Collection<GeoCoordinate> coordinates)
        {
            Collection<GeoLine> lines = GetLineStringFromLastPoint(coordinates);
            foreach (GeoLine line in lines)
            {
                if (extent.Intersects(line))
                {
                    int index = coordinates.IndexOf(line.Coordinates[0]);
                    coordinates.Insert(index + 1, coo);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The icon's position is the extent's lower-left corner moved by the icon's pixel offsets
        /// in world units, with Y subtracted to match screen-down. The clickable box is half the
        /// usual tolerance.
        /// </summary>
        bool TestResizeRotate(GeoCoordinate worldLocation, double mapScale)
        {
            if (!_canResize && !_canRotate)
            {
                return false;
            }

            GeoBound extent = GeoBound.CreateToInclude(_memFeatureEditing.Features);
            GeoCoordinate handleWorldLocation = extent.LowerLeft;
            handleWorldLocation.X += _rotationStyle.OffsetX * mapScale;
            handleWorldLocation.Y -= _rotationStyle.OffsetY * mapScale;
            double tolerance = Math.Abs(_tolerance);

            GeoBound rotationThumbBuffer = GeoBound.Create(handleWorldLocation, mapScale, tolerance / 2, tolerance / 2);
            if (rotationThumbBuffer.Contains(new GeoPoint(worldLocation)))
            {
                // The pivot for resize and rotate is the centroid of the extent of all selected
                // features.
                _reshapingVertex = extent.GetCentroid();
                _inEditingModes = InEditingModes.Rotation | InEditingModes.Resize;
            }

            return _inEditingModes.HasFlag(InEditingModes.Rotation) || _inEditingModes.HasFlag(InEditingModes.Resize);
        }

        /// <summary>
        /// Starts a translate drag when any selected feature's geometry meets the tolerance box
        /// around the press.
        /// </summary>
        bool TestTranslate(GeoBound e)
        {
            if (!_canTranslate)
            {
                return false;
            }

            if (_memFeatureEditing.Features.Any(isCoveredByPoint => isCoveredByPoint.Geometry.Intersects(e)))
            {
                _inEditingModes = InEditingModes.Translate;
            }

            return _inEditingModes == InEditingModes.Translate;
        }

        /// <summary>
        /// Grabs the first vertex that lies inside the box, checking non-point selected features in
        /// order, and starts a reshape drag on it.
        /// </summary>
        bool GetReshapePoint(GeoBound extent)
        {
            if (!_canReshape)
            {
                return false;
            }

            foreach (Feature feature in _memFeatureEditing.Features)
            {
                // Only Polyline and Polygon.
                if (feature.Geometry.WellKnownType != WellKnownType.Point)
                {
                    IEnumerable<GeoCoordinate> coordinates = feature.Geometry.GetVertices();
                    foreach (GeoCoordinate coordinate in coordinates)
                    {
                        if (extent.Contains(new GeoPoint(coordinate)))
                        {
                            _reshapingLine = feature;
                            _nearestVertex = coordinate;
                            _inEditingModes = InEditingModes.Reshape;
                            break;
                        }
                    }

                    if (_inEditingModes != InEditingModes.None)
                    {
                        break;
                    }
                }
            }

            return _inEditingModes == InEditingModes.Reshape;
        }

        /// <summary>
        /// If the press is on an edge of a selected line or polygon, a new vertex is inserted there
        /// right away and dragged from then on. A click on an edge without any movement therefore
        /// still adds a vertex.
        /// </summary>
        bool GetLine(GeoCoordinate coordinate, GeoBound extent)
        {
            if (!_canReshape)
            {

                return false;
            }

            foreach (Feature feature in _memFeatureEditing.Features)
            {
                // Only Polyline and Polygon.
                if (feature.Geometry.WellKnownType == WellKnownType.Point)
                {
                    continue;
                }

                List<Collection<GeoCoordinate>> collections = new List<Collection<GeoCoordinate>>();

                // Only LineString and Polygon give coordinate lists. Multi-part types fall through
                // with an empty list and are skipped.
                switch (feature.Geometry.WellKnownType)
                {
                    case WellKnownType.LineString:
                        collections.Add(((GeoLine)feature.Geometry).Coordinates);
                        break;

                    case WellKnownType.Polygon:

                        GeoPolygon polygon = (GeoPolygon)feature.Geometry;
                        collections.Add(polygon.OuterRing.Coordinates);
                        foreach (GeoRing polygonRing in polygon.InnerRings)
                        {
                            collections.Add(polygonRing.Coordinates);
                        }
                        break;
                }

                foreach (Collection<GeoCoordinate> coordinates in collections)
                {
                    if (!GetCooNearestVertex(coordinate, extent, coordinates))
                    {
                        continue;
                    }

                    _reshapingLine = feature;
                    _nearestVertex = coordinate;
                    _inEditingModes = InEditingModes.Reshape;
                    break;
                }
                if (_inEditingModes != InEditingModes.None)
                {
                    break;
                }
            }

            return _inEditingModes == InEditingModes.Reshape;
        }

        /// <summary>
        /// Splits a coordinate sequence into two-point lines that share their endpoints. A,B,C
        /// gives AB and BC, and an empty or one-point input gives no lines.
        /// </summary>
        static Collection<GeoLine> GetLineStringFromLastPoint(IEnumerable<GeoCoordinate> coordinates)
        {
            Collection<GeoLine> lines = new Collection<GeoLine>();
            GeoLine line = null;
            foreach (GeoCoordinate coo in coordinates)
            {
                if (line == null)
                {
                    line = new GeoLine();
                    line.Coordinates.Add(coo);
                    continue;
                }

                line.Coordinates.Add(coo);
                lines.Add(line);

                // Starts the next line at this point.
                line = new GeoLine();
                line.Coordinates.Add(coo);
            }
            return lines;
        }

        /// <summary>
        /// Loops over a snapshot array because the removals change the underlying coordinate list.
        /// Every vertex inside the box is removed, not just the first.
        /// </summary>
        bool EditCoordinate(GeoBound e, Feature fn)
        {
            bool getContain = false;
            foreach (GeoCoordinate coo in fn.Geometry.GetVertices().ToArray())
            {
                if (e.Contains(new GeoPoint(coo)))
                {
                    EditCoordinate(fn, coo);
                    getContain = true;
                }
            }

            return getContain;
        }

        /// <summary>
        /// Removes one coordinate from a line, or from the polygon ring that contains it, checking
        /// the outer ring first. An inner ring that falls below the polygon minimum is dropped. A
        /// too-small outer ring is left for RemoveCoordinate to handle.
        /// </summary>
        static void EditCoordinate(Feature fs, GeoCoordinate coo)
        {
            switch (fs.Geometry.WellKnownType)
            {
                case WellKnownType.LineString:
                    (fs.Geometry as GeoLine).Coordinates.Remove(coo);
                    break;

                case WellKnownType.Polygon:

                    GeoPolygon polygon = fs.Geometry as GeoPolygon;
                    if (polygon.OuterRing.Coordinates.Contains(coo))
                    {
                        EditCoordinate(coo, polygon.OuterRing);
                        return;
                    }

                    for (int j = 0; j < polygon.InnerRings.Count; j++)
                    {
                        GeoRing ring = polygon.InnerRings[j];
                        if (!ring.Coordinates.Contains(coo))
                        {
                            continue;
                        }

                        EditCoordinate(coo, ring);
                        int minNum = GetMinNumberOfCoordinates(fs.Geometry.WellKnownType);
                        if (ring.Coordinates.Count >= minNum)
                        {
                            break;
                        }

                        polygon.InnerRings.Remove(ring);
                        break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Removes the first coordinate equal to coo. If that coordinate was also the ring's
        /// closing point, the ring is closed again on the new first point. Example: A,B,C,A minus A
        /// gives B,C,A, then B,C, then B,C,B.
        /// </summary>
        static void EditCoordinate(GeoCoordinate coo, GeoRing ring)
        {
            ring.Coordinates.Remove(coo);
            if (ring.Coordinates.Count == 0) return;
            var cooLast = ring.Coordinates.Last();
            if (coo.Equals(cooLast))
            {
                ring.Coordinates.Remove(cooLast);
                if (ring.Coordinates.Count > 0) ring.Coordinates.Add(ring.Coordinates.First().Clone());
            }
        }

        /// <summary>
        /// A polygon needs 4 coordinates: three corners plus the closing copy of the first. Unknown
        /// types return 0, so they are never removed for being too small.
        /// </summary>
        static int GetMinNumberOfCoordinates(WellKnownType featureType)
        {
            // A feature needs to have at least 1 Pt to exist.
            int minNum = 0;
            switch (featureType)
            {
                case WellKnownType.Point:
                case WellKnownType.MultiPoint:
                case WellKnownType.GeometryCollection:
                    minNum = 1;
                    break;
                case WellKnownType.LineString:
                case WellKnownType.MultiLineString:
                    minNum = 2;
                    break;
                case WellKnownType.Polygon:
                case WellKnownType.MultiPolygon:
                    minNum = 4;
                    break;
                case WellKnownType.Unknown:
                    break;
            }

            return minNum;
        }

        // Event Handler
        void _features_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _memoryLayerChanged = true;
        }

        void _inEditingFeatureIds_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _memoryLayerChanged = true;
        }

        /// <summary>
        /// Looks up a selected feature by its key. RemoveCoordinate uses it to refill the selected
        /// layer from the ids.
        /// </summary>
        Feature GetFeatureById(string id)
        {
            return _features[id];
        }

        #endregion
    }
}
