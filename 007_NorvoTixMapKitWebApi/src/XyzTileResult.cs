using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WebApi
{
    /// <summary>
    /// Answers an XYZ tile request: tile column x and row y, counted from the upper left corner of the model's
    /// tile matrix, at zoom level z, the index into the given scales or else the tile matrix's scales.
    /// </summary>
    public class XyzTileResult : BoundTileResult
    {
        private readonly int x;
        private readonly int y;
        private readonly int z;
        private readonly IEnumerable<double> scales;

        public XyzTileResult(MapModel mapModel, int x, int y, int z)
            : this(mapModel, x, y, z, null)
        {
        }

        public XyzTileResult(MapModel mapModel, int x, int y, int z, IEnumerable<double> scales)
            : this(mapModel, x, y, z, scales, 256, 256)
        {
        }

        public XyzTileResult(MapModel mapModel, int x, int y, int z, IEnumerable<double> scales, int width, int height)
            : base(mapModel, null, width, height)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.scales = scales;
        }

        public override Task ExecuteResultAsync(ActionContext context)
        {
            var tileMatrix = MapModel.TileMatrix;
            var zoomScales = (scales ?? tileMatrix.Scales).ToList();
            if (z < 0 || z >= zoomScales.Count)
            {
                // Drawing the tile ends the model's use (MapModel.DrawCore); with no tile to draw it ends here.
                MapModel.IsInUsing = false;
                return new BadRequestObjectResult(Properties.Resources.ZoomLevelIndexInvalid).ExecuteResultAsync(context);
            }

            var resolution = GeoConversion.ConvertToResolution(zoomScales[z], MapModel.MapUnit);
            var tileWidth = resolution * Width;
            var tileHeight = resolution * Height;
            var minX = tileMatrix.MaxBound.MinX + x * tileWidth;
            var maxY = tileMatrix.MaxBound.MaxY - y * tileHeight;
            Bound = new GeoBound(minX, maxY - tileHeight, minX + tileWidth, maxY);
            return base.ExecuteResultAsync(context);
        }
    }
}
