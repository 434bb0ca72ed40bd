using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;

namespace NorvoTix.MapKit.Utilities
{
    /// <summary>
    /// Helper class providing utility methods for identifying features from feature layers.
    /// </summary>
    public static class IdentifyHelper
    {
        /// <summary>
        /// Identify features in a feature layer based on a specified coordinate (all attribute columns will be returned).
        /// </summary>
        /// <param name="featureLayer">The feature layer</param>
        /// <param name="coordinate">The coordinate to identify</param>
        /// <param name="worldScale">The current world scale represented by this world</param>
        /// <param name="worldUnit">Current world unit</param>
        /// <returns>A collection of features</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer, GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit)
        {
            // Uses a tolerance of 5 pixels and returns all attribute columns.
            return Identify(featureLayer, coordinate, worldScale, worldUnit, 5);
        }

        /// <summary>
        /// Identify features in a feature layer based on a specified coordinate.
        /// </summary>
        /// <param name="featureLayer">The feature layer</param>
        /// <param name="coordinate">The coordinate to identify</param>
        /// <param name="worldScale">The current world scale represented by this world</param>
        /// <param name="worldUnit">Current world unit</param>
        /// <param name="requireColumnsType">Indicate if attribute columns are required</param>
        /// <returns>A collection of features</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer,
            GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit, RequireColumnsType requireColumnsType)
        {
            // Uses a tolerance of 5 pixels; which columns come back is left to requireColumnsType.
            return Identify(featureLayer, coordinate, worldScale, worldUnit, 5, requireColumnsType);
        }

