using System;
using System.Linq;
using System.Collections.Generic;
using CoreGraphics;
using UIKit;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Animations;
using Foundation;

namespace NorvoTix.MapKit.iOS
{
    /// <summary>
    /// Represents a dynamic visual presentation of geographic information.
    /// </summary>
    public class MapView : UIView, IMapControl
    {
        #region Private Fields

        private GeoUnit mapUnit;
        bool isMaxExtentDirty;
        ScaleLevels scales;
        KeyedCollection<Overlay> overlays;
        KeyedCollection<GestureBehavior> behaviors;
        PlacementGroup placements;
        KeyedCollection<PlacementGroup> placementGroups;
        GeoBound maxBound;
        double maxScale;
        double minScale;
        double rotation;
        SpatialReference spatialReference;
        GeoPoint worldOrigin;
        MapViewport viewport;

        UIView eventContainer;
        UIView overlaysContainer;
        UIView placementGroupsContainer;

        bool isPlacementGroupsChanged;
        bool isBehaviorsChanged;
        bool isOverlaysChanged;
        #endregion

        #region Events

        public event EventHandler<ViewportChangeCompletedEventArgs> ViewportChangeCompleted;
        public event EventHandler<BoundChangedEventArgs> CurrentBoundChanged;
        public event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged;

        #endregion
        public MapView (CGRect frame) : base(frame)
        {
            this.ClipsToBounds = true;
            this.MultipleTouchEnabled = true;

            this.overlays = new KeyedCollection<Overlay>();
            this.overlays.CollectionChanged += (a, b) => { this.isOverlaysChanged = true; };

            this.behaviors = new KeyedCollection<GestureBehavior>();
            this.behaviors.CollectionChanged += (a, b) => { this.isBehaviorsChanged = true; };
            this.behaviors.Add(new ViewportBehavior());
            this.scales = new ScaleLevels();
            this.viewport = new MapViewport(new GeoPoint(0, 0), 1, 0);
            this.placements = new PlacementGroup(); ;

            this.placementGroups = new KeyedCollection<PlacementGroup>();
            this.placementGroups.CollectionChanged += (a, b) => { this.isPlacementGroupsChanged = true; };

            // The scale range is seeded from the default scale levels. Assigning a different
            // Scales later does not update MaxScale or MinScale.
            var scales = this.scales.GetScales();
            this.MaxScale = scales.Max();
            this.MinScale = scales.Min();

            this.MultipleTouchEnabled = true;
            this.ClipsToBounds = true;

            // The overlays are added first, so they sit below the event container. Touches
            // therefore reach eventContainer, and placement groups inside it draw above every
            // overlay.
            this.overlaysContainer = new UIView (Bounds);
            this.overlaysContainer.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
            this.AddSubview (this.overlaysContainer);

            this.eventContainer = new UIView (Bounds);
            this.eventContainer.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
            this.AddSubview (this.eventContainer);

            // Created with an empty frame and relying on the autoresizing mask. Its children are
            // the placement group containers, which are positioned by their own frames.
            this.placementGroupsContainer = new UIView();
            this.placementGroupsContainer.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
            eventContainer.AddSubview(this.placementGroupsContainer);

            this.InitEvents(this.eventContainer);
        }

        #region Properties

        public GeoUnit MapUnit
        {
            get { return this.mapUnit; }
            set
            {
                if (this.mapUnit == value)
                    return;

                this.mapUnit = value;
                // Marks MaxBound for recomputation, because its size is derived from a scale
                // resolution that depends on the unit.
                this.isMaxExtentDirty = true;
            }
        }
        
        /// <summary>
        /// Gets or sets max scale.
        /// </summary>
        /// <value>The max scale.</value>
        public double MaxScale
        {
            get { return maxScale; }
            set
            {
                if (maxScale == value)
                    return;

                maxScale = value;
            }
        }
        
