/*
 * A WPF map control that keeps the visible area in a Viewport dependency property and draws
 * overlays, manipulation behaviors and placement groups into three grids taken from its template.
 * Collection changes only set dirty flags, and RefreshCore uses those flags to rebuild the grids'
 * children on the next refresh. Mouse and key input arrives from an EventManager and is offered to
 * the behaviors from last to first. A behavior may return a new viewport, ask for a redraw or stop
 * the event; if none stops it, the matching public event is raised. Every viewport change is
 * clamped in ViewportChanged and then refreshes the map, and a 300 ms restartable timer runs a
 * later refresh once changes stop. OnApplyTemplate must run before any member that reads the
 * template grids.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using TileMode = NorvoTix.MapKit.Controls.TileMode;
using Geometry = NorvoTix.MapKit.Geometries.Geometry;

namespace NorvoTix.MapKit.Wpf
{
   /// <summary>
   ///     EvnoVik的主控件。
   /// </summary>
   public class MapControl : Control, IMapControl
   {
      /// <summary>
      /// Defaults to true. When the value changes, the callback copies it to every ViewportBehavior
      /// that is in Behaviors at that moment.
      /// </summary>
      public static readonly DependencyProperty IsPinchRotationEnabledProperty = DependencyProperty.Register(nameof(IsPinchRotationEnabled), typeof(bool), typeof(MapControl), new PropertyMetadata(true, IsPinchRotationEnabledChanged));
      public static readonly DependencyProperty IsPanningInertiaEnabledProperty = DependencyProperty.Register(nameof(IsPanningInertiaEnabled), typeof(bool), typeof(MapControl), new PropertyMetadata(true,IsPanningInertiaEnabledChanged));
      /// <summary>
      /// The default viewport has scale 0, and GetMapInfo reads scale 0 as "not positioned yet".
      /// MapViewport is a value type here, so the default value in the metadata holds no shared
      /// mutable instance.
      /// </summary>
      public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register(nameof(Viewport), typeof(MapViewport), typeof(MapControl), new PropertyMetadata(new MapViewport(new GeoPoint(0, 0), 0, 0), ViewportChanged));
      public static readonly DependencyProperty AttributionProperty = DependencyProperty.Register(nameof(Attribution), typeof(object), typeof(MapControl), new PropertyMetadata(null));
      /// <summary>
      /// Set by the first OnApplyTemplate so that a second template application does not subscribe
      /// the input and size handlers again.
      /// </summary>
      private bool _isAlded;
      /// <summary>
      /// Set when MapUnit or Scales changes. It makes the MaxBound getter compute its cached bound
      /// again on the next read.
      /// </summary>
      private bool _isBoundPropertyChanged;
      /// <summary>
      /// True while ToggleOverlappingEffect has the layers spread out. It flips before the
      /// animations start, and each completion handler checks it.
      /// </summary>
      private bool _isOverlappedArranging;
      private GeoUnit _mapUnit;
      private ScaleLevels _scales;
      private KeyedCollection<Overlay> _overlays;
      /// <summary>
      /// The default placement group. The Placements getter adds it to PlacementGroups the first
      /// time it is read.
      /// </summary>
      private PlacementGroup _placements;
      private KeyedCollection<PlacementGroup> _placementGroups;
      private GeoBound _maxBound;
      private double _maxScale;
      private double _minScale;
      private EventManager _mouseManager;
      private ManipulationBehaviorCollection _behaviors;
      private SpatialReference _spatialReference;
      /// <summary>
      /// The world point that stays fixed during an animated zoom. Each animation tick reads it
      /// through OnDefaultScaleChanged.
      /// </summary>
      private GeoPoint _zoomingCenter;
      /// <summary>
      /// This transform is never attached to an element. Its animated ScaleX carries the world
      /// scale during a zoom, and each change of ScaleX drives DoZooming.
      /// </summary>
      private ScaleTransform _defaultScale;
      private DoubleAnimation _defaultZoomingAnimation;
      /// <summary>
      /// The last viewport that a behavior asked for. Setting the viewport directly or calling
      /// DoZooming clears it, and a pending animation commits its target only if this still equals
      /// that target. It also feeds PreviousViewport for mouse-wheel behaviors.
      /// </summary>
      private MapViewport? _previousViewport;
      private Grid _mapContainer;
      private Grid _eventContainer;
      private Grid _behaviorsContainer;
      private Grid _overlaysContainer;
      private Grid _placementGroupsContainer;
      /// <summary>
      /// Created on first use by ComputedCurrentBound. Each tick runs RefreshAfterZooming, which
      /// stops the timer, so every start gives at most one delayed refresh.
      /// </summary>
      private DispatcherTimer _delayTimer;
      /// <summary>
      /// These three dirty flags are set by the CollectionChanged handlers and cleared by
      /// RefreshCore once the matching grid has been rebuilt.
      /// </summary>
      private bool _isPlacementGroupsChanged;
      private bool _isBehaviorChanged;
      private bool _isOverlayChanged;
      public event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged;
      public event EventHandler<RotationChangedEventArgs> RotationChanged;
      public event EventHandler<BoundChangedEventArgs> CurrentBoundChanged;
      public event EventHandler<ViewportChangeCompletedEventArgs> ViewportChangeCompleted;
      public event EventHandler<MapClickEventArgs> MapClick;
      public event EventHandler<MapDoubleClickEventArgs> MapDoubleClick;
      public event EventHandler<MapDeltaCompletedEventArgs> MapDeltaCompleted;
      public event EventHandler<MapKeyDownEventArgs> MapKeyDown;
      public event EventHandler<MapMouseWheelEventArgs> MapMouseWheel;
      public event EventHandler<MapMouseUpEventArgs> MapMouseUp;
      public event EventHandler<MapMouseMoveEventArgs> MapMouseMove;
      public event EventHandler<MapMouseDownEventArgs> MapMouseDown;

      static MapControl( )
      {
         // The static constructor runs once per type, so one static handler serves all map
         // instances.
         GeoCommonHelper.CaughtStatusException += HandleLicenseChanged;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public MapControl( )
      {
         // Points the control at its theme style. The template must supply the grids named
         // MapContainer, EventContainer, BehaviorsContainer, OverlaysContainer and
         // AdornmentGroupsContainer.
         DefaultStyleKey = typeof(MapControl);
         // The default attribution is a fixed 67 x 32 image at 0.8 opacity. Callers can replace
         // it, because Attribution is a plain dependency property.
         Attribution = new Image
         {
            Source = new BitmapImage(new Uri("pack://application:,,,/EvnoVik.Wpf;component/Images/provider.png", UriKind.RelativeOrAbsolute)),
            Stretch = Stretch.Fill,
            Width = 67,
            Height = 32,
            Opacity = 0.8
         };
         _overlays = new KeyedCollection<Overlay>();
         SnapsToDevicePixels = true;
         UseLayoutRounding = true;
         // Starts true so the first RefreshCore fills the behaviors grid even if Behaviors never
         // raises CollectionChanged.
         _isBehaviorChanged = true;
         Background = GetDefaultBackground();
         _scales = new ScaleLevels();
         _mouseManager = new EventManager();
         _behaviors = new ManipulationBehaviorCollection();
         _placements = new PlacementGroup();
         _placementGroups = new KeyedCollection<PlacementGroup>();
         // MinScale and MaxScale are taken once from the default scale levels. Assigning Scales
         // later does not update them.
         var scales = _scales.GetScales();
         MaxScale = scales.Max();
         MinScale = scales.Min();
         // Each handler only sets a dirty flag. The containers change on the next refresh, not
         // when the collection changes.
         _placementGroups.CollectionChanged += HandlePlacementGroupsChanged;
         _overlays.CollectionChanged += HandleOverlaysChanged;
         _behaviors.CollectionChanged += HandleBehaviorResolverSourceChanged;
      }

      public void ZoomToFullBound( )
      {
         // Unions the bound of every overlay. If the union comes back null, the view is left as it
         // is; otherwise setting CurrentBound fits the union into the map container.
         var unionBound = GeoBound.CreateToInclude(Overlays.Select(o => o.GetBound()));
         if (unionBound != null)
            CurrentBound = unionBound;
      }

      /// <summary>
      /// "Dynamic" layers go into a SingleTile LayerOverlay and "static" layers go into a MultiTile
      /// one. Apart from that, both methods share CreateOrUpdateLayerOverlay.
      /// </summary>
      public void AddDynamicLayers( string layerOverlayName, params Layer[] layers )
      {
         CreateOrUpdateLayerOverlay(layerOverlayName, TileMode.SingleTile, layers);
      }

      public void AddStaticLayers( string layerOverlayName, params Layer[] layers )
      {
         CreateOrUpdateLayerOverlay(layerOverlayName, TileMode.MultiTile, layers);
      }

      /// <summary>
      /// With a null name, the layers go into the last existing LayerOverlay that has the matching
      /// tile mode. A new overlay named by a GUID is created only when there is no such overlay.
      /// </summary>
      public void AddDynamicLayers( params Layer[] layers )
      {
         AddDynamicLayers(null, layers);
      }

      public void AddStaticLayers( params Layer[] layers )
      {
         AddStaticLayers(null, layers);
      }

      public void UseOpenStreetMapAsBaseMap( )
      {
         // Base maps share CreateOrUpdateBaseMap. The overlay name is derived from the provider
         // and map type, so calling the method again with the same type reuses the same overlay.
         CreateOrUpdateBaseMap("OpenStreetMap", new OpenStreetMapLayer());
      }

      public void UseGoogleMapsAsBaseMap( GoogleMapsType mapsType, string apiKey, string clientId )
      {
         var layer = new GoogleMapsLayer(mapsType, apiKey, clientId);
         // The name includes the maps type. Switching to a different type therefore inserts a
         // further base overlay at index 0 and leaves the earlier one in place.
         CreateOrUpdateBaseMap($"GoogleMaps-{mapsType}", layer);
      }

      public void UseBingMapsAsBaseMap( BingMapsType mapsType, string mapsKey )
      {
         CreateOrUpdateBaseMap($"BingMaps-{mapsType}", new BingMapsLayer(mapsType, mapsKey));
      }

      public void UseStamenMapAsBaseMap( )
      {
         var layer = new StamenMapLayer();
         CreateOrUpdateBaseMap($"StamenMap-{layer.MapType}", layer);
      }

      public void UseStamenMapAsBaseMap( StamenMapType mapType )
      {
         CreateOrUpdateBaseMap($"StamenMap-{mapType}", new StamenMapLayer(mapType));
      }

      private void CreateOrUpdateLayerOverlay( string name, TileMode tileMode, Layer[] layers )
      {
         // A null or empty layer array returns before any overlay is looked up or created.
         if (layers == null || !layers.Any())
            return;
         Overlay target = null;
         // For example, with overlays [base (MultiTile), A (SingleTile), B (SingleTile)], an
         // unnamed AddDynamicLayers call adds its layers to B.
         if (string.IsNullOrEmpty(name))
            target = Overlays.OfType<LayerOverlay>().Where(lo => lo.TileMode == tileMode).LastOrDefault();
         else if (Overlays.Contains(name))
            target = Overlays[name];
         var result = target as LayerOverlay;
         // An existing overlay with the given name that is not a LayerOverlay causes an exception
         // rather than being replaced.
         if (target != null && result == null)
            throw new InvalidOperationException("The specified overlay name is not a LayerOverlay. Please use an existing LayerOverlay inside the Overlays collection or pass a brand new name, we will create one for you.");
         // A new overlay is appended to the end of Overlays, so its container follows the earlier
         // ones in the overlays grid. When the caller named an existing overlay, that overlay
         // keeps its own TileMode and tileMode is not applied to it.
         if (result == null)
         {
            result = new LayerOverlay();
            result.TileMode = tileMode;
            result.Name = string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString() : name;
            Overlays.Add(result);
         }
         result.Layers.AddRange(layers);
      }

      private void CreateOrUpdateBaseMap( string name, Layer layer )
      {
         // Looks for an overlay of any type with the exact base-map name.
         var target = Overlays.FirstOrDefault(o => o.Name.Equals(name));
         var result = target as LayerOverlay;
         if (target != null && result == null)
            throw new InvalidOperationException("The specified overlay name is not a LayerOverlay. Please use an existing LayerOverlay inside the Overlays collection or pass a brand new name, we will create one for you.");
         if (result == null)
         {
            result = new LayerOverlay { Name = name };
            // The overlay is inserted at index 0, so the base map's container comes before every
            // other overlay in the grid.
            Overlays.Insert(0, result);
         }
         // The layer is added only when the overlay does not already contain it, so a repeated
         // call with an equal layer leaves the overlay unchanged.
         if (!result.Layers.Contains(layer))
            result.Layers.Add(layer);
      }

      public GeoUnit MapUnit
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _mapUnit; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // Assigning the same unit does nothing. A new unit makes MaxBound compute its bound
            // again on the next read.
            if (_mapUnit == value)
               return;
            _mapUnit = value;
            _isBoundPropertyChanged = true;
         }
      }

      public PlacementGroup Placements
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get
         {
            // The first read attaches the default group to PlacementGroups and to the grid, and
            // draws it at once. This reads _placementGroupsContainer, so the template must already
            // be applied.
            if (_placements == null)
               _placements = new PlacementGroup();
            if (!PlacementGroups.Contains(_placements))
            {
               var isPlacementGroupsChanged = _isPlacementGroupsChanged;
               PlacementGroups.Add(_placements);
               _placementGroupsContainer.Children.Add(_placements.Container);
               // The flag is restored so the next refresh does not rebuild the container just for
               // this group; any other pending placement group change still rebuilds it.
               _isPlacementGroupsChanged = isPlacementGroupsChanged;
               _placements.Draw(GetMapInfo());
            }
            return _placements;
         }
      }

      public KeyedCollection<Overlay> Overlays
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _overlays; }
      }

      /// <summary>
      /// MaxScale and MinScale are plain fields that GetValidatedScale uses as its limits. Nothing
      /// here checks that MinScale is not greater than MaxScale.
      /// </summary>
      public double MaxScale
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _maxScale; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set { _maxScale = value; }
      }

      public double MinScale
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _minScale; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set { _minScale = value; }
      }

      public double Rotation
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return Viewport.Rotation; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // Assigning the current rotation again does nothing. Any other value goes through the
            // Viewport setter, which normalises the angle in ViewportChanged and restarts the
            // delay timer.
            if (Viewport.Rotation == value)
               return;
            var viewport = new MapViewport(Viewport.WorldCenter, Viewport.WorldScale, value);
            Viewport = viewport;
         }
      }

      public double Zoom
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get
         {
            // Gives a 1-based, fractional zoom level, assuming scales run from large to small.
            // Example with scales 1000, 500, 250 and world scale 750: if the snapped index is 1,
            // 500 < 750 steps it back to 0. Then fraction = (750-500)/(1000-500) = 0.5 and the
            // result is 0+2-0.5 = 1.5.
            var index = GeoCommonHelper.GetSnappedScaleIndex(Viewport.WorldScale, Scales.GetScales());
            index = (Scales[index].Scale < Viewport.WorldScale || index == Scales.Count - 1) && index > 0 ? index - 1 : index;
            var currentScale = Scales[index].Scale;
            // At the last level the index steps back one, so nextScale is the last scale.
            var nextScale = index < Scales.Count - 1 ? Scales[index + 1].Scale : Scales[Scales.Count - 1].Scale;
            // For world scale 500 at index 1, the fraction is (500-250)/(500-250) = 1, which gives
            // 2. Exactly at a level, the result is that level's 1-based number.
            var fraction = (Viewport.WorldScale - nextScale) / (currentScale - nextScale);
            var result = index + 2 - fraction;
            return result;
         }
      }

      public MapViewport Viewport
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return (MapViewport)GetValue(ViewportProperty); }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // Clearing the pending target first means a behavior animation that is still running
            // will not overwrite this value when it completes. SetValue then runs ViewportChanged,
            // and the timer schedules the delayed refresh.
            _previousViewport = null;
            SetValue(ViewportProperty, value);
            ComputedCurrentBound();
         }
      }

      public GeoBound CurrentBound
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get
         {
            // Builds the bound from the current center and scale and the map container's actual
            // size, so it reads a template part.
            var result = GeoBound.Create(Viewport.WorldCenter, Viewport.WorldScale, _mapUnit, _mapContainer.ActualWidth, _mapContainer.ActualHeight);
            return result;
         }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // A null bound is ignored. Otherwise the bound's centroid becomes the center and its
            // extent is fitted to the container size, and the current rotation is kept.
            if (value == null)
               return;
            var viewport = new MapViewport
            {
               WorldCenter = value.GetCentroid(),
               WorldScale = GeoCommonHelper.GetScale(value, new GeoSize(_mapContainer.ActualWidth, _mapContainer.ActualHeight), _mapUnit),
               Rotation = Viewport.Rotation
            };
            // An equal viewport is skipped, so the setter does not trigger a refresh or restart
            // the timer.
            if (!Viewport.Equals(viewport))
               Viewport = viewport;
         }
      }

      public double CurrentScale
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return Viewport.WorldScale; }
      }

      public GeoPoint CurrentCenter
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return Viewport.WorldCenter; }
      }

      public bool IsPanningInertiaEnabled
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return (bool)GetValue(IsPanningInertiaEnabledProperty); }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set { SetValue(IsPanningInertiaEnabledProperty, value); }
      }

      public bool IsPinchRotationEnabled
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return (bool)GetValue(IsPinchRotationEnabledProperty); }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set { SetValue(IsPinchRotationEnabledProperty, value); }
      }

      public object Attribution
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return GetValue(AttributionProperty); }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set { SetValue(AttributionProperty, value); }
      }

      public ScaleLevels Scales
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _scales; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            if (ReferenceEquals(_scales, value))
               return;
            _scales = value;
            _isBoundPropertyChanged = true;
         }
      }

      public GeoBound MaxBound
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get
         {
            // Computed lazily and cached until MapUnit or Scales changes. If Scales is empty, the
            // previous bound, possibly null, is kept and the flag is still cleared.
            if ((_maxBound == null) || _isBoundPropertyChanged)
            {
               var lowestScale = Scales.FirstOrDefault();
               if (lowestScale != null)
               {
                  var resolution = GeoConversion.ConvertToResolution(lowestScale.Scale, _mapUnit);
                  // The bound is a 256-pixel square at the first scale level, centered on the
                  // origin. For example, a resolution of 1000 units per pixel gives (-128000,
                  // -128000, 128000, 128000).
                  var hw = 128*resolution;
                  var hh = 128*resolution;
                  _maxBound = new GeoBound(-hw, -hh, hw, hh);
               }
               _isBoundPropertyChanged = false;
            }
            return _maxBound;
         }
      }

      public SpatialReference SpatialReference
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _spatialReference; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            if (ReferenceEquals(_spatialReference, value))
               return;
            _spatialReference = value;
            // A non-null reference also sets MapUnit from its unit. A null reference leaves
            // MapUnit as it was.
            if (_spatialReference != null)
               MapUnit = _spatialReference.Unit;
         }
      }

      public Grid EventContainer
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _eventContainer; }
      }

      public ManipulationBehaviorCollection Behaviors
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _behaviors; }
      }

      public KeyedCollection<PlacementGroup> PlacementGroups
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _placementGroups; }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void OnApplyTemplate( )
      {
         base.OnApplyTemplate();
         // The grid fields are read again on every template application, while the wiring below
         // runs only once.
         _mapContainer = (Grid)GetTemplateChild("MapContainer");
         _eventContainer = (Grid)GetTemplateChild("EventContainer");
         _behaviorsContainer = (Grid)GetTemplateChild("BehaviorsContainer");
         _overlaysContainer = (Grid)GetTemplateChild("OverlaysContainer");
         _placementGroupsContainer = (Grid)GetTemplateChild("AdornmentGroupsContainer");
         if (_isAlded)
            return;
         _isAlded = true;
         // The EventManager is initialised with this control. Each of its events is routed through
         // HandleMapOpration, and size changes of the map container go to
         // HandleMapContainerSizeChanged.
         _mouseManager.Initialize(this);
         _mouseManager.MapMouseWheel += HandleMapMouseWheel;
         _mouseManager.MapMouseDown += HandleMapMouseDown;
         _mouseManager.MapMouseMove += HandleMapMouseMove;
         _mouseManager.MapMouseUp += HandleMapMouseUp;
         _mouseManager.MapClick += HandleMapClick;
         _mouseManager.MapDoubleClick += HandleMapDoubleClick;
         _mouseManager.MapDeltaCompleted += HandleMapDeltaCompleted;
         _mouseManager.MapKeyDown += HandleMapKeyDown;
         _mapContainer.SizeChanged += HandleMapContainerSizeChanged;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public MapInfo GetMapInfo( )
      {
         // If the viewport has no scale yet and the unit is known, the map is first fitted to that
         // unit's full bound. That assignment changes Viewport, and the refresh it triggers runs
         // this method again with a non-zero scale.
         if ((Viewport.WorldScale == 0) && (_mapUnit != GeoUnit.Unknown))
            CurrentBound = GeoCommonHelper.GetMaxBound(_mapUnit);
         var result = new MapInfo
         {
            MapUnit = MapUnit,
            SpatialReference = SpatialReference,
            Rotation = Viewport.Rotation,
            CurrentScale = Viewport.WorldScale,
            CurrentBound = CurrentBound,
            CurrentCenter = Viewport.WorldCenter,
            ScreenWidth = ActualWidth,
            ScreenHeight = ActualHeight,
            MaxBound = MaxBound
         };
         // The scales are copied as plain numbers, and the snapped index is computed against that
         // copy.
         result.Scales.Clear();
         foreach (var level in Scales)
            result.Scales.Add(level.Scale);
         result.ScaleLevelIndex = GeoCommonHelper.GetSnappedScaleIndex(Viewport.WorldScale, result.Scales);
         return result;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public T[] FindLayers<T>( ) where T : Layer
      {
         // Collects matching layers from every LayerOverlay in overlay order. Returns an empty
         // array when there are none.
         var list = new List<T>();
         foreach (var o in Overlays)
         {
            var layerOverlay = o as LayerOverlay;
            if (layerOverlay != null)
               list.AddRange(layerOverlay.Layers.OfType<T>());
         }
         return list.ToArray();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public T FindLayer<T>( string layerName ) where T : Layer
      {
         // Uses the first LayerOverlay that holds a layer with this name. Returns null when no
         // overlay has it or when the layer is not of type T.
         var layerOverlay = Overlays.OfType<LayerOverlay>().FirstOrDefault(o => o.Layers.Contains(layerName));
         return layerOverlay?.Layers[layerName] as T;
      }

      /// <summary>Finds the overlay.</summary>
      /// <typeparam name="T">The type of the overlay.</typeparam>
      /// <param name="name">The name of overlay.</param>
      /// <returns>T.</returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public T FindOverlay<T>( string name ) where T : Overlay
      {
         // Returns null both when no overlay has the name and when the overlay is not of type T.
         if (Overlays.Contains(name))
            return Overlays[name] as T;
         return null;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ToggleOverlappingEffect( )
      {
         // Despite its name, random is a fixed offset that decreases by 60 for each element, so
         // successive elements get 0, -60, -120 and so on.
         var random = 0.0;
         var targetMatrixs = new Dictionary<FrameworkElement, Matrix>();

         if (!_isOverlappedArranging)
         {
            // On the first call, every child of the overlays, behaviors and placement-groups grids
            // is tilted and stacked. A fresh MatrixTransform is set so that the animation has a
            // target.
            var frameworkElements = _overlaysContainer.Children.Cast<FrameworkElement>().Concat(_behaviorsContainer.Children.Cast<FrameworkElement>()).Concat(_placementGroupsContainer.Children.Cast<FrameworkElement>());
            foreach (var element in frameworkElements)
            {
               element.RenderTransformOrigin = new Point(0.5, 0.5);
               element.RenderTransform = new MatrixTransform();
               var matrix = Matrix.Identity;
               // The matrix steps are appended in order. A 135-degree skew has a tangent of -1, so
               // x becomes x - y. The later scale by 0.6 also shrinks the offset, so -120 ends up
               // as -72.
               matrix.Skew(135, 0);
               matrix.Translate(0, random);
               matrix.Scale(0.6, 0.6);
               targetMatrixs.Add(element, matrix);
               random -= 60;
            }
         }
         else
            _overlaysContainer.Children.Cast<FrameworkElement>().Concat(_behaviorsContainer.Children.Cast<FrameworkElement>()).Concat(_placementGroupsContainer.Children.Cast<FrameworkElement>()).Where(element => element.RenderTransform is MatrixTransform && !element.RenderTransform.IsFrozen).ForEach(element => targetMatrixs[element] = Matrix.Identity);
         _isOverlappedArranging = !_isOverlappedArranging;
         targetMatrixs.ForEach(item =>
         {
            var sb = new MatrixAnimation { To = item.Value, Duration = new Duration(TimeSpan.FromMilliseconds(500)) };
            var clock = sb.CreateClock();
            // When the animation finishes in the flat state, the transform and its origin are
            // removed. A completion that arrives after the user has toggled back to the overlapped
            // state leaves the matrix in place.
            clock.Completed += ( s, e ) =>
            {
               if (!_isOverlappedArranging)
               {
                  item.Key.RenderTransform = null;
                  item.Key.RenderTransformOrigin = new Point();
               }
            };
            item.Key.RenderTransform.ApplyAnimationClock(MatrixTransform.MatrixProperty, clock);
         });
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomToScaleByOrigin( double worldScale )
      {
         // These overloads default to no animation and to the current center as the fixed point.
         // Passing animate as true uses 500 ms.
         ZoomToScaleByOrigin(worldScale, false);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomToScaleByOrigin( double worldScale, bool animate )
      {
         ZoomToScaleByOrigin(worldScale, Viewport.WorldCenter, animate);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomToScaleByOrigin( double worldScale, GeoPoint worldOrigin )
      {
         ZoomToScaleByOrigin(worldScale, worldOrigin, false);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomToScaleByOrigin( double worldScale, GeoPoint worldOrigin, bool animate )
      {
         ZoomToScaleByOrigin(worldScale, worldOrigin, animate ? new Duration(TimeSpan.FromMilliseconds(500)) : (Duration?)null);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomToScaleByOrigin( double worldScale, GeoPoint worldOrigin, Duration? animationDuration )
      {
         // Stored here so that every tick of the animation zooms around the same world point.
         _zoomingCenter = worldOrigin;
         if (animationDuration != null)
         {
            if (_defaultScale == null)
            {
               _defaultScale = new ScaleTransform();
               _defaultScale.Changed += OnDefaultScaleChanged;
            }
            // Setting the base value first also raises Changed, which calls DoZooming once at the
            // current scale.
            _defaultScale.ScaleX = Viewport.WorldScale;
            // The transform and the animation are created once and reused. Each call sets From and
            // To again, and BeginAnimation replaces any zoom animation still running.
            if (_defaultZoomingAnimation == null)
            {
               _defaultZoomingAnimation = new DoubleAnimation();
               _defaultZoomingAnimation.Duration = animationDuration.Value;
               _defaultZoomingAnimation.EasingFunction = new CubicEase();
               _defaultZoomingAnimation.Completed += OnZoomCompleted;
            }
            _defaultZoomingAnimation.From = Viewport.WorldScale;
            _defaultZoomingAnimation.To = worldScale;
            _defaultScale.BeginAnimation(ScaleTransform.ScaleXProperty, _defaultZoomingAnimation);
         }
         else
         {
            // The non-animated path applies the scale at once and then starts the delay timer
            // itself, because DoZooming does not start it.
            DoZooming(worldScale, worldOrigin);
            ComputedCurrentBound();
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Refresh( )
      {
         Refresh(RefreshType.Reposition);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Refresh( RefreshType refreshType )
      {
         // The container's size is checked before any drawing. This also means the template must
         // be applied first.
         _mapContainer.ValidateHasActualSize();
         RefreshCore(refreshType);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Refresh( params IOverlay[] overlays )
      {
         if (overlays == null)
            return;
         // Draws only the listed overlays, with the current map info. Entries that are not Overlay
         // instances are skipped.
         var mapInfo = GetMapInfo();
         if (mapInfo == null)
            return;
         for (var i = 0; i < overlays.Length; i++)
         {
            var overlay = overlays[i] as Overlay;
            if (overlay != null)
            {
               // Removing the handler before adding it again keeps exactly one subscription from
               // this control, however often the overlay is refreshed.
               overlay.DrawingProgressChanged -= OnOverlayDrawingProgressChanged;
               overlay.DrawingProgressChanged += OnOverlayDrawingProgressChanged;
               // The container is added if it is missing, without touching _isOverlayChanged. The
               // overlay is always invalidated, so this is a full redraw of those overlays.
               if (!_overlaysContainer.Children.Contains(overlay.Container))
                  _overlaysContainer.Children.Add(overlay.Container);
               overlay.Invalidate(mapInfo);
               overlay.Draw(mapInfo);
            }
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Refresh( params string[] overlayNames )
      {
         if (overlayNames == null)
            return;
         // Names match exactly. Unknown names are ignored, and every overlay with a matching name
         // is refreshed.
         var overlays = Overlays.Where(o => overlayNames.Any(n => n == o.Name)).Cast<IOverlay>().ToArray();
         Refresh(overlays);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected virtual void RefreshCore( RefreshType refreshType )
      {
         // A full redraw cancels a pending delayed refresh, so RefreshAfterZooming does not run
         // afterwards for it.
         if (refreshType == RefreshType.Redraw)
            _delayTimer?.Stop();
         var mapInfo = GetMapInfo();
         // The order is placement groups, then behaviors, then overlays, and all three draw with
         // the same map info.
         if (_isPlacementGroupsChanged)
         {
            _placementGroupsContainer.Children.Clear();
            PlacementGroups.ForEach(ad => _placementGroupsContainer.Children.Add(ad.Container));
            _isPlacementGroupsChanged = false;
         }
         PlacementGroups.ForEach(ad => ad.Draw(mapInfo));
         if (_isBehaviorChanged)
         {
            _behaviorsContainer.Children.Clear();
            // During a rebuild, behaviors are added in reverse, so the first behavior's container
            // is added to the grid last. The rebuild path calls the parameterless Refresh, and the
            // other path passes refreshType on.
            _behaviors.Reverse().ForEach(behavior =>
            {
               if (behavior.Container != null)
                  _behaviorsContainer.Children.Add(behavior.Container);
               behavior.Draw(mapInfo);
               behavior.Refresh();
            });
            _isBehaviorChanged = false;
         }
         else
         {
            _behaviors.ForEach(behavior =>
            {
               behavior.Draw(mapInfo);
               behavior.Refresh(refreshType);
            });
         }
         if (_isOverlayChanged)
         {
            _overlaysContainer.Children.Clear();
            _overlays.ForEach(overlay => _overlaysContainer.Children.Add(overlay.Container));
            _isOverlayChanged = false;
         }
         // Overlays are invalidated only for Redraw. Reposition just draws them again with the new
         // map info.
         foreach (var overlay in _overlays)
         {
            overlay.DrawingProgressChanged -= OnOverlayDrawingProgressChanged;
            overlay.DrawingProgressChanged += OnOverlayDrawingProgressChanged;
            if (refreshType == RefreshType.Redraw)
               overlay.Invalidate(mapInfo);
            overlay.Draw(mapInfo);
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public virtual void LoadFromXml( XElement state )
      {
         // MapUnit is read before SpatialReference, and a non-null SpatialReference then overrides
         // the unit. Viewport is read last so that its change callback clamps against the loaded
         // limits and refreshes with the loaded overlays.
         MapUnit = state.ReadEnum<GeoUnit>(nameof(MapUnit));
         IsPanningInertiaEnabled = state.ReadBoolean(nameof(IsPanningInertiaEnabled));
         IsManipulationEnabled = state.ReadBoolean(nameof(IsManipulationEnabled));
         MinScale = state.ReadDouble(nameof(MinScale));
         MaxScale = state.ReadDouble(nameof(MaxScale));
         SpatialReference = state.ReadStorable<SpatialReference>(nameof(SpatialReference), null);
         state.ReadCollection(nameof(PlacementGroups), PlacementGroups, StorageHelper.LoadStorable<PlacementGroup>);
         state.ReadCollection(nameof(Scales), Scales, StorageHelper.LoadStorable<ScaleLevel>);
         state.ReadCollection(nameof(Behaviors), Behaviors, StorageHelper.LoadStorable<ManipulationBehavior>);
         state.ReadCollection(nameof(Overlays), Overlays, StorageHelper.LoadStorable<Overlay>);
         Viewport = state.ReadStorable<MapViewport>(nameof(Viewport), null);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public virtual XElement SaveAsXml( )
      {
         // The element names come from nameof, so renaming one of these properties changes the
         // stored format and LoadFromXml's lookup together.
         var result = StorageHelper.CreateObjectRoot(this, nameof(MapControl));
         result.AppendEnum(nameof(MapUnit), MapUnit);
         result.AppendStorable(nameof(Viewport), Viewport);
         result.AppendBoolean(nameof(IsPanningInertiaEnabled), IsPanningInertiaEnabled);
         result.AppendBoolean(nameof(IsManipulationEnabled), IsManipulationEnabled);
         result.AppendDouble(nameof(MinScale), MinScale);
         result.AppendDouble(nameof(MaxScale), MaxScale);
         result.AppendStorable(nameof(SpatialReference), SpatialReference);
         result.AppendEnumerable(nameof(PlacementGroups), PlacementGroups, StorageHelper.SaveStorable);
         result.AppendEnumerable(nameof(Scales), Scales, StorageHelper.SaveStorable);
         result.AppendEnumerable(nameof(Behaviors), Behaviors, StorageHelper.SaveStorable);
         result.AppendEnumerable(nameof(Overlays), Overlays, StorageHelper.SaveStorable);
         return result;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomTo( Feature feature )
      {
         // A null feature passes null on, and the Geometry overload ignores it.
         ZoomTo(feature?.Geometry);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomTo( Geometry geometry )
      {
         if (geometry == null)
            return;
         ZoomTo(geometry.GetBound());
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomTo( GeoBound bound )
      {
         // A null bound leaves the view unchanged, and the Reposition refresh still runs
         // afterwards.
         CurrentBound = bound;
         Refresh();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomTo( GeoPoint worldCenter, double worldScale )
      {
         // The bound is built from the control's own size and then fitted back through
         // CurrentBound, which uses the map container's size.
         var bound = GeoBound.Create(worldCenter, worldScale, _mapUnit, ActualWidth, ActualHeight);
         ZoomTo(bound);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomIn( )
      {
         var worldCenter = CurrentCenter;
         // The helper picks the next scale from the scale list. The center stays where it is.
         var worldScale = GeoCommonHelper.ZoomScaleIn(CurrentScale, Scales.GetScales());
         ZoomTo(worldCenter, worldScale);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ZoomOut( )
      {
         var worldCenter = CurrentCenter;
         var worldScale = GeoCommonHelper.ZoomScaleOut(CurrentScale, Scales.GetScales());
         ZoomTo(worldCenter, worldScale);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected virtual void OnCurrentBoundChanged( BoundChangedEventArgs eventArgs )
      {
         CurrentBoundChanged?.Invoke(this, eventArgs);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected virtual void OnDrawingProgressChanged( DrawingProgressChangedEventArgs eventArgs )
      {
         DrawingProgressChanged?.Invoke(this, eventArgs);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected virtual void OnRotationChanged( RotationChangedEventArgs eventArgs )
      {
         RotationChanged?.Invoke(this, eventArgs);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected virtual void OnViewportChangeCompleted( ViewportChangeCompletedEventArgs eventArgs )
      {
         // Runs the delayed refresh immediately and stops the timer before listeners are notified.
         RefreshAfterZooming();
         ViewportChangeCompleted?.Invoke(this, eventArgs);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static void IsPinchRotationEnabledChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
      {
         ((MapControl)d).Behaviors.OfType<ViewportBehavior>().ForEach(behavior => behavior.IsPinchRotationEnabled = (bool)e.NewValue);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static void IsPanningInertiaEnabledChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
      {
         ((MapControl)d).Behaviors.OfType<ViewportBehavior>().ForEach(behavior => behavior.IsPanningInertiaEnabled = (bool)e.NewValue);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static void ViewportChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
      {
         // The callback runs after every change of the dependency property, including animation
         // ticks and the corrections below.
         var control = (MapControl)d;
         var newValue = (MapViewport)e.NewValue;
         var oldValue = (MapViewport)e.OldValue;
         if (newValue.Equals(oldValue))
            return;
         var newRotation = GeoCommonHelper.GetAngleInRange(newValue.Rotation);
         var newScale = control.GetValidatedScale(newValue.WorldScale);
         // Only a viewport that is already valid raises events and refreshes. For example, with
         // MinScale 500, a requested scale of 300 is reassigned as 500 around the current center,
         // which is already the new one, and that second pass raises the events.
         if ((newScale == newValue.WorldScale) && (newRotation == newValue.Rotation))
         {
            if (newValue.Rotation != oldValue.Rotation)
               control.OnRotationChanged(new RotationChangedEventArgs(oldValue.Rotation, newValue.Rotation));
            // Both bounds use the control's own size. The bound event is raised only when they
            // differ.
            var oldBound = GeoBound.Create(oldValue.WorldCenter, oldValue.WorldScale, control.MapUnit, control.ActualWidth, control.ActualHeight);
            var newBound = GeoBound.Create(newValue.WorldCenter, newValue.WorldScale, control.MapUnit, control.ActualWidth, control.ActualHeight);
            if (newBound != oldBound)
               control.OnCurrentBoundChanged(new BoundChangedEventArgs(oldBound, newBound));
            // Every accepted viewport change refreshes without invalidating overlays; overlay
            // invalidation only happens through RefreshType.Redraw.
            control.Refresh();
         }
         else
            control.Viewport = new MapViewport(control.CurrentCenter, newScale, newRotation);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private double GetValidatedScale( double scale )
      {
         // Example: with MinScale 1000 and MaxScale 500000, a scale of 200 becomes 1000 and 900000
         // becomes 500000.
         if (scale < _minScale)
            scale = _minScale;
         else if (scale > _maxScale)
            scale = _maxScale;
         return scale;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void OnOverlayDrawingProgressChanged( object sender, DrawingProgressChangedEventArgs e )
      {
         // Ignores which overlay reported. The totals are summed over every TileOverlay, so the
         // event gives overall progress, and non-tile overlays add nothing to it.
         var totalTileCount = 0;
         var loadedCount = 0;
         foreach (var overlay in Overlays.OfType<TileOverlay>())
         {
            totalTileCount += overlay.TotalTileCount;
            loadedCount += overlay.DrawnTileCount;
         }
         var args = new DrawingProgressChangedEventArgs(totalTileCount, loadedCount);
         OnDrawingProgressChanged(args);
      }

      // 执行控件大小变化的事件
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleMapContainerSizeChanged( object sender, SizeChangedEventArgs e )
      {
         // Overlays are redrawn only once a unit is known. Behaviors are always repositioned, and
         // the delay timer is restarted for a later refresh.
         if (_mapUnit != GeoUnit.Unknown)
            Refresh(RefreshType.Reposition);
         _behaviors.ForEach(behavior => behavior.Refresh(RefreshType.Reposition));
         ComputedCurrentBound();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleMapOpration<T>( string eventName, T e, Func<ManipulationBehavior, ManipulationBehaviorResult> GetBehaviorResult ) where T : EventArgs
      {
         _mapContainer.ValidateHasActualSize();
         // Pending collection changes are applied first, if the unit is known, so that behaviors
         // see attached containers.
         if (_isBehaviorChanged || _isPlacementGroupsChanged || _isOverlayChanged)
         {
            if (_mapUnit != GeoUnit.Unknown)
               Refresh();
         }
         // The last behavior in the collection gets the event first. Disabled behaviors are
         // skipped.
         foreach (var behavior in _behaviors.Reverse())
         {
            if (!behavior.IsEnabled)
               continue;
            var result = GetBehaviorResult(behavior);
            if (result.Viewport != null)
            {
               // The requested viewport becomes the pending target. A later request or a direct
               // set replaces it, so only the newest animation commits its value.
               _previousViewport = result.Viewport;
               if (result.ViewportAnimationDuration != null)
               {
                  var animation = new ViewportAnimation
                  {
                     EasingFunction = new CubicEase(),
                     Duration = result.ViewportAnimationDuration.Value,
                     FillBehavior = FillBehavior.Stop
                  };
                  animation.Completed += ( s, eventArgs ) =>
                  {
                     // FillBehavior.Stop drops the animated value at the end, so the target is
                     // written as a local value here, but only if it is still the pending one.
                     // Completion then runs the delayed refresh and raises
                     // ViewportChangeCompleted.
                     if (result.Viewport == _previousViewport)
                     {
                        this.SetValue(MapControl.ViewportProperty, result.Viewport.Value);
                        OnViewportChangeCompleted(new ViewportChangeCompletedEventArgs(Viewport));
                     }
                  };
                  animation.From = Viewport;
                  animation.To = result.Viewport;
                  this.BeginAnimation(MapControl.ViewportProperty, animation);
               }
               else
                  this.SetValue(MapControl.ViewportProperty, result.Viewport.Value);
            }
            if (result.NeedToRefresh)
               Refresh(RefreshType.Redraw);
            // A handled result stops the remaining behaviors and suppresses the public event.
            if (result.Handled)
               return;
         }
         // Reached only when no behavior handled the event. The event name selects the public
         // event, and the arguments are passed with a type cast.
         switch (eventName)
         {
            case "MapMouseWheel":
               MapMouseWheel?.Invoke(this, e as MapMouseWheelEventArgs);
               break;
            case "MapMouseDown":
               MapMouseDown?.Invoke(this, e as MapMouseDownEventArgs);
               break;
            case "MapMouseMove":
               MapMouseMove?.Invoke(this, e as MapMouseMoveEventArgs);
               break;
            case "MapMouseUp":
               MapMouseUp?.Invoke(this, e as MapMouseUpEventArgs);
               break;
            case "MapClick":
               MapClick?.Invoke(this, e as MapClickEventArgs);
               break;
            case "MapDoubleClick":
               MapDoubleClick?.Invoke(this, e as MapDoubleClickEventArgs);
               break;
            case "MapDeltaCompleted":
               MapDeltaCompleted?.Invoke(this, e as MapDeltaCompletedEventArgs);
               break;
            case "MapKeyDown":
               MapKeyDown?.Invoke(this, e as MapKeyDownEventArgs);
               break;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleMapMouseWheel( object sender, MapMouseWheelEventArgs e )
      {
         HandleMapOpration(nameof(MapMouseWheel), e, behavior =>
         {
            // Set before each behavior call. It is the pending target from an earlier request, if
            // any, so repeated wheel steps during an animation build on where the view is heading.
            // Otherwise it is the current viewport.
            e.PreviousViewport = _previousViewport == null ? Viewport : _previousViewport.Value;
            return behavior.OnMapMouseWheel(e);
         });
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleMapMouseDown( object sender, MapMouseDownEventArgs e )
      {
         HandleMapOpration(nameof(MapMouseDown), e, behavior => behavior.OnMapMouseDown(e));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleMapMouseMove( object sender, MapMouseMoveEventArgs e )
      {
         HandleMapOpration(nameof(MapMouseMove), e, behavior => behavior.OnMapMouseMove(e));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleMapMouseUp( object sender, MapMouseUpEventArgs e )
      {
         HandleMapOpration(nameof(MapMouseUp), e, behavior => behavior.OnMapMouseUp(e));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleMapClick( object sender, MapClickEventArgs e )
      {
         HandleMapOpration(nameof(MapClick), e, behavior => behavior.OnMapClick(e));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleMapDoubleClick( object sender, MapDoubleClickEventArgs e )
      {
         HandleMapOpration(nameof(MapDoubleClick), e, behavior => behavior.OnMapDoubleClick(e));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleMapDeltaCompleted( object sender, MapDeltaCompletedEventArgs e )
      {
         HandleMapOpration(nameof(MapDeltaCompleted), e, behavior => behavior.OnMapDeltaCompleted(e));
         // Runs after dispatch even if a behavior handled the event, so a finished gesture always
         // gets the delayed refresh and the completion event.
         OnViewportChangeCompleted(new ViewportChangeCompletedEventArgs(Viewport));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleMapKeyDown( object sender, MapKeyDownEventArgs e )
      {
         HandleMapOpration(nameof(MapKeyDown), e, behavior => behavior.OnMapKeyDown(e));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void OnDefaultScaleChanged( object sender, EventArgs e )
      {
         // Called for every animated ScaleX value, which moves the viewport step by step around
         // _zoomingCenter.
         DoZooming(((ScaleTransform)sender).ScaleX, _zoomingCenter);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void OnZoomCompleted( object sender, EventArgs e )
      {
         // Applies the final value once more and then signals completion, which runs the delayed
         // refresh.
         DoZooming(_defaultScale.ScaleX, _zoomingCenter);
         OnViewportChangeCompleted(new ViewportChangeCompletedEventArgs(Viewport));
      }

      /// <summary>缩放时，改变<see cref="Viewport" />属性</summary>
      /// <param name="worldScale">期望缩放的目标比例</param>
      /// <param name="worldOrigin">缩放的中心点击</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void DoZooming( double worldScale, GeoPoint worldOrigin )
      {
         // Passes the ratio of the new scale to the current one. For example, zooming from 2000 to
         // 1000 passes 0.5 along with the fixed origin.
         var center = GeoCommonHelper.GetWorldCenterAfterZooming(Viewport.WorldCenter, worldScale/Viewport.WorldScale, worldOrigin);
         _previousViewport = null;
         // Writes the property directly, which skips the Viewport setter and its timer restart.
         // ViewportChanged still clamps the value and refreshes.
         this.SetValue(ViewportProperty, new MapViewport(center, worldScale, Viewport.Rotation));
      }

      /// <summary>重新开始300ms的延迟计时，到时调用<see cref="RefreshAfterZooming" />。</summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ComputedCurrentBound( )
      {
         if (_delayTimer == null)
         {
            _delayTimer = new DispatcherTimer();
            _delayTimer.Interval = TimeSpan.FromMilliseconds(300);
            _delayTimer.Tick += ( s, e ) => RefreshAfterZooming();
         }
         // Restarting makes the timer a debounce. For example, calls at 0, 100 and 250 ms lead to
         // one refresh at about 550 ms.
         if (_delayTimer.IsEnabled)
            _delayTimer.Stop();
         _delayTimer.Start();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void RefreshAfterZooming( )
      {
         _delayTimer?.Stop();
         // Every behavior is refreshed. Among the overlays, only those implementing
         // IDelayRefreshable that report RequireRefresh are refreshed.
         _behaviors.ForEach(behavior => behavior.Refresh());
         _overlays.OfType<IDelayRefreshable>().Where(ol => ol.RequireRefresh).ForEach(ol => ol.Refresh());
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static void HandleLicenseChanged( object sender, CaughtStatusEventArgs e )
      {
         var savedKey = LicenseHelper.GetLicenseKey();
         var verifiedLicense = ValidatorHelper.ValidateLicense();
         var oldLicense = LicenseHelper.DecryptCaughtStatus(e.StatusData, savedKey).Item1;
         // The stored status in the event data is replaced only when the freshly verified status
         // ranks higher, or ranks the same with no exception. Otherwise the event data is left
         // unchanged.
         if (verifiedLicense.Status > oldLicense.Status ||
             (verifiedLicense.Status == oldLicense.Status && verifiedLicense.Exception == null))
            e.StatusData = LicenseHelper.EncryptCaughtStatus(verifiedLicense, savedKey);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static ImageBrush GetDefaultBackground( )
      {
         // The brush repeats a 24 x 24 image from the top-left corner without stretching it.
         var result = new ImageBrush
         {
            AlignmentX = AlignmentX.Left,
            AlignmentY = AlignmentY.Top,
            ImageSource = new BitmapImage(new Uri("pack://application:,,,/EvnoVik.Wpf;component/Images/bg.png")),
            Stretch = Stretch.None,
            TileMode = System.Windows.Media.TileMode.Tile,
            Viewport = new Rect(0, 0, 24, 24),
            ViewportUnits = BrushMappingMode.Absolute
         };
         return result;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandlePlacementGroupsChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
         // Only marks the grid as stale. RefreshCore or HandleMapOpration rebuilds it later.
         _isPlacementGroupsChanged = true;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleOverlaysChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
         _isOverlayChanged = true;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleBehaviorResolverSourceChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
         _isBehaviorChanged = true;
      }
   }
}