        /// <summary>
        /// Identify features in a feature layer based on a specified coordinate with a specified set of columns to be returned.
        /// </summary>
        /// <param name="featureLayer">The feature layer</param>
        /// <param name="coordinate">The coordinate to identify</param>
        /// <param name="worldScale">The current world scale represented by this world</param>
        /// <param name="worldUnit">Current world unit</param>
        /// <param name="columns">The columns which are required to be returned</param>
        /// <returns>A collection of features</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer,
            GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit, IEnumerable<string> columns)
        {
            // Uses a tolerance of 5 pixels; only the named columns are requested from the source.
            return Identify(featureLayer, coordinate, worldScale, worldUnit, 5, columns);
        }

        /// <summary>
        /// Identify features in a feature layer based on a specified coordinate with a specified tolerance in pixel.
        /// </summary>
        /// <param name="featureLayer">The feature layer</param>
        /// <param name="coordinate">The coordinate to identify</param>
        /// <param name="worldScale">The current world scale represented by this world</param>
        /// <param name="worldUnit">Current world unit</param>
        /// <param name="toleranceInPixel">The tolerance in pixel</param>
        /// <returns>A collection of features</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer,
            GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit, double toleranceInPixel)
        {
            // Returns all attribute columns, the same as the overload without a tolerance, but
            // with the given pixel tolerance.
            return Identify(featureLayer, coordinate, worldScale, worldUnit, toleranceInPixel, RequireColumnsType.All);
        }

        /// <summary>
        /// Identify features in a feature layer based on a specified coordinate with a specified tolerance in pixel.
        /// </summary>
        /// <param name="featureLayer">The feature layer</param>
        /// <param name="coordinate">The coordinate to identify</param>
        /// <param name="worldScale">The current world scale represented by this world</param>
        /// <param name="worldUnit">The current world unit</param>
        /// <param name="toleranceInPixel">The tolerance in pixel</param>
        /// <param name="requireColumnsType">Indicate if attribute columns are required</param>
        /// <returns>A collection of features</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer,
            GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit, double toleranceInPixel, RequireColumnsType requireColumnsType)
        {
            // The scale only becomes useful once it is turned into world units per pixel. This
            // lets a pixel tolerance map to a ground distance that shrinks as the user zooms in.
            double resolution = GeoConversion.ConvertToResolution(worldScale, worldUnit);
            // The search box is built around the coordinate using the same tolerance in both
            // directions, so the hit area is square in pixels.
            GeoBound bound = GeoBound.Create(coordinate, resolution, toleranceInPixel, toleranceInPixel);
            // This is an intersection test against the box, so a feature is returned if any part
            // of it falls inside the tolerance, not only if it contains the point.
            var features = featureLayer.Source.GetFeaturesIntersecting(bound, requireColumnsType);
            // The results are copied into a list so the returned collection is fixed and does not
            // query the source again when it is enumerated. No match gives an empty collection,
            // not null.
            return new Collection<Feature>(features.ToList());
        }

        /// <summary>
        /// Identify features in a feature layer based on a specified coordinate with a specified tolerance in pixel, and a specified set of columns will be returned.
        /// </summary>
        /// <param name="featureLayer">The feature layer</param>
        /// <param name="coordinate">The coordinate to identify</param>
        /// <param name="worldScale">The current world scale represented by this world</param>
        /// <param name="worldUnit">The current world unit</param>
        /// <param name="toleranceInPixel">The tolerance in pixel</param>
        /// <param name="columns">The columns which are required to be returned</param>
        /// <returns>A collection of features</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<Feature> Identify(this FeatureLayer featureLayer,
            GeoCoordinate coordinate, double worldScale, GeoUnit worldUnit, double toleranceInPixel, IEnumerable<string> columns)
        {
            // This works the same way as the requireColumnsType overload; only the column request
            // passed to the source differs.
            double resolution = GeoConversion.ConvertToResolution(worldScale, worldUnit);
            GeoBound bound = GeoBound.Create(coordinate, resolution, toleranceInPixel, toleranceInPixel);
            var features = featureLayer.Source.GetFeaturesIntersecting(bound, columns);
            return new Collection<Feature>(features.ToList());
        }

        /// <summary>
        /// Identify features from multiple feature layers based on a specified coordinate.
        /// </summary>
        /// <param name="featureLayers">The feature layers to be identified</param>
        /// <param name="worldScale">The current world scale represented by this world</param>
        /// <param name="worldUnit">The current world unit</param>
        /// <param name="coordinate">The coordinate to identify</param>
        /// <returns>A dictionary contains identified features, key is feature layer, value is collection of related features</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<FeatureLayer, Collection<Feature>> Identify(IEnumerable<FeatureLayer> featureLayers,
            double worldScale, GeoUnit worldUnit, GeoCoordinate coordinate)
        {
            // Uses a tolerance of 5 pixels and returns all attribute columns for every layer.
            return Identify(featureLayers, worldScale, worldUnit, coordinate, 5);
        }

        /// <summary>
        /// Identify features from multiple feature layers based on a specified coordinate.
        /// </summary>
        /// <param name="featureLayers">The feature layers to be identified</param>
        /// <param name="worldScale">The current world scale represented by this world</param>
        /// <param name="worldUnit">The current world unit</param>
        /// <param name="coordinate">The coordinate to identify</param>
        /// <param name="requireColumsType">Indicate if attribute columns are required</param>
        /// <returns>A dictionary contains identified features, key is feature layer, value is collection of related features</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<FeatureLayer, Collection<Feature>> Identify(IEnumerable<FeatureLayer> featureLayers,
            double worldScale, GeoUnit worldUnit, GeoCoordinate coordinate, RequireColumnsType requireColumsType)
        {
            // Uses a tolerance of 5 pixels for every layer.
            return Identify(featureLayers, worldScale, worldUnit, coordinate, 5, requireColumsType);
        }

        /// <summary>
        /// Identify features from multiple feature layers based on a specified coordinate and tolerance in pixel.
        /// </summary>
        /// <param name="featureLayers">The feature layers to be identified</param>
        /// <param name="worldScale">The current world scale represented by this world</param>
        /// <param name="worldUnit">The current world unit</param>
        /// <param name="coordinate">The coordinate to identify</param>
        /// <param name="toleranceInPixel">The tolerance in pixel</param>
        /// <returns>A dictionary contains identified features, key is feature layer, value is collection of related features</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<FeatureLayer, Collection<Feature>> Identify(IEnumerable<FeatureLayer> featureLayers, double worldScale,
            GeoUnit worldUnit, GeoCoordinate coordinate, double toleranceInPixel)
        {
            // Every layer that is visited gets an entry, even when nothing is found, so callers
            // see an empty collection for that layer rather than a missing key.
            Dictionary<FeatureLayer, Collection<Feature>> result = new Dictionary<FeatureLayer, Collection<Feature>>();
            // Assigning through the indexer means a layer listed twice does not throw; its later
            // result overwrites the earlier one. A null layer list leaves the dictionary empty,
            // because ForEach skips null input.
            featureLayers.ForEach(featureLayer => result[featureLayer] = Identify(featureLayer, coordinate, worldScale, worldUnit, toleranceInPixel));
            return result;
        }

        /// <summary>
        /// Identify features from multiple feature layers based on a specified coordinate and tolerance in pixel.
        /// </summary>
        /// <param name="featureLayers">The feature layers to be identified</param>
        /// <param name="worldScale">The current world scale represented by this world</param>
        /// <param name="worldUnit">The current world unit</param>
        /// <param name="coordinate">The coordinate to identify</param>
        /// <param name="toleranceInPixel">The tolerance in pixel</param>
        /// <param name="requireColumsType">Indicate if attribute columns are required</param>
        /// <returns>A dictionary contains identified features, key is feature layer, value is collection of related features</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<FeatureLayer, Collection<Feature>> Identify(IEnumerable<FeatureLayer> featureLayers,
            double worldScale, GeoUnit worldUnit, GeoCoordinate coordinate, double toleranceInPixel, RequireColumnsType requireColumsType)
        {
            // Every layer that is visited gets an entry, even when it has no matches.
            Dictionary<FeatureLayer, Collection<Feature>> result = new Dictionary<FeatureLayer, Collection<Feature>>();
            // A repeated layer keeps only its last result, and a null layer list gives an empty
            // dictionary.
            featureLayers.ForEach(featureLayer => result[featureLayer] = Identify(featureLayer, coordinate, worldScale, worldUnit, toleranceInPixel, requireColumsType));
            return result;
        }
    }
}
