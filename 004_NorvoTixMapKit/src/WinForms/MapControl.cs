using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WinForms {
	/// <summary>
	/// Map control for windows form application, it is used to display the maps.
	/// </summary>
	[ToolboxBitmap(typeof(MapControl), "Resources.MapControl.icon.bmp")]
	public class MapControl : Control, IMapControl {
		public event EventHandler<BoundChangedEventArgs> CurrentBoundChanged;

		#region Fields

		private TileHost tileHost;
		private System.Windows.Forms.Timer drawDelayTimer;
		private double minWorldScale;
		private double maxWorldScale;
		private bool isMaxBoundDirty;
		private GeoUnit mapUnit;
		private GeoBound maxBound;
		private ScaleLevels scaleLevels;
		private MapViewport viewport;
		private TimeSpan drawDelayTime;
		private SpatialReference spatialReference;
		private KeyedCollection<Popup> popupCollection;
		private KeyedCollection<Overlay> overlayCollection;
		private KeyedCollection<Adornment> adornmentCollection;
		private KeyedCollection<PlacementGroup> placementGroupCollection;
		private EventManager eventManager;
		private PlacementGroup placementGroup;
		private MouseBehaviorCollection mouseBehaviors;

		#endregion

		#region Constructor

		static MapControl() {
			// The license checking for winforms
		    GeoCommonHelper.CaughtStatusException += (sender, e) => {
		        // In order not to broken in winforms
				var newStatus = LicenseHelper.GetLicenseKey();
		        // The runtime result replaces the caught status only when it ranks higher, or
		        // ranks the same and carries no exception.
		        var runtimeStatus = ValidatorHelper.GetRuntimeLicenseResult();
		        var result = LicenseHelper.DecryptCaughtStatus(e.StatusData, newStatus).Item1;
		        // confirming the status is in compliance with late date
		        if (runtimeStatus.Status > result.Status || (runtimeStatus.Status == result.Status && runtimeStatus.Exception == null)) {
		            e.StatusData = LicenseHelper.EncryptCaughtStatus(runtimeStatus, newStatus);
		        }
		    };
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MapControl"/> class.
		/// </summary>
		public MapControl() {
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			tileHost = new TileHost();

			mouseBehaviors = new MouseBehaviorCollection();
			placementGroupCollection = new KeyedCollection<PlacementGroup>();

			Scales = new ScaleLevels();
		    var scales = Scales.GetScales();
		    // MaxScale is set before MinScale on purpose. minWorldScale is still 0 here, so the
		    // max is kept as given. MinScale is then clamped to it. In the reverse order MinScale
		    // would be clamped to a max of 0.
		    MaxScale = scales.Max();
		    MinScale = scales.Min();
		    viewport = new MapViewport(new GeoPoint(0, 0), 0, 0);

		    popupCollection = new KeyedCollection<Popup>();
			overlayCollection = new KeyedCollection<Overlay>();
		    adornmentCollection = new KeyedCollection<Adornment>();

			// Builtin Adornment
		    adornmentCollection.Add(new LogoAdornment());

			// register event for innercollection update
			overlayCollection.CollectionChanged += Overlays_CollectionChanged;

			// register mouse behaviors
		    mouseBehaviors.ForEach(item => item.RequestRefreshAction = () => Invoke(new Action(() => Refresh())));
		    // Only behaviors added after this point get their refresh callback from the handler
		    // below; the collection is empty when the loop above runs.
		    mouseBehaviors.CollectionChanged += MouseBehaviors_CollectionChanged;

			// default delay time for refresh the data
            drawDelayTime = TimeSpan.FromMilliseconds(300);

			// Register the popup collection changed
			Popups.CollectionChanged += Popups_CollectionChanged;

			// Event wireup
			eventManager = new EventManager();
			eventManager.RegisterEvents(this);
			eventManager.MapDoubleClick += MapControl_MapDoubleClick;
			eventManager.MapClick += MapControl_MapClick;
			eventManager.MapMouseDown += MapControl_MapMouseDown;
			eventManager.MapMouseMove += MapControl_MapMouseMove;
			eventManager.MapMouseUp += MapControl_MapMouseUp;
			eventManager.MapMouseWheel += MapControl_MapMouseWheel;
			eventManager.MapKeyDown += MapControl_MapKeyDown;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the map unit, used for calculating scales. 
		/// </summary>
		/// <value>
		/// The map unit.
		/// </value>
		public GeoUnit MapUnit {
			get { return mapUnit; }
			set {
				mapUnit = value;
				isMaxBoundDirty = true;
			}
		}

		/// <summary>
		/// Gets or sets the viewport of this control which shows the seen of map.
		/// </summary>
		/// <value>
		/// The viewport.
		/// </value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MapViewport Viewport {
			get { return viewport; }
			set {
				// Clamp into [MinScale, MaxScale] before comparing, so a viewport that only
				// differs beyond the limits counts as unchanged. With limits 1,000 to 500,000, a
				// requested 2,000,000 becomes 500,000.
				if (value.WorldScale < minWorldScale) {
					value.WorldScale = minWorldScale;
				} else if (value.WorldScale > maxWorldScale) {
					value.WorldScale = maxWorldScale;
				}

				// Equal viewports return here, so setting the same view again raises no
				// CurrentBoundChanged and restarts no timer.
				if (!viewport.Equals(value)) {
					// The old bound must be taken before the field is replaced, or the event would
					// report the new bound twice.
					GeoBound oldBound = GeoBound.Create(viewport.WorldCenter, 
						viewport.WorldScale, mapUnit, Width, Height);

					viewport = value;
					Invalidate();

				    // The full redraw is deferred, so a burst of viewport changes (dragging,
				    // wheel) restarts the timer and draws once after the last change.
				    DelayForRefresh(drawDelayTime);

					var mapInfo = GetMapInfo();
				    // Static tile overlays are drawn at once on every change; other overlays wait
				    // for the delayed draw in XTimer_Tick.
				    overlayCollection.ForEach(o => {
                        var tileOverlay = o as TileOverlay;
                        if(tileOverlay != null && tileOverlay.TileMode == TileMode.MultiTile)
                            tileOverlay.Draw(mapInfo);                        
				    });
					BoundChangedEventArgs eventArgs = new BoundChangedEventArgs(oldBound, CurrentBound);
					OnCurrentBoundChanged(eventArgs);
				}
			}
		}

		/// <summary>
		/// Gets the current scale of map.
		/// </summary>
		/// <value>
		/// The current scale.
		/// </value>
		public double CurrentScale {
			get { return Viewport.WorldScale; }
		}

		/// <summary>
		/// Gets the current map center.
		/// </summary>
		/// <value>
		/// The current center.
		/// </value>
		public GeoPoint CurrentCenter {
			get { return Viewport.WorldCenter; }
		}

		/// <summary>
		/// Gets or sets the current bound.
		/// </summary>
		/// <value>
		/// The current bound.
		/// </value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GeoBound CurrentBound {
			get { return GeoBound.Create(viewport.WorldCenter, viewport.WorldScale,
					mapUnit, Width, Height);
			}
			set {
				GeoBound bound = value;
				// Rotation is kept. The scale comes from fitting the bound into the current
				// control size, so the resulting scale depends on Width and Height.
				Viewport = new MapViewport {
					WorldCenter = bound.GetCentroid(),
					WorldScale = GeoCommonHelper.GetScale(bound, 
						new GeoSize(Width, Height), mapUnit),
					Rotation = viewport.Rotation
				};
			}
		}

		/// <summary>
		/// Gets the current rotation angle.
		/// </summary>
		/// <value>
		/// The rotation angle.
		/// </value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double Rotation {
			get { return Viewport.Rotation; }
			set {
				Viewport =
					new MapViewport(viewport.WorldCenter, viewport.WorldScale, value);
			}
		}
		

		/// <summary>
		/// Gets or sets the max scale. when setting the MaxScale larger than the current scale, the current scale maybe changed.
		/// </summary>
		/// <value>
		/// The max scale.
		/// </value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double MaxScale {
			get { return maxWorldScale; }
			// The two limits clamp against each other, so the order in which they are set matters.
			// With min 1,000, setting max 500 stores 1,000.
			set { maxWorldScale = value < minWorldScale ? minWorldScale : value; }
		}

		/// <summary>
		/// Gets or sets the min scale for viewing the map. when setting the MinScale smaller than the current scale, the current scale maybe changed.
		/// </summary>
		/// <value>
		/// The min scale.
		/// </value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double MinScale {
			get { return minWorldScale; }
			set { minWorldScale = value > maxWorldScale ? maxWorldScale : value; }
		}

		/// <summary>
		/// Gets the max bound of the map view. this info can be derived from the map control resolutions and overlays collection.
		/// Please ensure that the resolutions of map control is in descending order.
		/// </summary>
		/// <value>
		/// The max bound.
		/// </value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GeoBound MaxBound {
			get {
			    // Computed lazily and cached. MapUnit and Scales mark it dirty, so a change of
			    // either rebuilds it on next read.
			    if (maxBound == null || isMaxBoundDirty) {
			        var firstScale = Scales.FirstOrDefault();
                    if(firstScale != null) {
                        var resolution = GeoConversion.ConvertToResolution(firstScale.Scale, MapUnit);
                        // The bound is centered on the origin and spans 256 * resolution per side.
                        // A resolution of 2 gives -256..256 on both axes.
                        var maxWidth = 128 * resolution;
                        var maxHeight = 128 * resolution;
                        maxBound = new GeoBound(-maxWidth, -maxHeight, maxWidth, maxHeight);
                    }
			        // The flag is cleared even when Scales is empty, so a bound already built
			        // stays as it was, and a missing one stays null.
			        isMaxBoundDirty = false;
			    }
                return maxBound;
			}
		}

		/// <summary>
        /// Gets or sets the scales.
        /// </summary>
        /// <value>
        /// The scales.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ScaleLevels Scales {
			get { return scaleLevels; }
			set {
				scaleLevels = value;
				isMaxBoundDirty = true;
			}
		}

		/// <summary>
		/// Gets the overlays which are used for rendering the current map view. can be modified.
		/// </summary>
		/// <value>
		/// The layers.
		/// </value>
		public KeyedCollection<Overlay> Overlays {
			get { return overlayCollection; }
		}

		/// <summary>
		/// Gets or sets the spatial reference.
		/// </summary>
		/// <value>
		/// The spatial reference.
		/// </value>
	    public SpatialReference SpatialReference {
			get { return spatialReference; }
			set {
			    if (spatialReference != value) {
                    // Assigning the same reference again is ignored. A new reference resets
                    // MapUnit, which also marks MaxBound dirty.
                    spatialReference = value;
                    if (spatialReference != null) MapUnit = spatialReference.Unit;
				}
			}
		}

		/// <summary>
		/// Gets the mouse behaviors of current map.
		/// </summary>
		/// <value>
		/// The mouse behaviors.
		/// </value>
		public MouseBehaviorCollection Behaviors {
			get { return mouseBehaviors; }
		}

		/// <summary>
		/// Gets the default placement group(graphics overlay).
		/// </summary>
		/// <value>
		/// The placement group.
		/// </value>
		public PlacementGroup Placements {
			get {
			    placementGroup = placementGroup ?? new PlacementGroup();
				// The default group is registered lazily on first access, and that access triggers
				// a refresh.
				if (!placementGroupCollection.Contains(placementGroup)) {
					placementGroupCollection.Add(placementGroup);
					Refresh();
				}
			    return placementGroup;
			}
		}

		/// <summary>
		/// Gets the adornments.
		/// </summary>
		/// <value>
		/// The adornments.
		/// </value>
		public KeyedCollection<Adornment> Adornments {
			get { return adornmentCollection; }
		}		
		

		/// <summary>
		/// Gets the placement groups which can be used for fetching all graphics on the map controls.
		/// </summary>
		/// <value>
		/// The placement groups.
		/// </value>
		public KeyedCollection<PlacementGroup> PlacementGroups {
			get { return placementGroupCollection; }
		}

		/// <summary>
		/// Gets the popups collection.
		/// </summary>
		/// <value>
		/// The popup collection.
		/// </value>
		public KeyedCollection<Popup> Popups {
			get { return popupCollection; }
		}
		#endregion

		#region Event release
		/// <summary>
		/// Occurs when [map mouse down].
		/// </summary>
		public event EventHandler<MapMouseEventArgs> MapMouseDown;

		/// <summary>
		/// Occurs when [map mouse up].
		/// </summary>
		public event EventHandler<MapMouseEventArgs> MapMouseUp;

		/// <summary>
		/// Occurs when [map mouse move].
		/// </summary>
		public event EventHandler<MapMouseEventArgs> MapMouseMove;

		/// <summary>
		/// Occurs when [map click].
		/// </summary>
		public event EventHandler<MapMouseEventArgs> MapClick;

		/// <summary>
		/// Occurs when [map double click].
		/// </summary>
		public event EventHandler<MapMouseEventArgs> MapDoubleClick;

		/// <summary>
		/// Occurs when [map mouse wheel].
		/// </summary>
		public event EventHandler<MapMouseEventArgs> MapMouseWheel;

		/// <summary>
		/// Occurs when [map key down].
		/// </summary>
		public event EventHandler<MapKeyDownEventArgs> MapKeyDown;

		/// <summary>
		/// Occurs when [view port change completed].
		/// </summary>
		public event EventHandler<ViewportChangeCompletedEventArgs> ViewportChangeCompleted;

		#endregion

		#region Public members
		/// <summary>
		/// The control size has been changed
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);

			Invalidate();

			DelayForRefresh(drawDelayTime);
		}

		/// <summary>
		/// Zooms to the specified feature and refresh the view of map control. it equals to refreshing map control by manually setting CurrentBound.
		/// </summary>
		/// <param name="feature">The feature.</param>
		public void ZoomTo(Feature feature) {
			ZoomTo(feature?.Geometry);
		}

		/// <summary>
		/// Zooms to the specified geometry and refresh the view of map control. it equals to refreshing map control by manually setting CurrentBound.
		/// </summary>
		/// <param name="geometry">The geometry.</param>
		public void ZoomTo(Geometry geometry) {
			if (geometry == null) { return; }
			ZoomTo(geometry.GetBound());
		}

		/// <summary>
		/// Zooms to the specified bound . it equals to refreshing map control by manually setting CurrentBound.
		/// </summary>
		/// <param name="bound">The bound.</param>
		public void ZoomTo(GeoBound bound) {
			CurrentBound = bound;
			Refresh();
		}

		/// <summary>
		/// Zooms to the bound that includes the bounds of all overlays.
		/// </summary>
		public void ZoomToFullBound() {
			GeoBound bound = GeoBound.CreateToInclude(overlayCollection.Select(o => o.GetBound()));
			if (bound != null) {
				CurrentBound = bound;
			}
		}


		/// <summary>
        /// Zooms the world center to the specified map world center with specified scale. 
		/// </summary>
		/// <param name="worldCenter">The world center.</param>
		/// <param name="worldScale">The world scale.</param>
		public void ZoomTo(GeoPoint worldCenter, double worldScale) {
			// Going through a bound means the scale is recomputed from it. For a given size, this
			// should give back about the same scale.
			var bound = GeoBound.Create(worldCenter, worldScale, mapUnit, Width, Height);
            ZoomTo(bound);
		}

		/// <summary>
		/// Zooms the current view to the next scale level. snaping to next build-in scale level
		/// </summary>
		public void ZoomIn() {
			GeoPoint worldCenter = CurrentCenter;
		    // The new scale is snapped to the next built-in level, not multiplied by a factor.
		    var nextScale = GeoCommonHelper.ZoomScaleIn(CurrentScale, Scales.GetScales());
			ZoomTo(worldCenter, nextScale);
		}

		/// <summary>
		/// Zooms the current view to the previous scale level. snaping to previous build-in scale level
		/// </summary>
		public void ZoomOut() {
            GeoPoint worldCenter = CurrentCenter;
            var nextScale = GeoCommonHelper.ZoomScaleOut(CurrentScale, Scales.GetScales());
            ZoomTo(worldCenter, nextScale);
		}

		/// <summary>
		/// Loads the map settings from specified xml markup.
		/// </summary>
		/// <param name="state">The xml markup.</param>
		public void LoadFromXml(XElement state) {
            // Unit and scale limits are restored first and the viewport last, so the restored view
            // is clamped and sized with the loaded settings.
            MapUnit = state.ReadEnum<GeoUnit>("MapUnit");
            MinScale = state.ReadDouble("MinScale");
            MaxScale = state.ReadDouble("MaxScale");
		    SpatialReference = state.ReadStorable<SpatialReference>("SpatialReference");

            // Restore the scales collection
            state.ReadCollection("Scales", Scales, e => StorageHelper.LoadStorable<ScaleLevel>(e));

            // Restore the behavior collection
            state.ReadCollection("Behaviors", Behaviors, e => StorageHelper.LoadStorable<MouseBehavior>(e));

            // Restore the overlay collection
            state.ReadCollection("Overlays", Overlays, e => StorageHelper.LoadStorable<Overlay>(e));

			// Restore the viewport the control
            Viewport = state.ReadStorable<MapViewport>("Viewport");
		}

		/// <summary>
		/// Saves the map settings into xml format. 
		/// next time while you rebuild the map control, you can use the saved state to restore your scene quickly.
		/// </summary>
		/// <returns></returns>
		public XElement SaveAsXml() {
			// Root node
			XElement root = StorageHelper.CreateObjectRoot(this, "MapControl");

			// Create child nodes
            root.AppendEnum("MapUnit", MapUnit);
            root.AppendStorable("Viewport", Viewport);
            root.AppendDouble("MinScale", MinScale);
            root.AppendDouble("MaxScale", MaxScale);
            root.AppendStorable("SpatialReference", SpatialReference);

			// Persist the scales collection
            root.AppendEnumerable("Scales", Scales, e=>e.SaveAsXml());

			// Persist the behavior collection
            root.AppendEnumerable("Behaviors", Behaviors, e=>e.SaveAsXml());

			// Persist the overlay collection
            root.AppendEnumerable("Overlays", Overlays, e=>e.SaveAsXml());

            return root;
		}

		/// <summary>
		/// Fetches the status of the map. including current resolution and so on.
		/// </summary>
		/// <returns>An instance which can offer lots of useful info.</returns>
		public MapInfo GetMapInfo() {
		    // A zero scale means no view has been set yet. Assigning CurrentBound goes through the
		    // Viewport setter, so this call can raise CurrentBoundChanged and start the delay
		    // timer as a side effect.
		    if (viewport.WorldScale == 0 && mapUnit != GeoUnit.Unknown) {
		        CurrentBound = GeoCommonHelper.GetMaxBound(mapUnit);
		    }

		    MapInfo info = new MapInfo();
		    info.MapUnit = MapUnit;
		    info.SpatialReference = SpatialReference;
		    info.Rotation = Viewport.Rotation;
		    info.CurrentScale = Viewport.WorldScale;
		    // The center is cloned so callers of MapInfo cannot move the live viewport through it.
		    info.CurrentCenter = (GeoPoint)viewport.WorldCenter.Clone();
		    info.CurrentBound = CurrentBound;
		    info.ScreenWidth = Width;
		    info.ScreenHeight = Height;
		    info.MaxBound = MaxBound;
		    info.Scales.Clear();
		    foreach (ScaleLevel scaleLevel in Scales) {
		        info.Scales.Add(scaleLevel.Scale);
		    }
		    // The index is snapped against the scale list copied above, so it follows the order of
		    // Scales.
		    info.ScaleLevelIndex = GeoCommonHelper.GetSnappedScaleIndex(viewport.WorldScale, info.Scales);
		    return info;
		}

		/// <summary>
		/// Finds all the layers with specific type.
		/// </summary>
		/// <typeparam name="T">The type of layer</typeparam>
		/// <returns>All matched layers</returns>
		public T[] FindLayers<T>() where T : Layer {
			List<T> result = new List<T>();
			foreach (var overlay in overlayCollection) {
				var layerOverlay = overlay as LayerOverlay;

				if (layerOverlay != null) {
					result.AddRange(layerOverlay.Layers.OfType<T>().ToArray());
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Finds the first layer with specific name and type in the layer overlays.
		/// </summary>
		/// <typeparam name="T">The type of layer</typeparam>
		/// <param name="layerName">Name of the layer.</param>
		/// <returns>The matched layer, or null.</returns>
		public T FindLayer<T>(string layerName) where T : Layer {
			foreach (var overlay in overlayCollection) {
				var layerOverlay = overlay as LayerOverlay;

				if (layerOverlay != null && layerOverlay.Layers.Contains(layerName)) {
					return layerOverlay.Layers[layerName] as T;
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the overlay with specific name.
		/// </summary>
		/// <typeparam name="T">The type of overlay</typeparam>
		/// <param name="name">The name.</param>
		/// <returns>The first matched overlay.</returns>
		public T FindOverlay<T>(string name) where T : Overlay {
		    // Returns null both for an unknown name and for an overlay of another type.
		    return overlayCollection.Contains(name) ? overlayCollection[name] as T : default(T);
		}

		/// <summary>
		/// Zooms to scale specified by world scale around the center of the current bound.
		/// </summary>
		/// <param name="worldScale">The zoom scale.</param>
		public void ZoomToScaleByOrigin(double worldScale) {
			ZoomToScaleByOrigin(worldScale, CurrentBound.GetCentroid());
		}

		/// <summary>
		/// Zooms to scale specified by world scale and world origin.
		/// </summary>
		/// <param name="worldScale">The zoom scale.</param>
		/// <param name="worldOrigin">The world origin.</param>
		public void ZoomToScaleByOrigin(double worldScale, GeoPoint worldOrigin) {
            var worldCenter = GeoCommonHelper.GetWorldCenterAfterZooming(
                viewport.WorldCenter, worldScale/viewport.WorldScale, worldOrigin);
		    Viewport = new MapViewport(worldCenter, worldScale, viewport.Rotation);
		}

		/// <summary>
		/// Refreshes the render control by repainting the current view.
		/// </summary>
		public void Refresh() {
			Refresh(RefreshType.Reposition);
		}

		/// <summary>
        /// Refreshes the render control by specified refresh type.
        /// </summary>
        /// <param name="refreshType">Type of the refresh.</param>
        public void Refresh(RefreshType refreshType)
		{
			// Nothing can be drawn without a unit or with a zero-sized client area. The same guard
			// is used in OnPaint and XTimer_Tick.
			if (mapUnit == GeoUnit.Unknown || Width == 0 || Height == 0)
				return;

			// Only Redraw reloads behaviors and overlays; Reposition only invalidates and
			// repaints from what is already loaded.
			if (refreshType == RefreshType.Redraw) {
			    mouseBehaviors.ForEach(o => o.Invalidate());
			    overlayCollection.ForEach(o => o.Refresh());
			}

			Invalidate();
		}

		/// <summary>
		/// Refreshes the render control by reloading all the data from specified overlays.
		/// </summary>
		/// <param name="overlays">The layers.</param>
		public void Refresh(params IOverlay[] overlays) {
			if (overlays == null)
				return;

			for (int i = 0; i < overlays.Length; i++) {
				Overlay overlay = overlays[i] as Overlay;
				if (overlay != null) {
					overlay.Refresh();
				}
			}
			Invalidate();
		}

		/// <summary>
		/// Refreshes the render control by reloading all the data from specified overlays.
		/// </summary>
		/// <param name="overlayNames">The overlay names.</param>
		public void Refresh(params string[] overlayNames) {
			if (overlayNames == null)
				return;

			IOverlay[] overlays =
				overlayCollection.Where(o => overlayNames.Any(n => n == o.Name)).Cast<IOverlay>().ToArray();
		    Refresh(overlays);
		}
		#endregion

		#region Draw the control content
		/// <summary>
		/// Paint the whole map by following steps:
		/// 1. Paint the visible overlays
		/// 2. Paint the mouse behaviors
		/// 3. PlacementGroups Rendering.
		/// 4. Popup positioning
		/// 5. Paint the adornments
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e) {
		    if (mapUnit == GeoUnit.Unknown || Width == 0 || Height == 0)
				return;

			Graphics g = e.Graphics;
			g.InterpolationMode = InterpolationMode.NearestNeighbor;
		    g.Clear(BackColor);

			MapInfo mapInfo = GetMapInfo();

			var licenseResult = ValidatorHelper.GetLicenseResult();
			// Only these four statuses enable drawing. Any other status leaves the map blank,
			// apart from behaviors and the attribution text.
			bool isLicensed = licenseResult.Status == LicenseStatus.Full
				|| licenseResult.Status == LicenseStatus.Trial
                || licenseResult.Status == LicenseStatus.RunTime
				|| licenseResult.Status == LicenseStatus.Temporary;

			// Paint the layers
			if (isLicensed) {
				// Overlays paint in collection order, so index 0 is the bottom layer.
				// AddBaseMapLayer relies on this.
				for (int i = 0; i < overlayCollection.Count; i++) {
					Overlay overlay = overlayCollection[i];
					if (overlay.IsVisible) {
						overlay.OnPaint(e.Graphics, mapInfo);
					}
				}
			}

			// Paint the mouse behaviors
			Behaviors.ForEach(behavior => behavior.Draw((Graphics) g, mapInfo));

			if (isLicensed) {
				// Paint the placement groups
                placementGroupCollection.ForEach(placementGroup => placementGroup.Draw(g, mapInfo));

				// Reposition the Popups
                Popups.ForEach(popup => {
                    popup.Reposite(mapInfo);
                });

				// Paint the Adornments
                adornmentCollection.ForEach(adornment => adornment.OnPaint(g, mapInfo));
			}

			// License Notification
			DrawAttribution(g);
        }

		/// <summary>
		/// Releases all resources used by this <see cref="T:System.Windows.Forms.Control"/>.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			// Base disposal runs first. The owned behaviors, overlays, placement groups and the
			// event manager are released only on explicit disposal, not from a finalizer.
			base.Dispose(disposing);

			if (disposing) {
                mouseBehaviors.ForEach(o => o.Dispose());
                overlayCollection.ForEach(o => o.Dispose());
                placementGroupCollection.ForEach(p => p.Dispose());
				eventManager.Dispose();
				// The timer only exists once DelayForRefresh has been called, hence the null
				// check.
				drawDelayTimer?.Dispose();
			}
        }

		/// <summary>
		/// Draws the attribution.
		/// </summary>
		/// <param name="g">The g.</param>
		private void DrawAttribution(Graphics g) {
			if (!string.IsNullOrEmpty(ValidatorHelper.LicenseAttributionText)) {
                // A background-colored box is filled first so the text stays readable over map
                // content in the bottom-right corner.
                g.FillRectangle(new SolidBrush(BackColor),
                    new RectangleF(Width - ValidatorHelper.LicenseAttributionTextSizeF.Width,
                    Height - ValidatorHelper.LicenseAttributionTextSizeF.Height, 
                    ValidatorHelper.LicenseAttributionTextSizeF.Width, ValidatorHelper.LicenseAttributionTextSizeF.Height));
                g.DrawString(ValidatorHelper.LicenseAttributionText, ValidatorHelper.LicenseAttributionFont,
                    ValidatorHelper.LicenseAttributionBrush,
                    Width - ValidatorHelper.LicenseAttributionTextSizeF.Width,
                    Height - ValidatorHelper.LicenseAttributionTextSizeF.Height);
			}
		}
		#endregion

		#region Event manager
		/// <summary>
		/// Called when [view port change completed].
		/// </summary>
		/// <param name="eventArgs">The <see cref="ViewportChangeCompletedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnViewportChangeCompleted(ViewportChangeCompletedEventArgs eventArgs) {
			ViewportChangeCompleted?.Invoke(this, eventArgs);
		}

		protected virtual void OnCurrentBoundChanged(BoundChangedEventArgs eventArgs) {
			CurrentBoundChanged?.Invoke(this, eventArgs);
		}

        void Popups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add: {
                    var mapInfo = GetMapInfo();
                    e.NewItems.OfType<Popup>().ForEach(p => {
                        p.Reposite(mapInfo);
                        // The popup is positioned before it becomes a child control, so it does
                        // not show at a stale location first.
                        Controls.Add(p);
                    });
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                    e.OldItems.OfType<Popup>().ForEach(p => Controls.Remove(p));
                    break;
                case NotifyCollectionChangedAction.Replace: {
                    for (int i = 0; i < e.OldItems.Count; i++) {
                        // The new popup takes the old one's child index, so its z-order among the
                        // child controls is kept.
                        int location = Controls.IndexOf((Control)e.OldItems[i]);
                        Controls.RemoveAt(location);
                        Control control = (Control)e.NewItems[i];
                        Controls.Add(control);
                        Controls.SetChildIndex(control, location);
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                    popupCollection.ForEach(p => Controls.Remove(p));
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    break;
            }
        }

        void MouseBehaviors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.OldItems != null) {
                e.OldItems.Cast<MouseBehavior>().ForEach(o => o.RequestRefreshAction = null);
            }

            // Removed behaviors lose their refresh callback. All current ones get it again, which
            // covers additions.
            mouseBehaviors.ForEach(b => b.RequestRefreshAction = () => Invoke(new Action(() => Refresh())));
        }

		/// <summary>
		/// Handles the CollectionChanged event of the InnerCollection control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
		void Overlays_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
		    if (e.OldItems != null) {
		        e.OldItems.Cast<Overlay>().ForEach(o => o.RequestRefreshAction = null);
		    }

            // Invoke marshals the refresh onto the UI thread, so overlays may request a refresh
            // from worker threads.
            overlayCollection.ForEach(o => o.RequestRefreshAction = () => Invoke(new Action(() => Refresh())));
		}

		/// <summary>
        /// General methods for dispatching event to mouse behavior.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="GetBehaviorResult">The get behavior result.</param>
        private void GeneralOnMapEvent<T>(T e, string eventName, Func<MouseBehavior, MouseBehaviorResult> GetBehaviorResult) where T : EventArgs {
			// The license checking
            var licenseResult = ValidatorHelper.GetLicenseResult();
            // The same four statuses as OnPaint. An unlicensed control ignores all input and only
            // repaints so the licence text shows.
            bool isLicensed = licenseResult.Status == LicenseStatus.Full
                || licenseResult.Status == LicenseStatus.Trial
                || licenseResult.Status == LicenseStatus.RunTime
                || licenseResult.Status == LicenseStatus.Temporary;
            if (!isLicensed) {
                Invalidate();   // Refresh it to display the license info
                return;
            }

            // Graphics payload
			if (OnPlacementEvent(e, eventName)) {
				return;
			}

		    // Behaviors run from last added to first, so a later behavior can claim the event
		    // before earlier ones see it.
		    foreach (var behavior in mouseBehaviors.Reverse()) {
		        if (behavior.IsEnabled) {
		            var behaviorResult = GetBehaviorResult(behavior);
		            // A behavior may move the view. Going through the Viewport setter applies the
		            // scale clamp and raises the bound event.
		            if (behaviorResult.Viewport != null) Viewport = behaviorResult.Viewport.Value;

		            if (behaviorResult.IsInvalidate) Invalidate();

                    if (behaviorResult.NeedToRefresh) {
		                // With a delay, refreshes are coalesced by the timer; without one,
		                // behaviors and overlays reload immediately.
		                if (behaviorResult.RefreshDelay != null) {
                            DelayForRefresh(behaviorResult.RefreshDelay.Value);
		                } else {
                            Refresh(RefreshType.Redraw);
		                }
		            }

		            // Handled stops both the remaining behaviors and the public event below.
		            if (behaviorResult.Handled) return;
		        }
		    }

            // Public events fire only if no placement or behavior handled the event. The name
            // string must match one of these cases exactly.
            switch (eventName) {
                case "MapDoubleClick":
                    if(MapDoubleClick != null)
                        MapDoubleClick(this, e as MapMouseEventArgs);
                    break;
                case "MapClick":
                    if (MapClick != null)
                        MapClick(this, e as MapMouseEventArgs);
                    break;
                case "MapMouseDown":
                    if (MapMouseDown != null)
                        MapMouseDown(this, e as MapMouseEventArgs);
                    break;
                case "MapMouseMove":
                    if (MapMouseMove != null)
                        MapMouseMove(this, e as MapMouseEventArgs);
                    break;
                case "MapMouseUp":
                    if (MapMouseUp != null)
                        MapMouseUp(this, e as MapMouseEventArgs);
                    break;
                case "MapMouseWheel":
                    if (MapMouseWheel != null)
                        MapMouseWheel(this, e as MapMouseEventArgs);
                    break;
                case "MapKeyDown":
                    if (MapKeyDown != null)
                        MapKeyDown(this, e as MapKeyDownEventArgs);
                    break;
            }
		}

		/// <summary>
		/// Process the event in placement layer
		/// </summary>
		/// <param name="e">The event</param>
		/// <param name="eventName">Event name</param>
		/// <returns>Weather the event has been handled</returns>
		private bool OnPlacementEvent(EventArgs e, string eventName) {
			// Only mouse events reach placements, so MapKeyDown always falls through to the
			// behaviors.
			if (e is MapMouseEventArgs) {
				MapMouseEventArgs eventArgs = e as MapMouseEventArgs;
				GeoBound bound = CurrentBound;

				// Groups and placements are walked in reverse draw order, so the topmost drawn
				// placement gets the first chance.
				foreach (var placementGroup in placementGroupCollection.Reverse())
				    foreach (var placement in placementGroup.Reverse()) {
				        switch (eventName) {
				            case "MapClick":
				                if (placement.HasClickHandler && 
									(placement.IsMouseIn || IsScreenCoordInPlacement(eventArgs, bound, placement))) {
				                    placement.OnClick();
				                    return true;
				                }
				                break;

				            case "MapMouseDown":
				                if (placement.HasMouseDownHandler && 
									(placement.IsMouseIn || IsScreenCoordInPlacement(eventArgs, bound, placement))) {
				                    placement.OnMouseDown();
				                    return true;
				                }
				                break;

				            case "MapMouseMove":
				                if (placement.HasMouseEnterHandler || placement.HasMouseLeaveHandler || placement.HasMouseHoverHandler) {
				                    // Enter and leave are reported once per crossing, and each
				                    // crossing consumes the move event.
				                    bool isIn = IsScreenCoordInPlacement(eventArgs, bound, placement);
				                    if (!placement.IsMouseIn && isIn) {
				                        placement.IsMouseIn = true;
				                        placement.OnMouseEnter();
				                        return true;
				                    }
				                    if (placement.IsMouseIn && !isIn) {
				                        placement.IsMouseIn = false;
				                        placement.OnMouseLeave();
				                        return true;
				                    }
				                }

				                // Hover does not return, so a hovered placement still lets the
				                // move reach other placements and the behaviors.
				                if (placement.HasMouseHoverHandler && 
									(placement.IsMouseIn || IsScreenCoordInPlacement(eventArgs, bound, placement))) {
				                    placement.OnMouseHover();
				                }
				                break;

				            case "MapMouseUp":
				                if (placement.HasMouseUpHandler && 
									(placement.IsMouseIn || IsScreenCoordInPlacement(eventArgs, bound, placement))) {
				                    placement.OnMouseUp();
				                    return true;
				                }
				                break;

				            default:
				                // Events other than the four listed (double click, wheel) stop the
				                // search at the first placement and are left unhandled here.
				                return false;
				        }
				    }
			}
			return false;
		}

		/// <summary>
		/// Determines whether [is screen coord in placement] [the specified Placement].
		/// </summary>
		/// <param name="eventArgs">The event arguments.</param>
		/// <param name="bound">Current World bound</param>
		/// <param name="placement">The Placement.</param>
		/// <returns>
		/// 	<c>true</c> if [is screen coord in placement] [the specified Placement]; otherwise, <c>false</c>.
		/// </returns>
		private bool IsScreenCoordInPlacement(MapMouseEventArgs eventArgs, GeoBound bound, Placement placement) {
			// The hit test uses the placement's drawn screen bound for the current bound, size and
			// rotation, so it matches what the user sees.
			var placementBound = placement.GetDrawingBound(bound, Width, Height, Viewport.Rotation);
			return placementBound.Contains(eventArgs.ScreenCoordinate);
		}
		#endregion

		#region MapControl Event Handler
		/// <summary>
		/// Delay refresh for improving performance
		/// </summary>
		/// <param name="time">delay times</param>
		private void DelayForRefresh(TimeSpan time) {
			if (drawDelayTimer == null) {
				drawDelayTimer = new System.Windows.Forms.Timer();
			    drawDelayTimer.Interval = (int) drawDelayTime.TotalMilliseconds;
				drawDelayTimer.Tick += XTimer_Tick;
			}

			// Every call sets the interval from its own argument, so a behavior's RefreshDelay
			// overrides the default 300 ms for that cycle.
			drawDelayTimer.Interval = (int) time.TotalMilliseconds;

			// Stopping and starting again restarts the countdown. Calls at 0, 100 and 200 ms with
			// a 300 ms delay lead to a single tick at about 500 ms.
			if (drawDelayTimer.Enabled) {
				drawDelayTimer.Stop();
			}
			drawDelayTimer.Start();
		}

		void XTimer_Tick(object sender, EventArgs e) {
			// The timer is one-shot; it is stopped before any work so a slow draw cannot trigger
			// another tick.
			drawDelayTimer.Stop();
			// The completion event is raised even when the map cannot be drawn yet.
			OnViewportChangeCompleted(new ViewportChangeCompletedEventArgs(viewport));
            
            if (mapUnit == GeoUnit.Unknown || Width == 0 || Height == 0) {
                return;
            }

			MapInfo mapInfo = GetMapInfo();
			mouseBehaviors.ForEach(behavior => behavior.Invalidate());
		    // Every overlay reloads here, once per settled view.
		    overlayCollection.ForEach(o=>o.Draw(mapInfo));
			Invalidate();
		}

		private void MapControl_MapDoubleClick(object sender, MapMouseEventArgs e) {
			GeneralOnMapEvent(e, "MapDoubleClick", behavior => behavior.OnMapDoubleClick(e));
		}

		private void MapControl_MapClick(object sender, MapMouseEventArgs e) {
			GeneralOnMapEvent(e, "MapClick", behavior => behavior.OnMapClick(e));
		}

		private void MapControl_MapMouseDown(object sender, MapMouseEventArgs e) {
			GeneralOnMapEvent(e, "MapMouseDown", behavior => behavior.OnMapMouseDown(e));
		}

		private void MapControl_MapMouseMove(object sender, MapMouseEventArgs e) {
			GeneralOnMapEvent(e, "MapMouseMove", behavior => behavior.OnMapMouseMove(e));
		}

		private void MapControl_MapMouseUp(object sender, MapMouseEventArgs e) {
			GeneralOnMapEvent(e, "MapMouseUp", behavior => behavior.OnMapMouseUp(e));
		}

		private void MapControl_MapMouseWheel(object sender, MapMouseEventArgs e) {
			GeneralOnMapEvent(e, "MapMouseWheel", behavior => behavior.OnMapMouseWheel(e));
		}
		
		private void MapControl_MapKeyDown(object sender, MapKeyDownEventArgs e) {
			GeneralOnMapEvent(e, "MapKeyDown", behavior => behavior.OnMapKeyDown(e));
		}
		#endregion
	    
		#region Base maps and layers
        /// <summary>
        /// Uses the open street map as base map. It is supposed to only use this method once before initialize the main user interface.
        /// </summary>
        public void UseOpenStreetMapAsBaseMap() {
            AddBaseMapLayer("OpenStreetMap", new OpenStreetMapLayer());
        }

        /// <summary>
        /// Uses the google maps as base map. It is supposed to only use this method once before initialize the main user interface.
        /// </summary>
        /// <param name="mapsType">Type of the maps.</param>
        public void UseGoogleMapsAsBaseMap(GoogleMapsType mapsType, string apiKey, string clientId) {
            AddBaseMapLayer(string.Format("GoogleMaps-{0}", mapsType), new GoogleMapsLayer(mapsType, apiKey, clientId));
        }

        /// <summary>
        /// Uses the bing maps as base map. It is supposed to only use this method once before initialize the main user interface.
        /// </summary>
        /// <param name="mapsType">Type of the maps.</param>
        /// <param name="mapsKey">The maps key.</param>
        public void UseBingMapsAsBaseMap(BingMapsType mapsType, string mapsKey) {
            AddBaseMapLayer(string.Format("BingMaps-{0}", mapsType), new BingMapsLayer(mapsType, mapsKey));
        }

        /// <summary>
        /// Uses the stamen maps as base map. It is supposed to only use this method once before initialize the main user interface.
        /// </summary>
        public void UseStamenMapAsBaseMap() {
            var layer = new StamenMapLayer();
            AddBaseMapLayer(string.Format("StamenMap-{0}", layer.MapType), layer);
        }

        /// <summary>
        /// Uses the stamen maps as base map. It is supposed to only use this method once before initialize the main user interface.
        /// </summary>
        /// <param name="mapType">Type of the map.</param>
        public void UseStamenMapAsBaseMap(StamenMapType mapType) {
			AddBaseMapLayer(string.Format("StamenMap-{0}", mapType), new StamenMapLayer(mapType));
		}

        /// <summary>
        /// Adds the layers to a dynamic <see cref="LayerOverlay"/> with specified name. if not it will create a new one.
        /// </summary>
        /// <param name="layerOverlayName">Name of the layer overlay.</param>
        /// <param name="layers">The layers.</param>
        public void AddDynamicLayers(string layerOverlayName, params Layer[] layers) {
            AddToLayerOverlay(layerOverlayName, TileMode.SingleTile, layers);
        }

        /// <summary>
        /// Adds the layers to a static <see cref="LayerOverlay"/> with specified name. if not it will create a new one.
        /// </summary>
        /// <param name="layerOverlayName">Name of the layer overlay.</param>
        /// <param name="layers">The layers.</param>
        public void AddStaticLayers(string layerOverlayName, params Layer[] layers) {
            AddToLayerOverlay(layerOverlayName, TileMode.MultiTile, layers);
        }

        /// <summary>
        /// Adds the layers to the last dynamic <see cref="LayerOverlay"/>. if not it will create a new one.
        /// </summary>
        /// <param name="layers">The layers.</param>
        public void AddDynamicLayers(params Layer[] layers) {
            AddDynamicLayers((string)null, layers);
        }

        /// <summary>
        /// Adds the layers to the last static <see cref="LayerOverlay"/>. if not it will create a new one.
        /// </summary>
        /// <param name="layers">The layers.</param>
        public void AddStaticLayers(params Layer[] layers) {
            AddStaticLayers((string)null, layers);
        }

        private void AddToLayerOverlay(string layerOverlayName, TileMode tileMode, Layer[] layers) {
            if (layers == null || layers.Length == 0) {
                return;
            }

            Overlay overlay = null;
            if (string.IsNullOrEmpty(layerOverlayName)) {
                // With no name, layers go to the last overlay of the same tile mode. A new one is
                // created only if none exists.
                overlay = overlayCollection.OfType<LayerOverlay>().Where(lo => lo.TileMode == tileMode).LastOrDefault();
            } else if (overlayCollection.Contains(layerOverlayName)) {
                overlay = overlayCollection[layerOverlayName];
            }

            var layerOverlay = overlay as LayerOverlay;
            if (overlay != null && layerOverlay == null) {
                throw new InvalidOperationException("The specified overlay name is not a LayerOverlay. Please use an existing LayerOverlay inside the Overlays collection or pass a brand new name, we will create one for you.");
            }

            if (layerOverlay == null) {
                layerOverlay = new LayerOverlay();
                layerOverlay.TileMode = tileMode;
                // Unnamed overlays get a GUID name so keyed lookups stay unique.
                layerOverlay.Name = string.IsNullOrEmpty(layerOverlayName)
                    ? Guid.NewGuid().ToString("D", CultureInfo.InvariantCulture)
                    : layerOverlayName;
                overlayCollection.Add(layerOverlay);
            }

            layerOverlay.Layers.AddRange(layers);
        }

        private void AddBaseMapLayer(string name, Layer layer) {
            // A base map overlay is found by name, so calling the same Use...AsBaseMap twice
            // reuses its overlay instead of adding a second one.
            Overlay overlay = overlayCollection.FirstOrDefault(o => o.Name.Equals(name));
            var layerOverlay = overlay as LayerOverlay;
            if (overlay != null && layerOverlay == null) {
                throw new InvalidOperationException("The specified overlay name is not a LayerOverlay. Please use an existing LayerOverlay inside the Overlays collection or pass a brand new name, we will create one for you.");
            }

            if (layerOverlay == null) {
                layerOverlay = new LayerOverlay { Name = name };
                // Base maps go in at index 0, so they paint beneath every other overlay.
                overlayCollection.Insert(0, layerOverlay);
            }

            if (!layerOverlay.Layers.Contains(layer)) {
                layerOverlay.Layers.Add(layer);
            }
        }
        #endregion
    }
}
