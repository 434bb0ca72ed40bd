/*
 * Builds action results for map requests and plain objects for serializing features. The XyzTile
 * and BoundTile overloads only forward their arguments to new XyzTileResult or BoundTileResult
 * instances. Feature and Features are called as ordinary static methods and turn features into
 * dictionaries whose keys follow the requested inclusion flags.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.WebApi
{
    public static class ControllerExtensions
    {
        public static XyzTileResult XyzTile(this Controller controller, MapModel mapModel, int x, int y, int z)
        {
            return new XyzTileResult(mapModel, x, y, z);
        }

        public static XyzTileResult XyzTile(this Controller controller, MapModel mapModel, int x, int y, int z, IEnumerable<double> scales)
        {
            return new XyzTileResult(mapModel, x, y, z, scales);
        }

        public static XyzTileResult XyzTile(this Controller controller, MapModel mapModel, int x, int y, int z, IEnumerable<double> scales, int width, int height)
        {
            return new XyzTileResult(mapModel, x, y, z, scales, width, height);
        }

        public static BoundTileResult BoundTile(this Controller controller, MapModel mapModel, GeoBound bound)
        {
            return new BoundTileResult(mapModel, bound);
        }

        public static BoundTileResult BoundTile(this Controller controller, MapModel mapModel, GeoBound bound, int width, int height)
        {
            return new BoundTileResult(mapModel, bound, width, height);
        }

        public static object Feature(Feature feature, FeatureResultInclusions resultInclusions)
        {
            if (feature == null) throw new System.ArgumentNullException("feature", "feature cannot be null, please set a valid feature and try again.");

            // Id is always written, and each flag adds its own key. Example: Default (6 = Wkt |
            // FieldValues) yields the keys id, wkt and fieldValues but no vertices.
            var result = new Dictionary<string, object>();
            result["id"] = feature.Id;
            if (resultInclusions.HasFlag(FeatureResultInclusions.Vertices)) result["vertices"] = feature.Geometry;
            if (resultInclusions.HasFlag(FeatureResultInclusions.Wkt)) result["wkt"] = feature.ToWkt();
            if (resultInclusions.HasFlag(FeatureResultInclusions.FieldValues)) result["fieldValues"] = feature.FieldValues;
            return result;
        }

        public static object Features(IEnumerable<Feature> features, FeatureResultInclusions resultInclusions)
        {
            var list = new List<object>();
            // Each feature goes through Feature, so a null item in the sequence throws
            // ArgumentNullException and stops the whole list.
            foreach (var feature in features)
            {
                list.Add(Feature(feature, resultInclusions));
            }
            return list;
        }
    }
}