        public double MinScale
        {
            get { return minScale; }
            set
            {
                if (minScale == value)
                    return;

                minScale = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        /// <value>The rotation.</value>
        public double Rotation
        {
            get { return rotation; }
            set
            {
                if (rotation == value)
                    return;

                rotation = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the viewport.
        /// </summary>
        /// <value>The viewport.</value>
        public MapViewport Viewport
        {
            get { return this.viewport; }
            set
            {
                // Setting an equal viewport is a no-op and does not even postpone the delayed
                // refresh. Unequal values go to OnViewportChanged, which stores them.
                if (viewport.Equals(value))
                    return;

                var newViewport = value;
                var oldViewport = this.viewport;
                OnViewportChanged(newViewport, oldViewport);
            }
        }
        
        /// <summary>
        /// Gets the placements.
        /// </summary>
        /// <value>The placements.</value>
        public PlacementGroup Placements
        {
            get
            {
                // The default placement group is attached lazily on first access. It is added to
                // the groups and to the container here directly, so the changed flag is cleared to
                // avoid a second rebuild of containers on the next refresh. It is then drawn once
                // immediately.
                this.placements = this.placements ?? new PlacementGroup();
                if(!this.placementGroups.Contains(this.placements))
                {
                    this.placementGroups.Add(this.placements);
                    this.placementGroupsContainer.AddSubview(this.placements.Container);
                    // Clearing this also discards any unrelated pending group change made before
                    // this access, so such a change is not re-synced until the next change.
                    this.isPlacementGroupsChanged = false;

                    this.placements.Draw(this.GetMapInfo());
                }

                return this.placements;
            }
        }
        
        public KeyedCollection<Overlay> Overlays
        {
            get { return this.overlays; }
        }
        
        public KeyedCollection<GestureBehavior> Behaviors
        {
            get { return this.behaviors; }
        }


        #endregion

        #region Misc

        /// <summary>
        /// Provides the behavior for a control's Viewport changed events. Classes derived from <c ss="codeph">Control</c> can override this method to add class handling for this event.
        /// </summary>
        /// <param name="newViewport">The current viewport.</param>
        /// <param name="oldViewport">The <c>OldViewport</c> viewport.</param>
        protected virtual void OnViewportChanged(MapViewport newViewport, MapViewport oldViewport)
        {
            // Every viewport change, including an equal one, cancels any pending delayed refresh
            // and schedules a new one 300 ms out, so the delayed work runs only after changes
            // pause.
            this.DeplayRefresh();

            if (newViewport.Equals(oldViewport))
                return;

            // The viewport is stored before the scale check. A clamped request therefore briefly
            // leaves the out-of-range scale in place, and the clamped viewport is then centered on
            // the requested center, not the old one.
            this.viewport = newViewport;
            var validScale = this.GetScaleInRange(newViewport.WorldScale);
            if (validScale == newViewport.WorldScale)
            {
                // center change on drag and scale change on zoom
                var oldBound = GeoBound.Create(oldViewport.WorldCenter, oldViewport.WorldScale, this.MapUnit, this.Bounds.Width, this.Bounds.Height);
                var newBound = GeoBound.Create(newViewport.WorldCenter, newViewport.WorldScale, this.MapUnit, this.Bounds.Width, this.Bounds.Height);

                // CurrentBoundChanged is raised only when the visible extent actually differs. A
                // rotation-only change, which leaves center and scale alone, gives equal bounds
                // and no event.
                if (newBound != oldBound)
                    OnCurrentBoundChanged(new BoundChangedEventArgs(oldBound, newBound));

                this.Refresh();
            }
            else
            {
                // An out-of-range scale is not stored as is: the viewport is set again with the
                // scale clamped to MinScale..MaxScale, keeping the current center. That re-enters
                // this method, which then takes the in-range branch.
                this.Viewport = new MapViewport(this.CurrentCenter, validScale, this.Rotation);
            }
        }


        /// <summary>
        /// Provides the behavior for the CurrentBoundChanged event.
        /// </summary>
        /// <param name="eventArgs">An EventArgs that contains the event data.</param>
        protected virtual void OnCurrentBoundChanged(BoundChangedEventArgs eventArgs)
        {
            if (this.CurrentBoundChanged != null)
                this.CurrentBoundChanged(this, eventArgs);
        }

        /// <summary>
        /// Gets the scale level close to the specified target world scale.
        /// </summary>
        /// <param name="targetWorldScale">The desired scale.</param>
        /// <returns>The scale level close to the specified target world scale.</returns>
        private double GetScaleInRange(double targetWorldScale)
        {
            if (targetWorldScale < this.minScale)
                targetWorldScale = this.minScale;
            else if (targetWorldScale > this.maxScale)
                targetWorldScale = this.maxScale;

            return targetWorldScale;
        }

        /// <summary>
        /// Gets the geographic extent of the current view of the map.
        /// </summary>
        /// <value>The geographic extent of the current view of the map.</value>
        public GeoBound CurrentBound
        {
            // Derived from the viewport's center and scale and the current view size in pixels, so
            // it changes on resize even when the viewport does not.
            get { return GeoBound.Create(this.Viewport.WorldCenter, this.Viewport.WorldScale, this.mapUnit, Bounds.Width, Bounds.Height); }
            set
            {
                // Fits the whole bound into the view size and keeps the current rotation. Note
                // that the resulting scale is clamped later in OnViewportChanged, so the bound
                // actually shown can be larger than the one requested.
                var viewport = new MapViewport();
                viewport.WorldCenter = value.GetCentroid();
                viewport.WorldScale = GeoCommonHelper.GetScale(value, new GeoSize(Bounds.Width, Bounds.Height), this.mapUnit);
                viewport.Rotation = this.Viewport.Rotation;

                if (this.Viewport.Equals(viewport))
                    return;

                this.Viewport = viewport;
                // ViewportChangeCompleted is raised only for a real change, right after the
                // viewport has been set and redrawn.
                OnViewportChangeCompleted(new ViewportChangeCompletedEventArgs(this.Viewport));
            }
        }

        /// <summary>
        /// Gets the scale for the current geographic extent in the current view of the map.
        /// </summary>
        /// <value>The scale for the current geographic extent in the current view of the map.</value>
        public double CurrentScale
        {
            get { return viewport.WorldScale; }
        }

        /// <summary>
        /// Gets the map coordinates at the current viewport center of the map in the current view of the map.
        /// </summary>
        /// <value>The map coordinates at the current viewport center of the map in the current view of the map.</value>
        public GeoPoint CurrentCenter
        {
            get { return viewport.WorldCenter; }
        }

        public ScaleLevels Scales
        {
            get { return scales; }
            set
            {
                if (scales == value)
                    return;

                scales = value;
            }
        }

        /// <summary>
        /// Gets the maximum extent as specified by the scales.
        /// </summary>
        /// <value>The maximum extent as specified by the scales.</value>
        public GeoBound MaxBound
        {
            get
            {
                // The bound is rebuilt when it was never computed or after MapUnit changed. It is
                // taken from the first scale level as a square centered on the origin that is 256
                // pixels wide at that resolution. With a resolution of 1000 units per pixel, this
                // gives -128000..128000 on both axes.
                if (maxBound == null || isMaxExtentDirty)
                {
                    var scale = this.scales.FirstOrDefault();
                    if (scale != null)
                    {
                        var resolution = scale.Scale.ConvertToResolution(this.mapUnit);
                        var setting = 256 * resolution / 2;
                        maxBound = new GeoBound(-setting, -setting, setting, setting);
                    }

                    // The dirty flag is cleared even when there are no scales, in which case
                    // MaxBound stays null or stale.
                    isMaxExtentDirty = false;
                }

                return maxBound;
            }
        }


        public SpatialReference SpatialReference
        {
            get { return spatialReference; }
            set
            {
                if (spatialReference == value)
                    return;

                spatialReference = value;

                // The map unit follows the spatial reference. It is assigned to the field
                // directly, so isMaxExtentDirty is not set and MaxBound may keep the bound
                // computed for the old unit.
                if (spatialReference != null)
                    this.mapUnit = spatialReference.Unit;
            }
        }

        #endregion

        /// <summary>
        /// Creates the <see cref="NorvoTix.MapKit.Controls.MapInfo"/>.
        /// </summary>
        /// <returns></returns>
        public MapInfo GetMapInfo()
        {
            var mapInfo = new MapInfo();
            mapInfo.MapUnit = MapUnit;
            mapInfo.SpatialReference = SpatialReference;
            mapInfo.Rotation = Viewport.Rotation;
            mapInfo.CurrentScale = Viewport.WorldScale;
            mapInfo.CurrentBound = CurrentBound;
            mapInfo.CurrentCenter = Viewport.WorldCenter;
            mapInfo.ScreenWidth = Bounds.Width;
            mapInfo.ScreenHeight = Bounds.Height;
            mapInfo.MaxBound = MaxBound;
            mapInfo.InAnimation = inAnimation;

            mapInfo.Scales.Clear();
            foreach (var scale in Scales)
            {
                mapInfo.Scales.Add(scale.Scale);
            }
            // The index of the scale level nearest the current world scale, computed against the
            // list just copied from Scales.
            mapInfo.ScaleLevelIndex = GeoCommonHelper.GetSnappedScaleIndex(Viewport.WorldScale, mapInfo.Scales);
            return mapInfo;
        }

        /// <summary>
        /// Refresh the layers and placements
        /// </summary>
        public void Refresh()
        {
            this.Refresh(RefreshType.Reposition);
        }

        public void Refresh(RefreshType refreshType)
        {
            this.RefreshCore(refreshType);
        }

        /// <summary>
        /// Draws only the given overlays. Non-Overlay implementations are skipped. Each overlay is
        /// always invalidated before drawing, and its container is attached if it is missing,
        /// without marking the overlays as changed.
        /// </summary>
        public void Refresh(params IOverlay[] overlays)
        {
            if (overlays == null)
                return;

            MapInfo mapInfo = GetMapInfo();
            if (mapInfo == null)
                return;

            foreach (var iov in overlays)
            {
                var overlay = iov as Overlay;
                if (overlay != null)
                {
                    // Removing before adding keeps exactly one subscription, however many times
                    // the overlay is refreshed.
                    overlay.DrawingProgressChanged -= this.DrawingOverlayProgressChanged;
                    overlay.DrawingProgressChanged += this.DrawingOverlayProgressChanged;

                    if (!this.overlaysContainer.Subviews.Any(v => v == overlay.Container))
                        this.overlaysContainer.AddSubview(overlay.Container);

                    overlay.Invalidate(mapInfo);
                    overlay.Draw(mapInfo);
                }
            }
        }

        public void Refresh(params string[] overlayNames)
        {
            if (overlayNames == null)
                return;

            // Overlays are matched by exact, case-sensitive name. Unknown names are ignored, and
            // the order follows the Overlays collection rather than the arguments.
            var overlays = this.overlays.Where(o => overlayNames.Any(n => n == o.Name)).Cast<IOverlay>().ToArray();
            Refresh(overlays);
        }

        /// <summary>
        /// Refresh the overlays and placements with the specified <param name="refreshType"/>
        /// </summary>
        protected virtual void RefreshCore(RefreshType refreshType)
        {
            // The MapInfo is built once, so placements and every overlay draw against the same
            // viewport snapshot. Placement groups are drawn before the overlays.
            var mapInfo = GetMapInfo();
            this.SyncPlacementGroupContainers();
            this.placementGroups.ForEach(pg => pg.Draw(mapInfo));

            this.SyncBehaviors();

            this.SyncOverlayContainers();

            foreach (var overlay in overlays)
            {
                overlay.DrawingProgressChanged -= this.DrawingOverlayProgressChanged;
                overlay.DrawingProgressChanged += this.DrawingOverlayProgressChanged;

                // Only Redraw invalidates cached content. Reposition, the default of Refresh(),
                // just redraws existing content at the new viewport.
                if (refreshType == RefreshType.Redraw)
                    overlay.Invalidate(mapInfo);

                overlay.Draw(mapInfo);
            }
        }
        private void SyncBehaviors()
        {
            if (!this.isBehaviorsChanged)
                return;

            // Each behavior's container is sized to the map and put into the event container, so
            // the behaviors read gesture locations in the map's own coordinates.
            foreach (var behavior in this.behaviors)
            {
                behavior.Container.Frame = this.Bounds;
                if (!this.eventContainer.Subviews.Any(v => v == behavior.Container))
                    this.eventContainer.AddSubview(behavior.Container);
            }
        }

        private void SyncPlacementGroupContainers()
        {
            if (!this.isPlacementGroupsChanged)
                return;

            // Removal runs backwards because each removal shrinks the Subviews array. The
            // containers are then re-added in collection order, which sets their stacking order.
            for (int i = this.placementGroupsContainer.Subviews.Length - 1; i >= 0; i--)
            {
                this.placementGroupsContainer.Subviews[i].RemoveFromSuperview();
            }

            this.placementGroups.ForEach(pg => this.placementGroupsContainer.AddSubview(pg.Container));
        }

        private void SyncOverlayContainers()
        {
            if (!this.isOverlaysChanged)
                return;

            // Remove the out-of-date overlay containers
            for (int i = this.overlaysContainer.Subviews.Length - 1; i >= 0; i--)
            {
                var overlayContainer = this.overlaysContainer.Subviews[i];
                // A container is removed only if no overlay owns it. Note that the null check
                // makes any overlay with a null container keep every existing subview.
                if (this.overlays.All(o => o.Container != null && o.Container != overlayContainer))
                {
                    overlayContainer.RemoveFromSuperview();
                    continue;
                }
            }

            for (int i = 0; i < this.overlays.Count; i++)
            {
                var overlayContainer = this.overlays[i].Container;
                // Every overlay container is sized to the map, and those not yet attached are
                // appended on top, so a new overlay draws above the existing ones.
                overlayContainer.Frame = this.Bounds;

                if (!this.overlaysContainer.Subviews.Any(oc => oc == this.overlays[i].Container))
                    this.overlaysContainer.AddSubview(overlayContainer);
            }
        }

        /// <summary>
        /// Zooms to the specified Scale centered at the current center.
        /// </summary>
        /// <param name="worldScale">A double specifying the scale to which to zoom.</param>
        public void ZoomToScaleByOrigin(double worldScale)
        {
            ZoomToScaleByOrigin(worldScale, this.Viewport.WorldCenter);
        }

        /// <summary>
        /// Zooms to the specified Scale by the specified origin.
        /// </summary>
        /// <param name="worldScale">Represents the ratio of the current size of an object on a map or chart to its real-world size.</param>
        /// <param name="worldOrigin">The new center of the screen after zooming.</param>
        public void ZoomToScaleByOrigin(double worldScale, GeoPoint worldOrigin)
        {
            this.worldOrigin = worldOrigin;
            ZoomToScaleByOriginInternal(worldScale, worldOrigin);
            this.OnViewportChangeCompleted(new ViewportChangeCompletedEventArgs(this.Viewport));
        }

        /// <summary>
        /// Zooms to the specified scale by the specified origin.
        /// </summary>
        /// <param name="worldScale">Represents the ratio of the current size of an object on a map or chart to its real-world size.</param>
        /// <param name="origin">The origin of the zoom.</param>
        private void ZoomToScaleByOriginInternal(double worldScale, GeoPoint origin)
        {
            // Keeps the given origin fixed on screen while the scale changes by the ratio new/old.
            // For example, going from 2000 to 1000 gives a ratio of 0.5, and the center moves
            // halfway toward the origin.
            var center = GeoCommonHelper.GetWorldCenterAfterZooming(this.Viewport.WorldCenter, worldScale / this.Viewport.WorldScale, origin);
            this.Viewport = new MapViewport(center, worldScale, this.Viewport.Rotation);
        }

        /// <summary>
        /// Provides logic for the ViewportChangeCompleted event.
        /// </summary>
        /// <param name="eventArgs">A ViewportChangeCompletedEventArgs that contains the event data.</param>
        protected virtual void OnViewportChangeCompleted(ViewportChangeCompletedEventArgs eventArgs)
        {
            if (this.ViewportChangeCompleted != null)
                this.ViewportChangeCompleted(this, eventArgs);
        }

        protected virtual void OnDrawingProgressChanged(DrawingProgressChangedEventArgs eventArgs)
        {
            if (this.DrawingProgressChanged != null)
                this.DrawingProgressChanged(this, eventArgs);
        }

        #region Overrides
        public override void LayoutSubviews ()
        {
            base.LayoutSubviews ();

            var frame = this.Bounds;
            this.overlaysContainer.Frame = frame;
            this.eventContainer.Frame = frame;

            // On any layout pass the current center and scale are recomputed into an extent for
            // the new size and reapplied. This refits the viewport, fires completion events and
            // refreshes the view.
            var extent = GeoCommonHelper.GetBound (this.CurrentCenter, this.CurrentScale, this.MapUnit, (float)frame.Width, (float)frame.Height);

            this.ZoomTo (extent);
        }

        #endregion

        #region Private Methods
        void DrawingOverlayProgressChanged (object sender, DrawingProgressChangedEventArgs e)
        {
            // Progress totals only tile overlays, summed across all of them, whichever overlay
            // raised the change.
            var total = 0;
            var done = 0;
            foreach (var l in overlays.OfType<TileOverlay>()) {
                total += l.TotalTileCount;
                done += l.DrawnTileCount;
            }

            var args = new DrawingProgressChangedEventArgs (total, done);

            this.OnDrawingProgressChanged (args);
        }

        /// <summary>
        /// Debounces the refresh of behaviors and single-tile overlays: every call drops the
        /// previous timer, so only the last one within 300 ms fires. Multi-tile overlays are left
        /// out of this delayed refresh.
        /// </summary>
        void DeplayRefresh ()
        {
            if (this.delayRefreshTimer != null) {
                this.delayRefreshTimer.Invalidate ();
                this.delayRefreshTimer.Dispose ();
                this.delayRefreshTimer = null;
            }

            // Scheduling on the current run loop means this must be called from the UI thread for
            // the timer to fire.
            this.delayRefreshTimer = NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (300), t => {
                behaviors.ForEach (b => b.Refresh ());
                overlays.OfType<TileOverlay> ().Where (o => o.TileMode == TileMode.SingleTile)
                        .ForEach (o => o.Refresh ());
            });
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when this map is tapped.
        /// </summary>
        public event EventHandler<MapTapEventArgs> MapTap;
        
        /// <summary>
        /// Occurs when this map is double tapped.
        /// </summary>
        public event EventHandler<MapTapEventArgs> MapDoubleTap;
        
        /// <summary>
        /// Occurs when the user clicks and holds down the mouse button over this map.
        /// </summary>
        public event EventHandler<MapLongPressEventArgs> MapLongPress;

        private void InitEvents (UIView eventView)
        {
            var gestureManager = new GestureManager(eventView);
            gestureManager.DoubleTap = g => this.OnDoubleTap (new GestureArguments (this.GetMapInfo (), g));
            gestureManager.LongPress = g => this.OnLongPress (new GestureArguments (this.GetMapInfo (), g));
            gestureManager.Tap = g => this.OnTap (new GestureArguments (this.GetMapInfo (), g));
            gestureManager.TouchDown = g => this.OnTouchDown (new GestureArguments (this.GetMapInfo (), g));
            gestureManager.TouchUp = g => this.OnTouchUp (new GestureArguments (this.GetMapInfo (), g));
            gestureManager.TouchMove = g => this.OnTouchMove (new GestureArguments (this.GetMapInfo (), g));
        }
        #endregion

        #region Gesture Events

        /// <summary>
        /// Behaviors are tried in collection order. The first one that reports Handled stops the
        /// rest, so the default ViewportBehavior added in the constructor sees a touch only if no
        /// earlier behavior consumed it.
        /// </summary>
        protected virtual void OnTouchMove(GestureArguments e)
        {
            foreach (var behavior in this.behaviors)
            {
                if (this.ProcessTouchResult(behavior, () => behavior.OnTouchMove(e)))
                    return;
            }
        }

        protected virtual void OnTouchUp(GestureArguments e)
        {
            foreach (var behavior in this.behaviors)
            {
                if (this.ProcessTouchResult(behavior, () => behavior.OnTouchUp(e)))
                    return;
            }
        }
        protected virtual void OnTouchDown(GestureArguments e)
        {
            foreach (var behavior in this.behaviors)
            {
                if (this.ProcessTouchResult(behavior, () => behavior.OnTouchDown(e)))
                    return;
            }
        }
        protected virtual void OnTap(GestureArguments e)
        {
            // Subscribers to MapTap get the first chance to handle a tap. Setting Handled keeps
            // the behaviors from seeing it at all.
            var arg = new MapTapEventArgs(e, this.eventContainer);
            if (this.MapTap != null)
            {
                this.MapTap(this, arg);
                if (arg.Handled)
                    return;
            }

            foreach (var behavior in this.behaviors)
            {
                if (this.ProcessTouchResult(behavior, () => behavior.OnTap(e)))
                    return;
            }
        }
        protected virtual void OnLongPress(GestureArguments e)
        {
            var arg = new MapLongPressEventArgs(e, this.eventContainer);
            if (this.MapLongPress != null)
            {
                this.MapLongPress(this, arg);
                if (arg.Handled)
                    return;
            }

            foreach (var behavior in this.behaviors)
            {
                if (this.ProcessTouchResult(behavior, () => behavior.OnLongPress(e)))
                    return;
            }
        }
        protected virtual void OnDoubleTap(GestureArguments e)
        {
            var arg = new MapTapEventArgs(e, this.eventContainer);
            if (this.MapDoubleTap != null)
            {
                this.MapDoubleTap(this, arg);
                if (arg.Handled)
                    return;
            }

            foreach (var behavior in this.behaviors)
            {
                if (this.ProcessTouchResult(behavior, () => behavior.OnDoubleTap(e)))
                    return;
            }
        }

        /// <summary>
        /// Applies one behavior's result: it refreshes the behavior if asked, and moves the
        /// viewport, animated when the result gives a positive duration and immediately otherwise.
        /// It returns Handled so that the caller can stop offering the gesture to later behaviors.
        /// </summary>
        private bool ProcessTouchResult(GestureBehavior behavior, Func<GestureBehaviorResult> raiseBehavior)
        {
            var result = raiseBehavior();
            if (result.NeedToRefresh)
                behavior.Refresh();
            if (result.Viewport != null)
            {
                if (result.ViewportAnimationDuration > 0)
                    this.ChangeViewportWithAnimation(result.ViewportAnimationDuration, this.Viewport, result.Viewport.Value);
                else
                    this.Viewport = result.Viewport.Value;
            }

            return result.Handled;
        }

        /// <summary>
        /// Finds the specified layer for the specified layer name.
        /// </summary>
        /// <typeparam name="T">Can be any generic type</typeparam>
        /// <param name="name">Specifies the specified name of the layer.</param>
        /// <returns>Return FeatureLayer for type.</returns>
        public T FindLayer<T> (String name) where T : Layer
        {
            foreach (var overlay in overlays) {
                var layerOverlay = overlay as LayerOverlay;

                if (layerOverlay != null && layerOverlay.Layers.Contains (name))
                    return layerOverlay.Layers [name] as T;
            }

            return null;
        }

        /// <summary>
        /// Finds the layers.
        /// </summary>
        /// <typeparam name="T">Can be any generic type</typeparam>
        /// <returns>Return a layer collection which can hold FeatureLayer type.</returns>
        public T[] FindLayers<T> () where T : Layer
        {
            return overlays
                .OfType<LayerOverlay> ()
                .SelectMany (o => o.Layers)
                .OfType<T>().ToArray ();
        }

        /// <summary>
        /// Zooms to the specified feature.
        /// </summary>
        /// <param name="feature">The target feature.</param>
        public void ZoomTo (Feature feature)
        {
            if (feature == null)
                return;

            this.ZoomTo (feature.Geometry);
        }

        /// <summary>
        /// Zooms to the specified geometry.
        /// </summary>
        /// <param name="geometry">The target geometry.</param>
        public void ZoomTo (Geometry geometry)
        {
            if (geometry == null)
                return;

            this.ZoomTo (geometry.GetBound ());
        }

        /// <summary>
        /// Zooms to the specified bounding rectangle view of the specified geographical extent.
        /// </summary>
        /// <param name="bound">The geographical extent.</param>
        public void ZoomTo (GeoBound bound)
        {
            this.CurrentBound = bound;

            this.Refresh();
        }
        /// <summary>
        /// Zooms to the specified center and scale.
        /// </summary>
        /// <param name="worldCenter">The center with world coordinates.</param>
        /// <param name="worldScale">The new world scale.</param>
        public void ZoomTo(GeoPoint worldCenter, double worldScale)
        {
            // Uses Frame rather than Bounds for the pixel size, unlike the other extent
            // calculations here. The two differ only when the view is transformed.
            var extent = GeoBound.Create(worldCenter, worldScale, this.mapUnit, this.Frame.Width, this.Frame.Height);
            this.ZoomTo(extent);
        }

        /// <summary>
        /// Zooms to a smaller scale.
        /// </summary>
        public void ZoomIn()
        {
            var center = this.CurrentCenter;
            var newScale = this.CurrentScale.ZoomScaleIn(this.Scales.GetScales());
            this.ZoomTo(center, newScale);
        }

        /// <summary>
        /// Zooms to a smaller scale.
        /// </summary>
        /// <param name="animated">indication of whether play animation</param>
        public void ZoomIn(bool animated)
        {
            if (animated)
            {
                var center = this.CurrentCenter;
                var newScale = this.CurrentScale.ZoomScaleIn(this.Scales.GetScales());

                var newViewport = new MapViewport(center, newScale, this.Viewport.Rotation);
                ChangeViewportWithAnimation(200, this.Viewport, newViewport);
            }
            else
            {
                this.ZoomIn();
            }
        }

        /// <summary>
        /// Zooms to a bigger scale.
        /// </summary>
        public void ZoomOut()
        {
            var center = this.CurrentCenter;
            var newScale = this.CurrentScale.ZoomScaleOut(this.Scales.GetScales());
            this.ZoomTo(center, newScale);
        }

        /// <summary>
        /// Zooms to a bigger scale.
        /// </summary>
        /// <param name="animated">indication of whether play animation</param>
        public void ZoomOut(bool animated)
        {
            if (animated)
            {
                var center = this.CurrentCenter;
                var newScale = this.CurrentScale.ZoomScaleOut(this.Scales.GetScales());

                var newViewport = new MapViewport(center, newScale, this.Viewport.Rotation);
                ChangeViewportWithAnimation(200, this.Viewport, newViewport);
            }
            else
            {
                this.ZoomOut();
            }
        }

        /// <summary>
        /// Uses the stamen map as base map.
        /// </summary>
        public void UseStamenMapAsBaseMap()
        {
            this.UseStamenMapAsBaseMap(StamenMapType.Terrain);
        }

        /// <summary>
        /// Add dynamic layers
        /// </summary>
        /// <param name="layers">layers collection</param>
        public void AddDynamicLayers(params Layer[] layers)
        {
            this.AddDynamicLayers(null, layers);
        }

        /// <summary>
        /// Add Static Layers.
        /// </summary>
        /// <param name="layers">layers collection</param>
        public void AddStaticLayers(params Layer[] layers)
        {
            this.AddStaticLayers(null, layers);
        }

        /// <summary>
        /// Zoom to the full bound.
        /// </summary>
        public void ZoomToFullBound()
        {
            // The bound encloses every overlay's bound. If the result is null the view is left
            // unchanged, and unlike ZoomTo no explicit Refresh follows.
            var bound = GeoBound.CreateToInclude(this.Overlays.Select(o => o.GetBound()));
            if (bound != null)
                this.CurrentBound = bound;
        }

        /// <summary>
        /// Zooms to the full bound
        /// </summary>
        /// <param name="animated">Specify the value of whether animation is used</param>
        public void ZoomToFullBound(bool animated)
        {
            if (animated)
            {
                var bound = GeoBound.CreateToInclude(this.Overlays.Select(o => o.GetBound()));
                if (bound == null)
                    return;

                var newViewport = new MapViewport();
                newViewport.WorldCenter = bound.GetCentroid();
                newViewport.WorldScale = GeoCommonHelper.GetScale(bound, new GeoSize(this.Bounds.Width, this.Bounds.Height), this.mapUnit);
                newViewport.Rotation = this.Viewport.Rotation;
                // Compared with ==, whereas the unanimated path compares with Equals.
                if (this.Viewport == newViewport)
                    return;

                ChangeViewportWithAnimation(200, this.Viewport, newViewport);
            }
            else
            {
                this.ZoomToFullBound();
            }
        }

        /// <summary>
        /// Add the dynamic layers
        /// </summary>
        /// <param name="layerOverlayName">Specify the name of a <see cref="LayerOverlay"/></param>
        /// <param name="layers">Specify a layer collection to be added.</param>
        public void AddDynamicLayers(string layerOverlayName, params Layer[] layers)
        {
            this.AddLayers(layerOverlayName, TileMode.SingleTile, layers);
        }

        /// <summary>
        /// Add the static layers
        /// </summary>
        /// <param name="layerOverlayName">Specify the name of a <see cref="LayerOverlay"/></param>
        /// <param name="layers">Specify a layer collection to be added.</param>
        public void AddStaticLayers(string layerOverlayName, params Layer[] layers)
        {
            this.AddLayers(layerOverlayName, TileMode.MultiTile, layers);
        }

        /// <summary>
        /// Uses the open street map as base map.
        /// </summary>
        public void UseOpenStreetMapAsBaseMap()
        {
            UseLayerAsBaseMap("OpenStreetMap", new OpenStreetMapLayer());
        }

        /// <summary>
        /// Uses the google maps as base map.
        /// </summary>
        /// <param name="mapsType">Type of the maps.</param>
        public void UseGoogleMapsAsBaseMap(GoogleMapsType mapsType, string apiKey, string clientId)
        {
            UseLayerAsBaseMap(string.Format("GoogleMaps-{0}", mapsType), new GoogleMapsLayer(mapsType, apiKey, clientId));
        }

        /// <summary>
        /// Uses the bing maps as base map.
        /// </summary>
        /// <param name="mapsType">Maps type.</param>
        /// <param name="mapsKey">Maps key.</param>
        public void UseBingMapsAsBaseMap(BingMapsType mapsType, string mapsKey)
        {
            UseLayerAsBaseMap(string.Format("BingMaps-{0}", mapsType), new BingMapsLayer(mapsType, mapsKey));
        }

        /// <summary>
        /// Uses the stamen map as base map.
        /// </summary>
        /// <param name="mapType">Type of the map.</param>
        public void UseStamenMapAsBaseMap(StamenMapType mapType)
        {
            UseLayerAsBaseMap(string.Format("StamenMap-{0}", mapType), new StamenMapLayer(mapType));
        }

        private void AddLayers(string layerOverlayName, TileMode tileMode, Layer[] layers)
        {
            if (layers == null || layers.Length == 0)
                return;

            Overlay targetOverlay = null;
            if (string.IsNullOrEmpty(layerOverlayName))
            {
                // Without a name, layers go to the last overlay with the matching tile mode, so
                // dynamic and static layers never share an overlay.
                targetOverlay = this.overlays.OfType<LayerOverlay>().Where(lo => lo.TileMode == tileMode).LastOrDefault();
            }
            else
            {
                if (this.overlays.Contains(layerOverlayName))
                    targetOverlay = this.overlays[layerOverlayName];
            }

            var lOverlay = targetOverlay as LayerOverlay;
            // A name that is taken by a non-layer overlay is rejected rather than replaced.
            if (targetOverlay != null && lOverlay == null)
                throw new InvalidOperationException("The specified overlay name is not a LayerOverlay. Please use an existing LayerOverlay inside the Overlays collection or pass a brand new name, we will create one for you.");

            if (lOverlay == null)
            {
                lOverlay = new LayerOverlay();
                lOverlay.TileMode = tileMode;
                // Unnamed new overlays get a random name so they stay unique keys in the
                // collection.
                lOverlay.Name = string.IsNullOrEmpty(layerOverlayName) ? Guid.NewGuid().ToString() : layerOverlayName;
                this.overlays.Add(lOverlay);
            }

            lOverlay.Layers.AddRange(layers);
        }

        private void UseLayerAsBaseMap(string name, Layer layer)
        {
            // Each base map type and variant has its own fixed name, so calling this again reuses
            // the same overlay instead of stacking duplicates.
            var targetOverlay = this.overlays.FirstOrDefault(o => o.Name.Equals(name));

            LayerOverlay lOverlay = targetOverlay as LayerOverlay;
            if (targetOverlay != null && lOverlay == null)
                throw new InvalidOperationException("The specified overlay name is not a LayerOverlay. Please use an existing LayerOverlay inside the Overlays collection or pass a brand new name, we will create one for you.");

            if (lOverlay == null)
            {
                lOverlay = new LayerOverlay { Name = name };
                // Inserted at index 0 so the base map sits below all other overlays.
                this.overlays.Insert(0, lOverlay);
            }

            // Containment is checked for this new layer instance, which the overlay cannot already
            // hold. Each repeated call therefore adds another layer of the same type to the reused
            // overlay.
            if (!lOverlay.Layers.Contains(layer))
            {
                lOverlay.Layers.Add(layer);
            }
        }
        #endregion

        #region Private Methods

        private void ChangeViewportWithAnimation(double duration, MapViewport fromViewport, MapViewport toViewport)
        {
            // Set before the animator starts, so that MapInfo objects built for the first frames
            // already report that an animation is in progress.
            this.inAnimation = true;
            EaseFuncAnimator.RunAsync(duration, fromViewport, toViewport, (v) =>
            {
                // The animation flag stays set until a step delivers the target viewport. From
                // then on it stays false, because it is only ANDed and never set back to true
                // here. The flag is read by GetMapInfo, so the frames drawn during the animation
                // report InAnimation.
                this.inAnimation = this.inAnimation && v != toViewport;
                this.Viewport = v;
            });
        }

        #endregion

        private bool inAnimation;

        private NSTimer delayRefreshTimer;
    }
}
