using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.WebApi
{
    /// <summary>
    /// Answers a request with the image a map model draws for a bound (through its tile cache when it has one).
    /// </summary>
    public class BoundTileResult : ActionResult
    {
        public BoundTileResult(MapModel mapModel, GeoBound bound)
            : this(mapModel, bound, 256, 256)
        {
        }

        public BoundTileResult(MapModel mapModel, GeoBound bound, int width, int height)
        {
            MapModel = mapModel;
            Bound = bound;
            Width = width;
            Height = height;
            ImageFormat = ImageFormat.Png;
        }

        /// <summary>
        /// Gets or sets the format the image is written in; PNG by default.
        /// </summary>
        public ImageFormat ImageFormat { get; set; }

        protected MapModel MapModel { get; private set; }
        protected GeoBound Bound { get; set; }
        protected int Width { get; private set; }
        protected int Height { get; private set; }

        public override async Task ExecuteResultAsync(ActionContext context)
        {
            using (var image = MapModel.GetImage(Bound, Width, Height))
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat);
                var response = context.HttpContext.Response;
                response.ContentType = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Guid).MimeType;
                response.ContentLength = stream.Length;
                stream.Position = 0;
                await stream.CopyToAsync(response.Body);
            }
        }
    }
}
