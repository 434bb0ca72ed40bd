using System.IO;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Feature layer over a shapefile, named after the file.
    /// </summary>
    public class ShapefileLayer : FeatureLayer
    {
        /// <summary>
        /// A layer with no source yet; a layer group creates its layers this way before loading
        /// their state, which brings the source.
        /// </summary>
        public ShapefileLayer()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapefileLayer"/> class.
        /// </summary>
        /// <param name="shapefilePath">The path of the .shp file.</param>
        public ShapefileLayer(string shapefilePath)
        {
            Source = new ShapefileSource(shapefilePath);
            // Callers find the layer again by the file's name, as LayerOverlayEx does for its
            // styles.
            Name = Path.GetFileNameWithoutExtension(shapefilePath);
        }
    }
}
