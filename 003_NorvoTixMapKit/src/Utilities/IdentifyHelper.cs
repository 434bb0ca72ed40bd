using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Utilities
{
    /// <summary>
    /// Identify initial features.
    /// </summary>
    public static class IdentifyHelper
    {
        /// <summary>
        /// Identify initial features within 5 pixel width / height bounding box.
        /// </summary>
        /// <param name="featureLayer">The feature layer.</param>
        /// <param name="coordinate">World coordinate from mouse/touch click point.</param>
        /// <param name="worldScale">World scale aka Renderer.Scale.</param>
        /// <param name="worldUnit">World scale aka Renderer.Unit. This should be same as Renderer.Unit.</param>
        /// <returns>The identify features.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer, GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit)
        {
            // Uses a 5 pixel tolerance and passes no column list on, leaving the column choice to
            // the overload it calls.
            return Identify(featureLayer, coordinate, worldScale, worldUnit, 5);
        }

        /// <summary>
        /// Identify initial features within 5 pixel width / height bounding box.
        /// </summary>
        /// <param name="featureLayer">The feature layer.</param>
        /// <param name="coordinate">World coordinate from mouse/touch click point.</param>
        /// <param name="worldScale">World scale aka Renderer.Scale.</param>
        /// <param name="worldUnit">World scale aka Renderer.Unit. This should be same as Renderer.Unit.</param>
        /// <param name="requireColumnsType">Required columns type.</param>
        /// <returns>The identify features.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer, GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit, RequireColumnsType requireColumnsType)
        {
            // Same 5 pixel default as the other short overloads, with the caller's column choice
            // passed through.
            return Identify(featureLayer, coordinate, worldScale, worldUnit, 5, requireColumnsType);
        }

        /// <summary>
        /// Identify initial features.
        /// </summary>
        /// <param name="featureLayer">The feature layer.</param>
        /// <param name="coordinate">World coordinate from mouse/touch click point.</param>
        /// <param name="worldScale">World scale aka Renderer.Scale.</param>
        /// <param name="worldUnit">World scale aka Renderer.Unit. This should be same as Renderer.Unit.</param>
        /// <param name="columns">The columns.</param>
        /// <returns>The identify features.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer, GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit, IEnumerable<string> columns)
        {
            // Same 5 pixel default, with an explicit list of column names instead of a column
            // type.
            return Identify(featureLayer, coordinate, worldScale, worldUnit, 5, columns);
        }

        /// <summary>
        /// Identify initial features.
        /// </summary>
        /// <param name="featureLayer">The feature layer.</param>
        /// <param name="coordinate">World coordinate from mouse/touch click point.</param>
        /// <param name="worldScale">World scale aka Renderer.Scale.</param>
        /// <param name="worldUnit">World scale aka Renderer.Unit. This should be same as Renderer.Unit.</param>
        /// <param name="toleranceInPixel">The tolerance in pixel.</param>
        /// <returns>The identify features.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer, GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit, double toleranceInPixel)
        {
            // When no column choice is given, all columns are requested.
            return Identify(featureLayer, coordinate, worldScale, worldUnit, toleranceInPixel, RequireColumnsType.All);
        }

        /// <summary>
        /// Identify initial features.
        /// </summary>
        /// <param name="featureLayer">The feature layer.</param>
        /// <param name="coordinate">World coordinate from mouse/touch click point.</param>
        /// <param name="worldScale">World scale aka Renderer.Scale.</param>
        /// <param name="worldUnit">World scale aka Renderer.Unit. This should be same as Renderer.Unit.</param>
        /// <param name="toleranceInPixel">The tolerance in pixel.</param>
        /// <param name="requireColumnsType">Required columns type.</param>
        /// <returns>The identify features.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer, GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit, double toleranceInPixel, RequireColumnsType requireColumnsType)
        {
            // The scale is turned into world units per pixel, so the pixel tolerance becomes a box
            // in map units that grows as the map zooms out.
            double resolution = GeoConversion.ConvertToResolution(worldScale, worldUnit);
            // The box is built around the tapped coordinate, with the same tolerance used for
            // width and height.
            GeoBound bound = GeoBound.Create(coordinate, resolution, toleranceInPixel, toleranceInPixel);

            // The query result is copied into a list right away, so the returned collection does
            // not depend on the source being read again later.
            return new Collection<Feature>(featureLayer.Source.GetFeaturesIntersecting(bound, requireColumnsType).ToList());
        }

        /// <summary>
        /// Identify initial features.
        /// </summary>
        /// <param name="featureLayer">The feature layer.</param>
        /// <param name="coordinate">World coordinate from mouse/touch click point.</param>
        /// <param name="worldScale">World scale aka Renderer.Scale.</param>
        /// <param name="worldUnit">World scale aka Renderer.Unit. This should be same as Renderer.Unit.</param>
        /// <param name="toleranceInPixel">The tolerance in pixel.</param>
        /// <param name="columns">The columns.</param>
        /// <returns>The identify features.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer, GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit, double toleranceInPixel, IEnumerable<string> columns)
        {
            // The resolution depends on worldUnit matching the renderer's unit; a mismatched unit
            // gives a box of the wrong size.
            double resolution = GeoConversion.ConvertToResolution(worldScale, worldUnit);
            // The tolerance is applied as pixels times resolution, so a tolerance of zero gives a
            // box of zero size around the point.
            GeoBound bound = GeoBound.Create(coordinate, resolution, toleranceInPixel, toleranceInPixel);

            // Only the named columns are asked for, and the result is copied into a list at once.
            return new Collection<Feature>(featureLayer.Source.GetFeaturesIntersecting(bound, columns).ToList());
        }

        /// <summary>
        /// Identify initial features.
        /// </summary>
        /// <param name="featureLayers">The enumerable feature layers.</param>
        /// <param name="worldScale">World scale aka Renderer.Scale.</param>
        /// <param name="worldUnit">World scale aka Renderer.Unit. This should be same as Renderer.Unit.</param>
        /// <param name="coordinate">World coordinate from mouse/touch click point.</param>
        /// <returns>The identify features.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<FeatureLayer, Collection<Feature>> Identify(IEnumerable<FeatureLayer> featureLayers, double worldScale, GeoUnit worldUnit, GeoCoordinate coordinate)
        {
            // The multi-layer overloads take the coordinate after the scale and unit, unlike the
            // single-layer ones.
            return Identify(featureLayers, worldScale, worldUnit, coordinate, 5);
        }

        /// <summary>
        /// Identify initial features.
        /// </summary>
        /// <param name="featureLayers">The enumerable feature layers.</param>
        /// <param name="worldScale">World scale aka Renderer.Scale.</param>
        /// <param name="worldUnit">World scale aka Renderer.Unit. This should be same as Renderer.Unit.</param>
        /// <param name="coordinate">World coordinate from mouse/touch click point.</param>
        /// <param name="requireColumsType">The require columns type.</param>
        /// <returns>The identify features.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<FeatureLayer, Collection<Feature>> Identify(IEnumerable<FeatureLayer> featureLayers, double worldScale, GeoUnit worldUnit, GeoCoordinate coordinate, RequireColumnsType requireColumsType)
        {
            // Uses the 5 pixel default and passes the column type on to each layer.
            return Identify(featureLayers, worldScale, worldUnit, coordinate, 5, requireColumsType);
        }

        /// <summary>
        /// Identify initial features.
        /// </summary>
        /// <param name="featureLayers">The enumerable feature layers.</param>
        /// <param name="worldScale">World scale aka Renderer.Scale.</param>
        /// <param name="worldUnit">World scale aka Renderer.Unit. This should be same as Renderer.Unit.</param>
        /// <param name="coordinate">World coordinate from mouse/touch click point.</param>
        /// <param name="toleranceInPixel">The tolerance in pixel.</param>
        /// <returns>The identify features.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<FeatureLayer, Collection<Feature>> Identify(IEnumerable<FeatureLayer> featureLayers, double worldScale, GeoUnit worldUnit, GeoCoordinate coordinate, double toleranceInPixel)
        {
            // One entry per layer, keyed by the layer instance. A layer that matches nothing still
            // gets an empty collection.
            Dictionary<FeatureLayer, Collection<Feature>> result = new Dictionary<FeatureLayer, Collection<Feature>>();
            // If the same layer appears twice, the indexer overwrites its entry instead of
            // throwing. A null sequence adds nothing, so the result is empty.
            featureLayers.ForEach(featureLayer => result[featureLayer] = Identify(featureLayer, coordinate, worldScale, worldUnit, toleranceInPixel));
            return result;
        }

        /// <summary>
        /// Identify initial features.
        /// </summary>
        /// <param name="featureLayers">The enumerable feature layers.</param>
        /// <param name="worldScale">World scale aka Renderer.Scale.</param>
        /// <param name="worldUnit">World scale aka Renderer.Unit. This should be same as Renderer.Unit.</param>
        /// <param name="coordinate">World coordinate from mouse/touch click point.</param>
        /// <param name="toleranceInPixel">The tolerance in pixel.</param>
        /// <param name="requireColumsType">The require columns type.</param>
        /// <returns>The identify features.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<FeatureLayer, Collection<Feature>> Identify(IEnumerable<FeatureLayer> featureLayers, double worldScale, GeoUnit worldUnit, GeoCoordinate coordinate, double toleranceInPixel, RequireColumnsType requireColumsType)
        {
            // Same per-layer rules as the overload above; only the column type is passed through
            // as well.
            Dictionary<FeatureLayer, Collection<Feature>> result = new Dictionary<FeatureLayer, Collection<Feature>>();
            // The layers are queried one after another in the order given, each with its own
            // bounding box built from the same arguments.
            featureLayers.ForEach(featureLayer => result[featureLayer] = Identify(featureLayer, coordinate, worldScale, worldUnit, toleranceInPixel, requireColumsType));
            return result;
        }
    }
}
