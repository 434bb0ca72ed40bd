/*
 * Lets the user select, move, rotate, scale and reshape map features on a WPF overlay. Every
 * feature lives in Features, keyed by id, and the ids in InEditingFeatureIds mark the selection.
 * RefreshCore splits the features into two memory layers, draws the unselected ones into one
 * bitmap tile, and draws the selected ones, with their vertex and rotation handles, into a second
 * tile. A click picks features (Shift adds to the selection), and a mouse-down chooses one drag
 * mode in a fixed order. Mouse-moves then apply that mode to the selected geometries in world
 * units and redraw only the selected tile, while mouse-up clears the drag state and recomputes the
 * selection bound. A double-click deletes vertices under the pointer and drops features that fall
 * below a minimum vertex count, and the whole state round-trips through XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Utilities;

using Style = NorvoTix.MapKit.Symbologies.Style;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Sets Handled on a result whenever it consumes a pointer event, so the other outcomes are
    /// left to whatever the base class returned.
    /// </summary>
    public class EditBehavior : ManipulationBehavior
    {
        #region Fields

        /// <summary>
        /// Holds the selected features, meaning those whose id is in inEditingFeatureIds; it is
        /// rebuilt by RefreshCore and is the layer that every drag mutates.
        /// </summary>
        private MemoryLayer memoryLayerInEditing;
        /// <summary>
        /// Receives the drawing of memoryLayerInManipulating (the unselected features) and is shown
        /// through tileInEditing.
        /// </summary>
        private RenderTargetBitmap bitmapInEditing;
        private Image tileInEditing;

        /// <summary>
        /// Holds every feature whose id is not selected; RefreshCore fills it, and it is drawn once
        /// per refresh rather than on every mouse-move.
        /// </summary>
        private MemoryLayer memoryLayerInManipulating;
        /// <summary>
        /// Receives the selected layer plus its handles, is cleared and redrawn on each drag step,
        /// and is shown through tileInManipulating.
        /// </summary>
        private RenderTargetBitmap bitmapInManipulating;
        private Image tileInManipulating;

        /// <summary>
        /// The full set of editable features; ids in inEditingFeatureIds index into it, so an id
        /// with no matching feature is never drawn.
        /// </summary>
        private KeyedCollection<Feature> features;
        private Collection<string> inEditingFeatureIds;

        /// <summary>
        /// Current drag mode. It is chosen on mouse-down by the QualifiedFor* methods and reset to
        /// None on mouse-up, and None means pointer moves are not consumed.
        /// </summary>
        private InEditingModes inManipulatingModes;
        /// <summary>
        /// Pivot for rotating and scaling, set to the centroid of inEditingBound when the rotation
        /// handle is hit.
        /// </summary>
        private GeoPoint anchors;
        /// <summary>
        /// Union of the selected features' bounds; its LowerLeft corner positions the rotation
        /// handle.
        /// </summary>
        private GeoBound inEditingBound;
        private Feature currentFeature;
        /// <summary>
        /// The vertex object being dragged in Reshape mode; it is moved in place on every
        /// mouse-move.
        /// </summary>
        private GeoCoordinate coordinateBeReshaped;

        /// <summary>
        /// Pick radius in screen pixels; every use goes through Math.Abs, so a negative value acts
        /// like its positive.
        /// </summary>
        private double toleranceInPixel;

        private PointStyle reshapingStyle;
        private PointStyle rotationStyle;

        private bool canTranslate;
        private bool canResize;
        private bool canRotate;
        private bool canReshape;

        #endregion

        /// <summary>
        /// Enables all four kinds of edit and builds two styled layers that differ only in colour
        /// and fill alpha: yellow-green for selected features and blue for the rest.
        /// </summary>
        public EditBehavior()
        {
            CanTranslate = true;
            CanResize = true;
            CanRotate = true;
            CanReshape = true;

            inManipulatingModes = InEditingModes.None;
            toleranceInPixel = 15;

            features = new KeyedCollection<Feature>();
            inEditingFeatureIds = new Collection<string>();

            GeoColor inEditingColor = GeoColors.YellowGreen;
            var fillColor = GeoColor.FromRgba(255, 255, 255, 150);
            memoryLayerInEditing = new MemoryLayer();
            memoryLayerInEditing.Open();
            memoryLayerInEditing.Styles.Add(new FillStyle(new GeoSolidBrush(fillColor), new GeoPen(inEditingColor, 2)));
            memoryLayerInEditing.Styles.Add(new LineStyle(GeoColors.White, 4));
            memoryLayerInEditing.Styles.Add(new LineStyle(inEditingColor, 2));
            memoryLayerInEditing.Styles.Add(new SymbolStyle(SymbolType.Circle, inEditingColor, new GeoPen(GeoColors.White, 1), 12));

            // 不在编辑的 Feature
            GeoColor notInEditingColor = GeoColor.FromRgba(88, 170, 211);
            var notInEditingFillColor = GeoColor.FromRgba(255, 255, 255, 180);
            memoryLayerInManipulating = new MemoryLayer();
            memoryLayerInManipulating.Open();
            memoryLayerInManipulating.Styles.Add(new FillStyle(new GeoSolidBrush(notInEditingFillColor), new GeoPen(notInEditingColor, 2)));
            memoryLayerInManipulating.Styles.Add(new LineStyle(GeoColors.White, 4));
            memoryLayerInManipulating.Styles.Add(new LineStyle(notInEditingColor, 2));
            memoryLayerInManipulating.Styles.Add(new SymbolStyle(SymbolType.Circle, notInEditingColor, new GeoPen(GeoColors.White, 1), 12));

            ReshapingStyle = new SymbolStyle(SymbolType.Circle, inEditingColor, new GeoPen(GeoColors.White, 1), 12);
            // The rotate/scale icon is read from a packed WPF resource, so construction needs that
            // resource to be present in the named assembly.
            var icon = new GeoImage(Application.GetResourceStream(new Uri("/EvnoVik.Wpf;component/Images/rotateScale.png", UriKind.Relative)).Stream);
            RotationStyle = new IconStyle(icon);
            // Draws the icon 15 units of screen offset away from the bound's corner;
            // QualifiedForScalingAndRotating applies the same offset when hit-testing, so the two
            // must stay in step.
            RotationStyle.OffsetY = 15;

            // Both images ignore hit testing so that pointer input reaches the map beneath; the
            // selected-features image is added second.
            tileInEditing = new Image();
            tileInEditing.IsHitTestVisible = false;
            ManipulationTile.Children.Add(tileInEditing);

            tileInManipulating = new Image();
            tileInManipulating.IsHitTestVisible = false;
            ManipulationTile.Children.Add(tileInManipulating);
        }

        #region Event

        /// <summary>
        /// Does nothing until RefreshCore has filled at least one layer, so features added to
        /// Features cannot be picked before a refresh.
        /// </summary>
        public override ManipulationBehaviorResult OnMapClick(MapClickEventArgs e)
        {
            var result = base.OnMapClick(e);
            if (memoryLayerInManipulating.Features.Count > 0 || memoryLayerInEditing.Features.Count > 0)
            {
                // Converts the scale to world units per pixel, so that toleranceInPixel pixels
                // become a world-space box around the click.
                var scale = GeoConversion.ConvertToResolution(this.MapInfo.CurrentScale, this.MapInfo.MapUnit);
                var toleranceX = Math.Abs(toleranceInPixel);
                var singleTapBuffer = GeoBound.Create(e.WorldCoordinate, scale, toleranceX, toleranceX);
                // Searches all features, selected or not, and takes the first one hit, so with
                // overlapping features only the earliest in the collection is picked.
                var notInEditingFeature = features.FirstOrDefault(f => f.Geometry.Intersects(singleTapBuffer));
                // With nothing selected and nothing hit, the click is left unhandled; otherwise
                // even a click on empty space is consumed.
                if (inEditingFeatureIds.Count > 0 || (notInEditingFeature != null))
                {
                    // A click without Shift replaces the selection (or clears it when nothing is
                    // hit), while Shift adds to it and keeps the existing bound.
                    if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                    {
                        inEditingFeatureIds.Clear();
                        inEditingBound = null;
                    }

                    if (notInEditingFeature != null)
                    {
                        if (!inEditingFeatureIds.Contains(notInEditingFeature.Id))
                        {
                            inEditingFeatureIds.Add(notInEditingFeature.Id);
                        }
                        // feature 可能出现转至，因此取包围盒
                        if (inEditingBound == null)
                        {
                            inEditingBound = notInEditingFeature?.GetBound();
                        }
                        else
                        {
                            inEditingBound.Expand(notInEditingFeature.GetBound());
                        }
                    }
                    // Handled is set and the layers are rebuilt even when a Shift-click on empty
                    // space changed nothing.
                    result.Handled = true;
                    RefreshCore();
                }
            }
            return result;
        }

        public override ManipulationBehaviorResult OnMapDoubleClick(MapDoubleClickEventArgs e)
        {
            var result = base.OnMapDoubleClick(e);
            // The double-click counts as handled only if some features are selected; see
            // DoEditingOnMapDoubleClick.
            result.Handled = DoEditingOnMapDoubleClick(e);
            return result;
        }

        public override ManipulationBehaviorResult OnMapMouseMove(MapMouseMoveEventArgs e)
        {
            var result = base.OnMapMouseMove(e);
            // Moves are consumed only while a drag mode is active, so plain hovering passes
            // through.
            result.Handled = (inManipulatingModes != InEditingModes.None);
            // Only manipulation deltas carry the screen translation that the transform methods
            // read, so moves without them change nothing.
            if (e.OriginalManipulationEventArgs != null)
            {
                if (inManipulatingModes != InEditingModes.None)
                {
                    // The selected tile is wiped before each step because every mode redraws the
                    // whole selected layer at its new position.
                    bitmapInManipulating.Clear();
                }
                if (inManipulatingModes.HasFlag(InEditingModes.Translate))
                {
                    Translating(e);
                    DrawToTile(memoryLayerInEditing, ref bitmapInManipulating);
                }
                // Rotation and Resize are always set together by QualifiedForScalingAndRotating;
                // RotatingOrScaling then checks CanRotate and CanResize separately.
                if (inManipulatingModes.HasFlag(InEditingModes.Rotation) || inManipulatingModes.HasFlag(InEditingModes.Resize))
                {
                    RotatingOrScaling(e);
                    // During the drag the rotation icon follows the pointer instead of sitting at
                    // the bound's corner.
                    DrawToTile(memoryLayerInEditing, ref bitmapInManipulating, renderer => drawRotationSign(e, renderer));
                }
                if (inManipulatingModes.HasFlag(InEditingModes.Reshape))
                {
                    Reshaping(e);
                    DrawToTile(memoryLayerInEditing, ref bitmapInManipulating, renderer => drawReshapingSign(e, renderer));
                }
            }
            return result;
        }

        public override ManipulationBehaviorResult OnMapMouseDown(MapMouseDownEventArgs e)
        {
            var result = base.OnMapMouseDown(e);

            // The candidates are tried in order and the first match wins: an existing vertex, then
            // a point on a segment (which inserts a vertex), then the body of a geometry, then the
            // rotation handle. A vertex also lies on its geometry, so putting translation first
            // would make vertices impossible to grab.
            var scale = GeoConversion.ConvertToResolution(this.MapInfo.CurrentScale, this.MapInfo.MapUnit);
            var toleranceX = Math.Abs(toleranceInPixel);
            var touchDownBuffer = GeoBound.Create(e.WorldCoordinate, scale, toleranceX, toleranceX);
            // With no selection the mouse-down is never consumed and no drag mode can start.
            if (memoryLayerInEditing.Features.Count > 0)
            {
                if (QualifiedForReshaping(touchDownBuffer) || QualifiedForInsertingReshapingVertex(e.WorldCoordinate, touchDownBuffer) || QualifiedForTranslating(touchDownBuffer) || QualifiedForScalingAndRotating(e.WorldCoordinate, scale))
                {
                    result.Handled = true;
                    return result;
                }
            }

            return result;
        }

        public override ManipulationBehaviorResult OnMapMouseUp(MapMouseUpEventArgs e)
        {
            var result = base.OnMapMouseUp(e);
            // Handled reflects whether a drag was in progress; this is read before the mode is
            // reset below.
            result.Handled = (inManipulatingModes != InEditingModes.None);
            currentFeature = null;
            coordinateBeReshaped = null;
            anchors = null;

            inManipulatingModes = InEditingModes.None;

            // Recomputed from the dragged geometries so that the rotation handle and the next
            // rotation pivot follow the features' new extent.
            inEditingBound = GeoBound.CreateToInclude(memoryLayerInEditing.Features);

            return result;
        }

        public override ManipulationBehaviorResult OnMapDeltaCompleted(MapDeltaCompletedEventArgs e)
        {
            // Redraws both tiles once a map pan or zoom completes, because the bitmaps are
            // rendered against the map's drawing bound at draw time.
            this.Refresh();
            return base.OnMapDeltaCompleted(e);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Changes made through this collection or InEditingFeatureIds are shown only after the
        /// next refresh.
        /// </summary>
        public KeyedCollection<Feature> Features => features;
        public Collection<string> InEditingFeatureIds => inEditingFeatureIds;

        /// <summary>
        /// 编辑中的节点
        /// </summary>
        public PointStyle ReshapingStyle
        {
            get { return reshapingStyle; }
            set { reshapingStyle = value; }
        }

        /// <summary>
        /// 旋转缩放图标
        /// </summary>
        public PointStyle RotationStyle
        {
            get { return rotationStyle; }
            set { rotationStyle = value; }
        }

        /// <summary>
        /// Styles of the layer that holds the selected features.
        /// </summary>
        public Collection<Style> InEditingStyles => memoryLayerInEditing.Styles;

        /// <summary>
        /// Styles of the layer that holds the unselected features.
        /// </summary>
        public Collection<Style> EditingStyles => memoryLayerInManipulating.Styles;

        public double ToleranceInPixel
        {
            get { return toleranceInPixel; }
            set { toleranceInPixel = value; }
        }

        public bool CanTranslate
        {
            get { return canTranslate; }
            set { canTranslate = value; }
        }

        public bool CanResize
        {
            get { return canResize; }
            set { canResize = value; }
        }

        public bool CanRotate
        {
            get { return canRotate; }
            set { canRotate = value; }
        }

        public bool CanReshape
        {
            get { return canReshape; }
            set { canReshape = value; }
        }

        /// <summary>
        /// Exposes the current drag mode to subclasses; it is None whenever no drag is in progress.
        /// </summary>
        protected InEditingModes InEditingModes => inManipulatingModes;

        #endregion

        #region Methods

        /// <summary>
        /// Resets features, selection and drag state and empties both bitmaps, but it keeps the
        /// styles and the Can* switches and does not detach the tile images.
        /// </summary>
        public void Clear()
        {
            bitmapInEditing?.Clear();
            bitmapInManipulating?.Clear();
            this.features.Clear();
            this.inEditingFeatureIds.Clear();
            this.memoryLayerInManipulating.Features.Clear();
            this.memoryLayerInEditing.Features.Clear();
            anchors = null;
            inEditingBound = null;
            currentFeature = null;
            coordinateBeReshaped = null;
        }

        /// <summary>
        /// 管理变化
        /// </summary>
        protected override void RefreshCore()
        {
            // Both layers are rebuilt from scratch, so a feature never sits in both, and removing
            // an id from the selection moves its feature back into the unselected layer.
            this.memoryLayerInManipulating.Features.Clear();
            this.memoryLayerInEditing.Features.Clear();

            // With no features there is nothing to draw, so both images are detached and the
            // bitmaps stay as they were.
            if (this.features.Count == 0)
            {
                tileInEditing.Source = null;
                tileInManipulating.Source = null;
                return;
            }

            if (inEditingFeatureIds != null)
            {
                for (int i = 0; i < this.features.Count; i++)
                {
                    var feature = this.features[i];
                    if (inEditingFeatureIds.Contains(feature.Id))
                    {
                        memoryLayerInEditing.Features.Add(feature);
                    }
                    else
                    {
                        memoryLayerInManipulating.Features.Add(feature);
                    }
                }
            }

            if (bitmapInEditing != null)
            {
                bitmapInEditing.Clear();
            }

            if (bitmapInManipulating != null)
            {
                bitmapInManipulating.Clear();
            }

            // The unselected features go into bitmapInEditing; RefreshInEditingTile then draws the
            // selected ones with their handles.
            DrawToTile(memoryLayerInManipulating, ref bitmapInEditing);
            this.RefreshInEditingTile();
        }

        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // ReadCollection clears each collection first, so the styles set up in the
            // constructor are replaced by the stored ones.
            StorageHelper.ReadCollection(state, "Features", Features, e => StorageHelper.LoadStorable<Feature>(e));
            StorageHelper.ReadCollection(state, "InEditingFeatureIds", InEditingFeatureIds, StorageHelper.LoadText);
            StorageHelper.ReadCollection(state, "InEditingStyles", InEditingStyles, e => StorageHelper.LoadStorable<Style>(e));
            StorageHelper.ReadCollection(state, "EditingStyles", EditingStyles, e => StorageHelper.LoadStorable<Style>(e));
            ReshapingStyle = StorageHelper.ReadStorable<PointStyle>(state, "ReshapingStyle", null);
            RotationStyle = StorageHelper.ReadStorable<PointStyle>(state, "RotationStyle", null);
            // A boolean that is absent from the stored state is read by StorageHelper.ReadBoolean,
            // so the defaults set in the constructor do not survive a load unless they were saved.
            CanTranslate = StorageHelper.ReadBoolean(state, "CanTranslate");
            CanResize = StorageHelper.ReadBoolean(state, "CanResize");
            CanRotate = StorageHelper.ReadBoolean(state, "CanRotate");
            CanReshape = StorageHelper.ReadBoolean(state, "CanReshape");
        }

        /// <summary>
        /// Writes the same keys that LoadFromXml reads, so a key renamed in one method must be
        /// renamed in the other.
        /// </summary>
        public override XElement SaveAsXml()
        {
            XElement state = base.SaveAsXml();
            StorageHelper.AppendEnumerable<Feature>(state, "Features", Features, StorageHelper.SaveStorable);
            StorageHelper.AppendEnumerable<string>(state, "InEditingFeatureIds", InEditingFeatureIds, StorageHelper.SaveText);
            StorageHelper.AppendEnumerable<Style>(state, "InEditingStyles", InEditingStyles, StorageHelper.SaveStorable);
            StorageHelper.AppendEnumerable<Style>(state, "EditingStyles", EditingStyles, StorageHelper.SaveStorable);
            StorageHelper.AppendStorable(state, "ReshapingStyle", ReshapingStyle);
            StorageHelper.AppendStorable(state, "RotationStyle", RotationStyle);
            StorageHelper.AppendBoolean(state, "CanTranslate", CanTranslate);
            StorageHelper.AppendBoolean(state, "CanResize", CanResize);
            StorageHelper.AppendBoolean(state, "CanRotate", CanRotate);
            StorageHelper.AppendBoolean(state, "CanReshape", CanReshape);
            return state;
        }

        /// <summary>
        /// Redraws only the selected layer, adding vertex handles and the rotation icon, without
        /// touching the unselected tile.
        /// </summary>
        private void RefreshInEditingTile()
        {
            bitmapInManipulating?.Clear();
            DrawToTile(memoryLayerInEditing, ref bitmapInManipulating, drawEditingSigns);
        }

        /// <summary>
        /// Renders one layer, followed by the optional callback drawn on top with the same
        /// renderer, into the given bitmap, and then shows that bitmap in its matching image.
        /// </summary>
        private void DrawToTile(MemoryLayer memoryLayer, ref RenderTargetBitmap bitmap, Action<Renderer> drawingCallBack = null)
        {
            // Returns before any drawing while the tile has not been laid out yet.
            if (this.ManipulationTile.ActualWidth == 0)
            { return; }

            // The bitmap is recreated when its width no longer matches the tile; only the width is
            // compared, so a change in height alone keeps the old bitmap.
            if (bitmap == null || bitmap.PixelWidth != (int)ManipulationTile.Width)
            {
                if (ManipulationTile.Width > 0 && ManipulationTile.Height > 0)
                {
                    bitmap = new RenderTargetBitmap((int)ManipulationTile.Width, (int)ManipulationTile.Height,
                        DotsPerInch, DotsPerInch, PixelFormats.Default);
                }
            }
            if (!memoryLayer.IsEmpty)
            {
                var renderer = new WpfRenderer(bitmap, this.MapInfo.DrawingBound, this.MapInfo.MapUnit);
                renderer.Open();
                memoryLayer.Draw(renderer);
                drawingCallBack?.Invoke(renderer);
                renderer.Close();
            }
            // Because bitmap is passed by ref, a newly created bitmap is already stored in its
            // field, so this reference comparison still finds the image to update.
            if (bitmap == this.bitmapInEditing)
            {
                this.tileInEditing.Source = this.bitmapInEditing;
            }
            else if (bitmap == this.bitmapInManipulating)
            {
                this.tileInManipulating.Source = this.bitmapInManipulating;
            }
        }

        private void Translating(MapMouseMoveEventArgs e)
        {
            // The delta is the screen translation since the previous move event, so each step
            // moves the selection only by the increment.
            var deltaTransForm = e.OriginalManipulationEventArgs.DeltaManipulation.Translation;
            var worldOffsetX = 0d;
            var worldOffsetY = 0d;
            GetWorldOffset(deltaTransForm, out worldOffsetX, out worldOffsetY);
            this.memoryLayerInEditing.Features.ForEach(f => f.Geometry.Translate(worldOffsetX, worldOffsetY));
        }

        /// <summary>
        /// 抵住anchors起任意方向缩放旋转，故不受Manipulation.Pivot影响
        /// </summary>
        private void RotatingOrScaling(MapMouseMoveEventArgs e)
        {
            var scale = GeoConversion.ConvertToResolution(this.MapInfo.CurrentScale, this.MapInfo.MapUnit);
            // Distances to the pivot are clamped to at least 10 pixels' worth of world units. At 2
            // world units per pixel, a previous distance of 5 becomes 20, so a current distance of
            // 40 gives a scale of 2 rather than 8; this keeps tiny distances near the pivot from
            // producing huge ratios.
            var minDistance = 10 * scale;
            var deltaTransform = e.OriginalManipulationEventArgs.DeltaManipulation.Translation;
            double worldOffsetX;
            double worldOffsetY;
            GetWorldOffset(deltaTransform, out worldOffsetX, out worldOffsetY);
            // Subtracting this event's world offset from the current position recovers where the
            // pointer was at the previous event.
            var lastMoveCoord = new GeoCoordinate(e.WorldCoordinate.X - worldOffsetX, e.WorldCoordinate.Y - worldOffsetY);

            if (CanResize)
            {
                var localStart = lastMoveCoord.GetDistanceTo(this.anchors);
                localStart = localStart < minDistance ? minDistance : localStart;
                var localEnd = e.WorldCoordinate.GetDistanceTo(this.anchors);
                localEnd = localEnd < minDistance ? minDistance : localEnd;
                // The ratio of current to previous distance from the pivot is applied each step.
                // For example, 100 then 120 scales by 1.2, and successive steps multiply together.
                var scale2 = localEnd / localStart;
                this.memoryLayerInEditing.Features.ForEach(f => f.Geometry.ScaleBy(scale2, this.anchors));
            }
            if (CanRotate)
            {
                var currentAngle = GetAngle(e.WorldCoordinate.X, e.WorldCoordinate.Y, this.anchors.X, this.anchors.Y);
                var lastAngle = GetAngle(lastMoveCoord.X, lastMoveCoord.Y, this.anchors.X, this.anchors.Y);
                // The change in pointer angle around the pivot, converted from radians to degrees.
                // A jump of nearly 360 degrees where the angle wraps past zero produces the same
                // orientation as the small turn it stands for.
                var currentRotation = ((float)((currentAngle - lastAngle) * 180 / Math.PI));

                this.memoryLayerInEditing.Features.ForEach(f => f.Geometry.Rotate(currentRotation, this.anchors));
            }
        }

        private void Reshaping(MapMouseMoveEventArgs e)
        {
            var scale = GeoConversion.ConvertToResolution(this.MapInfo.CurrentScale, this.MapInfo.MapUnit);

            // When a polygon's ring is closed by a last coordinate equal to the dragged vertex,
            // that closing coordinate is moved as well, so the ring stays closed. The Equals test
            // runs before coordinateBeReshaped moves, while both still hold the previous position.
            var geometry = this.currentFeature.Geometry as GeoPolygon;
            if (geometry != null)
            {
                var outerRingLast = geometry.OuterRing.Coordinates.Last();
                if (outerRingLast.Equals(this.coordinateBeReshaped))
                {
                    outerRingLast.X = e.WorldCoordinate.X;
                    outerRingLast.Y = e.WorldCoordinate.Y;
                }
                else
                {
                    // Only the first inner ring whose last coordinate matches is updated.
                    foreach (var ring in geometry.InnerRings)
                    {
                        var innerRingLast = ring.Coordinates.Last();
                        if (innerRingLast.Equals(this.coordinateBeReshaped))
                        {
                            innerRingLast.X = e.WorldCoordinate.X;
                            innerRingLast.Y = e.WorldCoordinate.Y;
                            break;
                        }
                    }
                }
            }

            // Moves the held coordinate object itself rather than replacing it in the geometry;
            // for a vertex inserted by DivideVertex this is the very object placed in the list.
            coordinateBeReshaped.X = e.WorldCoordinate.X;
            coordinateBeReshaped.Y = e.WorldCoordinate.Y;
        }

        private bool DoEditingOnMapDoubleClick(MapDoubleClickEventArgs e)
        {
            // With no selection the double-click is left unhandled and does not act as a click.
            if (this.inEditingFeatureIds.Count == 0) return false;

            if (this.CanReshape)
            {
                double scale = GeoConversion.ConvertToResolution(this.MapInfo.CurrentScale, this.MapInfo.MapUnit);
                var toleranceX = Math.Abs(toleranceInPixel);
                var singleVertexBuffer = GeoBound.Create(e.WorldCoordinate, scale, toleranceX, toleranceX);
                for (int i = 0; i < this.inEditingFeatureIds.Count; i++)
                {
                    // Only the first selected feature that has a vertex inside the box is edited;
                    // the method returns as soon as one deletion happens.
                    var feature = this.features[this.inEditingFeatureIds[i]];
                    if (this.DeleteVertex(singleVertexBuffer, feature))
                    {
                        var minCount = 0;
                        var geometry = feature.Geometry;
                        // Polygons are judged by their outer ring only, counting the closing
                        // coordinate, while other types count every vertex.
                        int vertexCount = geometry is GeoPolygon
                                ? ((GeoPolygon)geometry).OuterRing.Coordinates.Count
                                : geometry.GetVertices().Count();
                        // Each type has a minimum count: 1 for point types, 2 for lines and 4 for
                        // polygons (three corners plus the closing copy). A triangle A,B,C,A that
                        // loses B keeps 3 coordinates, falls below 4 and is removed.
                        switch (geometry.WellKnownType)
                        {
                            case WellKnownType.Point:
                            case WellKnownType.MultiPoint:
                            case WellKnownType.GeometryCollection:
                                minCount = 1;
                                break;
                            case WellKnownType.LineString:
                            case WellKnownType.MultiLineString:
                                minCount = 2;
                                break;
                            case WellKnownType.Polygon:
                            case WellKnownType.MultiPolygon:
                                minCount = 4;
                                break;
                        }
                        // A point whose vertex was hit is always removed. Types other than line
                        // and polygon never lose coordinates in DeleteVertex, so they stay unless
                        // they are points.
                        if (vertexCount < minCount || geometry is GeoPoint)
                        {
                            // The feature and its id are removed while i still indexes the same
                            // id, so this has to happen before RemoveAt.
                            this.features.Remove(this.inEditingFeatureIds[i]);
                            this.inEditingFeatureIds.RemoveAt(i);
                        }
                        // Rebuilt directly from the remaining ids instead of through RefreshCore,
                        // so only the selected tile is redrawn.
                        this.memoryLayerInEditing.Features.Clear();
                        this.memoryLayerInEditing.Features.AddRange(this.inEditingFeatureIds.Select(id => this.features[id]));
                        this.inEditingBound = GeoBound.CreateToInclude(this.memoryLayerInEditing.Features);
                        RefreshInEditingTile();
                        return true;
                    }
                }
            }
            // 多个保持编辑状态的 目标间切换 操作中，正在操作的尝试放置但失败了，应该保持编辑状态 而不是到此为止。
            OnMapClick(new MapClickEventArgs(e.ScreenCoordinate, e.WorldCoordinate));
            // A double-click that deletes nothing still counts as handled after being replayed as
            // a single click.
            return true;
        }

        private bool DeleteVertex(GeoBound touchBuffer, Feature currentFeature)
        {
            bool isHandled = false;
            // Iterates over a snapshot because vertices are removed during the loop. Every vertex
            // inside the box is deleted, not just the first one.
            foreach (var vertex in currentFeature.Geometry.GetVertices().ToArray())
            {
                //判断是否删除图形的节点
                if (touchBuffer.Contains(new GeoPoint(vertex)))
                {
                    DeleteVertex(currentFeature, vertex);
                    isHandled = true;
                }
            }
            return isHandled;
        }

        /// <summary>
        /// Only LineString and Polygon geometries have coordinates removed; every other type is
        /// left unchanged.
        /// </summary>
        private void DeleteVertex(Feature feature, GeoCoordinate vertex)
        {
            switch (feature.Geometry.WellKnownType)
            {
                case WellKnownType.LineString:
                    (feature.Geometry as GeoLine).Coordinates.Remove(vertex);
                    break;
                case WellKnownType.Polygon:
                    GeoPolygon geometry = (feature.Geometry as GeoPolygon);
                    // 移除外环
                    if (geometry.OuterRing.Coordinates.Contains(vertex))
                    {
                        // The outer ring is never dropped here even if it becomes too short; the
                        // caller checks its count and may remove the whole feature.
                        RemoveVertexFromRing(vertex, geometry.OuterRing);
                    }
                    // 遍历内环
                    else
                    {
                        for (int j = 0; j < geometry.InnerRings.Count; j++)
                        {
                            GeoRing ring = geometry.InnerRings[j];
                            if (ring.Coordinates.Contains(vertex))
                            {
                                RemoveVertexFromRing(vertex, ring);
                                // An inner ring that falls below the polygon minimum of 4
                                // coordinates is removed from the polygon.
                                int minCount = this.GetMinCount(feature.Geometry.WellKnownType);
                                if (ring.Coordinates.Count < minCount)
                                {
                                    geometry.InnerRings.Remove(ring);
                                    return;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Keeps a closed ring closed after a deletion. Collection.Remove deletes the first equal
        /// coordinate, so removing A from A,B,C,D,A leaves B,C,D,A. The trailing A still matches,
        /// so it is removed and a copy of B is appended, giving B,C,D,B.
        /// </summary>
        private static void RemoveVertexFromRing(GeoCoordinate vertex, GeoRing ring)
        {
            ring.Coordinates.Remove(vertex);
            // An emptied ring is left empty rather than re-closed.
            if (ring.Coordinates.Count == 0) return;
            var lastVertex = ring.Coordinates.Last();
            if (vertex.Equals(lastVertex))
            {
                ring.Coordinates.Remove(lastVertex);
                if (ring.Coordinates.Count == 0) return;
                var firstVertex = ring.Coordinates.First();
                ring.Coordinates.Add(firstVertex.Clone());
            }
        }

        /// <summary>
        /// Gives the same minimum counts as the table in DoEditingOnMapDoubleClick; any other type
        /// yields 0, which never triggers removal.
        /// </summary>
        private int GetMinCount(WellKnownType wellKnownType)
        {
            int minCount = 0;
            switch (wellKnownType)
            {
                case WellKnownType.Point:
                case WellKnownType.MultiPoint:
                case WellKnownType.GeometryCollection:
                    minCount = 1;
                    break;
                case WellKnownType.LineString:
                case WellKnownType.MultiLineString:
                    minCount = 2;
                    break;
                case WellKnownType.Polygon:
                case WellKnownType.MultiPolygon:
                    minCount = 4;
                    break;
            }

            return minCount;
        }

        private void drawEditingSigns(Renderer renderer)
        {
            foreach (var feature in memoryLayerInEditing.Features)
            {
                // Vertex handles are drawn for every non-point selected feature, and only while
                // reshaping is allowed.
                if (feature.Geometry.WellKnownType != WellKnownType.Point && CanReshape)
                {
                    var reshapes = feature.Geometry.GetVertices().Select(c => new Feature(new GeoPoint(c)));
                    this.ReshapingStyle.Draw(reshapes, renderer);
                }
            }

            if ((CanRotate || CanResize) && inEditingBound != null)
            {
                // The rotation handle is left out when the whole selection is a single point. With
                // an empty selection and a leftover bound it is still drawn.
                if (memoryLayerInEditing.Features.Count <= 1)
                {
                    var firstFeature = memoryLayerInEditing.Features.FirstOrDefault();
                    if (firstFeature != null && firstFeature.Geometry.WellKnownType == WellKnownType.Point)
                    {
                        return;
                    }
                }
                // The icon is anchored at the bound's LowerLeft and drawn with the style's own
                // offset, which is the same spot QualifiedForScalingAndRotating hit-tests.
                var rotationSign = new Feature(new GeoPoint(inEditingBound.LowerLeft));
                this.RotationStyle.Draw(new[] { rotationSign }, renderer);
            }
        }

        private void drawRotationSign(MapMouseMoveEventArgs e, Renderer renderer)
        {
            // The icon's offsets are zeroed only for this draw so that it sits exactly on the
            // pointer, and they are then restored for the corner placement and hit test.
            float offsetOriginLeft = this.RotationStyle.OffsetX;
            float originTop = this.RotationStyle.OffsetY;
            this.RotationStyle.OffsetX = 0;
            this.RotationStyle.OffsetY = 0;
            this.RotationStyle.Draw(new[] { new Feature(new GeoPoint(e.WorldCoordinate)) }, renderer);
            this.RotationStyle.OffsetX = offsetOriginLeft;
            this.RotationStyle.OffsetY = originTop;
        }

        private void drawReshapingSign(MapMouseMoveEventArgs e, Renderer renderer)
        {
            var reshapes = new[] { new Feature(new GeoPoint(e.WorldCoordinate)) };
            this.ReshapingStyle.Draw(reshapes, renderer);
        }


        /// <summary>
        /// Converts a screen-pixel delta into world units. Y is negated because screen Y grows
        /// downward, the vector is rotated by the map rotation about the origin, and it is
        /// multiplied by the resolution. For example, (10, 5) pixels at rotation 0 and 2 units per
        /// pixel gives (20, -10).
        /// </summary>
        private void GetWorldOffset(System.Windows.Vector deltaTransform, out double worldOffsetX, out double worldOffsetY)
        {
            var offsetVector = new GeoCoordinate(deltaTransform.X, -deltaTransform.Y);
            offsetVector.Rotate(this.MapInfo.Rotation, new GeoCoordinate(0, 0));
            double scale = GeoConversion.ConvertToResolution(this.MapInfo.CurrentScale, this.MapInfo.MapUnit);
            worldOffsetX = offsetVector.X * scale;
            worldOffsetY = offsetVector.Y * scale;
        }

        /// <summary>
        /// For any nonzero deltaX, returns the atan2 angle of (deltaY, deltaX) plus pi, in the
        /// range 0 to 2 pi. For example, deltaX 1 and deltaY 0 gives pi, and deltaX -1 and deltaY 1
        /// gives 7 pi over 4. Callers use only differences between two results, so the constant pi
        /// cancels.
        /// </summary>
        private double GetAngle(double x1, double y1, double x2, double y2)
        {
            double deltaX = x1 - x2;
            double deltaY = y1 - y2;
            double theta = Math.Atan(deltaY / deltaX);
            if (deltaX > 0)
            {
                theta += Math.PI;
            }
            else if ((deltaX < 0) && (deltaY > 0))
            {
                theta += 2 * Math.PI;
            }
            return theta;
        }

        /// <summary>
        /// Inserts touchDown itself after the start of the first segment that crosses the buffer.
        /// For a ring A,B,C,A, a hit on segment C-A gives A,B,C,touchDown,A.
        /// </summary>
        private static bool DivideVertex(GeoCoordinate touchDown, GeoBound touchBuffer, Collection<GeoCoordinate> vertices)
        {
            var segmentLines = GetLines(vertices);
            foreach (var line in segmentLines)
            {
                if (touchBuffer.Intersects(line))
                {
                    // IndexOf finds the first coordinate equal to the segment start, because
                    // GetLines puts the list's own coordinate objects into the segments.
                    int index = vertices.IndexOf(line.Coordinates[0]);
                    vertices.Insert(index + 1, touchDown);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits a coordinate sequence into two-point lines between neighbours, so n coordinates
        /// give n-1 lines and fewer than two give none.
        /// </summary>
        private static Collection<GeoLine> GetLines(IEnumerable<GeoCoordinate> coordinates)
        {
            var lines = new Collection<GeoLine>();
            GeoLine line = null;
            foreach (var coordinate in coordinates)
            {
                if (line == null)
                {
                    line = new GeoLine();
                    line.Coordinates.Add(coordinate);
                }
                else
                {
                    line.Coordinates.Add(coordinate);
                    lines.Add(line);
                    line = new GeoLine();
                    line.Coordinates.Add(coordinate);
                }
            }
            return lines;
        }

        #region 按执行顺序返回 是否通过 可操作性标记判断

        /// <summary>
        /// Hit-tests a box of toleranceInPixel pixels around the icon's position: the bound's
        /// LowerLeft moved by the style offset, where screen Y down maps to world Y down. A hit
        /// fixes the pivot at the bound's centroid.
        /// </summary>
        private bool QualifiedForScalingAndRotating(GeoCoordinate touchDown, double scale)
        {
            if ((!CanResize && !CanRotate) || this.inEditingBound == null)
            { return false; }

            var offsetLeftTop = this.inEditingBound.LowerLeft;
            offsetLeftTop.X += RotationStyle.OffsetX * scale;
            offsetLeftTop.Y -= RotationStyle.OffsetY * scale;
            var toleranceX = Math.Abs(toleranceInPixel);
            var scaleBuffer = GeoBound.Create(offsetLeftTop, scale, toleranceX, toleranceX);
            if (scaleBuffer.Contains(new GeoPoint(touchDown)))
            {
                this.anchors = this.inEditingBound.GetCentroid();
                this.inManipulatingModes = InEditingModes.Rotation | InEditingModes.Resize;
            }

            // Both flags are set even when only one of CanResize and CanRotate is true;
            // RotatingOrScaling applies just the allowed ones.
            return inManipulatingModes.HasFlag(InEditingModes.Rotation) || this.inManipulatingModes.HasFlag(InEditingModes.Resize);
        }

        /// <summary>
        /// A tap anywhere on any selected geometry starts moving the whole selection together.
        /// </summary>
        private bool QualifiedForTranslating(GeoBound touchDownBuffer)
        {
            if (!CanTranslate)
            { return false; }

            // 判断当前是否触碰到几何对象
            if (memoryLayerInEditing.Features.Any(f => f.Geometry.Intersects(touchDownBuffer)))
            {
                this.inManipulatingModes = InEditingModes.Translate;
            }

            return inManipulatingModes == InEditingModes.Translate;
        }

        /// <summary>
        /// Takes the first vertex inside the box from the first non-point selected feature that has
        /// one, and drags it.
        /// </summary>
        private bool QualifiedForReshaping(GeoBound touchDownBuffer)
        {
            if (!CanReshape)
            {
                return false;
            }

            foreach (var feature in this.memoryLayerInEditing.Features)
            {
                if (feature.Geometry.WellKnownType != WellKnownType.Point)
                {
                    foreach (var vertex in feature.Geometry.GetVertices())
                    {
                        //判断该节点是否在图形的节点集合中
                        if (touchDownBuffer.Contains(new GeoPoint(vertex)))
                        {
                            this.currentFeature = feature;
                            this.coordinateBeReshaped = vertex;
                            this.inManipulatingModes = InEditingModes.Reshape;
                            break;
                        }
                    }
                    // Stops the outer loop as soon as the inner loop has chosen a vertex.
                    if (inManipulatingModes != InEditingModes.None)
                        break;
                }
            }
            return this.inManipulatingModes == InEditingModes.Reshape;
        }

        /// <summary>
        /// Inserts a new vertex at the touch point on the first line or polygon-ring segment that
        /// the box crosses, then drags it. The geometry gains that vertex on mouse-down even if no
        /// drag follows.
        /// </summary>
        private bool QualifiedForInsertingReshapingVertex(GeoCoordinate touchDown, GeoBound touchBuffer)
        {
            if (!CanReshape) { return false; }

            foreach (var feature in this.memoryLayerInEditing.Features)
            {
                if (feature.Geometry.WellKnownType != WellKnownType.Point)
                {
                    // Only LineString and Polygon collect coordinate lists; other non-point types
                    // stay empty and cannot take inserted vertices.
                    Collection<Collection<GeoCoordinate>> coordinateses = new Collection<Collection<GeoCoordinate>>();
                    switch (feature.Geometry.WellKnownType)
                    {
                        case WellKnownType.LineString:
                            coordinateses.Add((feature.Geometry as GeoLine).Coordinates);
                            break;
                        case WellKnownType.Polygon:
                            var geometry = feature.Geometry as GeoPolygon;
                            coordinateses.Add(geometry.OuterRing.Coordinates);
                            foreach (var innerRing in geometry.InnerRings)
                            {
                                coordinateses.Add(innerRing.Coordinates);
                            }
                            break;
                    }
                    foreach (var coordinates in coordinateses)
                    {
                        if (DivideVertex(touchDown, touchBuffer, coordinates))
                        {
                            this.currentFeature = feature;
                            this.coordinateBeReshaped = touchDown;
                            this.inManipulatingModes = InEditingModes.Reshape;
                            break;
                        }
                    }
                    if (inManipulatingModes != InEditingModes.None)
                        break;
                }
            }

            if (this.inManipulatingModes == InEditingModes.Reshape)
            {
                // Redraws at once so that the handle for the new vertex shows before the first
                // move.
                RefreshInEditingTile();
            }

            return inManipulatingModes == InEditingModes.Reshape;
        }

        #endregion

        #endregion

    }
}
