/*
 * Serves one shapefile's map over HTTP in three ways: tiles by XYZ index, an image of a requested
 * bound, and the features inside a bound as JSON. Each action takes a map model from the shared
 * MapModelManager under the key "regions", and the factory passed in builds and opens one from the
 * configured shapefile. The features action marks its model as free again itself. The tile actions
 * leave that to the results they return, which end the model's use when they draw.
 */
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.WebApi;

namespace WebApiSample
{
    public class MapController : Controller
    {
        private readonly MapModelManager mapModels;
        private readonly string shapefile;

        public MapController(MapModelManager mapModels, IConfiguration configuration)
        {
            this.mapModels = mapModels;
            shapefile = configuration["Shapefile"];
        }

        // GET /tiles/{z}/{x}/{y}.png
        [HttpGet("tiles/{z:int}/{x:int}/{y:int}.png")]
        public IActionResult Tile(int z, int x, int y)
        {
            // The route gives z, x and y, but XyzTile takes them in the order x, y, z.
            return this.XyzTile(GetMapModel(), x, y, z);
        }

        // GET /bound?bbox=minX,minY,maxX,maxY&width=512&height=256
        [HttpGet("bound")]
        public IActionResult Bound(string bbox, int width = 256, int height = 256)
        {
            // The bound is parsed before the model is taken, so a malformed bbox leaves no model in use.
            var bound = ParseBound(bbox);
            return this.BoundTile(GetMapModel(), bound, width, height);
        }

        // GET /features?bbox=minX,minY,maxX,maxY
        [HttpGet("features")]
        public IActionResult Features(string bbox)
        {
            // The model is taken before the try block, so the finally below frees it on every path
            // out of the block.
            var mapModel = GetMapModel();
            try
            {
                var layer = (FeatureLayer)mapModel.Layers.First();
                // ParseBound runs inside the try block, so a malformed bbox still reaches the
                // finally and does not leave the model marked in use.
                var features = layer.Source.GetFeaturesIntersectsBound(ParseBound(bbox), RequireColumnsType.All);
                return Json(ControllerExtensions.Features(features, FeatureResultInclusions.Default));
            }
            finally
            {
                mapModel.IsInUsing = false;
            }
        }

        private MapModel GetMapModel()
        {
            // Builds a model with one ShapefileLayer in degrees, filled green with a dark green
            // outline, and opens it before it is handed out.
            return mapModels.Dequeue("regions", () =>
            {
                var layer = new ShapefileLayer(shapefile);
                layer.Styles.Add(new FillStyle(new GeoColor(120, 170, 90), new GeoColor(40, 60, 30)));
                var mapModel = new MapModel(GeoUnit.Degree, new[] { layer });
                mapModel.Open();
                return mapModel;
            });
        }

        private static GeoBound ParseBound(string bbox)
        {
            // Values are parsed in the invariant culture, so "1.5" works and "1,5" splits into two
            // values. For "0,0,10,5" the result is the bound (0, 0) to (10, 5), read as minX,
            // minY, maxX, maxY. A null bbox, or fewer than four values, throws. Values after the
            // fourth are ignored.
            var values = bbox.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new GeoBound(values[0], values[1], values[2], values[3]);
        }
    }
}
