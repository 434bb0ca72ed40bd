/*
 * Defines what a map control exposes: view state such as unit, scale limits, rotation, viewport,
 * current bound, spatial reference and named scale levels; events for a finished viewport change
 * and a changed current bound; refresh, zoom and layer lookup operations; base-map selection; and
 * adding layers as dynamic or static, optionally into a named overlay. Current scale and center
 * are read-only, so callers move the view through the bound, the viewport or the zoom methods.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Controls
{
    public interface IMapControl
    {
        event EventHandler<ViewportChangeCompletedEventArgs> ViewportChangeCompleted;
        event EventHandler<BoundChangedEventArgs> CurrentBoundChanged;

        GeoUnit MapUnit { get; set; }

        double MaxScale { get; set; }

        double MinScale { get; set; }

        double Rotation { get; set; }

        MapViewport Viewport { get; set; }

        GeoBound CurrentBound { get; set; }

        double CurrentScale { get; }

        GeoPoint CurrentCenter { get; }

        /// <summary>
        /// ScaleLevels starts with fourteen named defaults from World down to Streets.
        /// </summary>
        ScaleLevels Scales { get; set; }

        GeoBound MaxBound { get; }

        SpatialReference SpatialReference { get; set; }

        void Refresh();

        void Refresh(RefreshType refreshType);

        /// <summary>
        /// A call to Refresh with no arguments binds to the parameterless overload and not to these
        /// params forms, because C# prefers a candidate that applies without expanding a params
        /// array.
        /// </summary>
        void Refresh(params IOverlay[] overlays);

        void Refresh(params string[] overlayNames);

        MapInfo GetMapInfo();

        T FindLayer<T>(string layerName) where T : Layer;

        T[] FindLayers<T>() where T : Layer;

        void ZoomToScaleByOrigin(double worldScale);

        void ZoomToScaleByOrigin(double worldScale, GeoPoint worldOrigin);

        void ZoomToFullBound();

        void ZoomTo([NotNull]Feature feature);

        void ZoomTo([NotNull]Geometry geometry);

        void ZoomTo([NotNull]GeoBound bound);

        void ZoomTo([NotNull]GeoPoint worldCenter, double worldScale);

        void ZoomIn();

        void ZoomOut();

        void UseOpenStreetMapAsBaseMap();

        void UseGoogleMapsAsBaseMap(GoogleMapsType mapsType, string apiKey, string clientId);

        void UseBingMapsAsBaseMap(BingMapsType mapsType, string mapsKey);

        void UseStamenMapAsBaseMap();

        void UseStamenMapAsBaseMap(StamenMapType mapType);

        /// <summary>
        /// Since layers is a params array, a call that passes only a name resolves here with zero
        /// layers.
        /// </summary>
        void AddDynamicLayers(string layerOverlayName, params Layer[] layers);

        void AddStaticLayers(string layerOverlayName, params Layer[] layers);

        void AddDynamicLayers(params Layer[] layers);

        void AddStaticLayers(params Layer[] layers);
    }
}
