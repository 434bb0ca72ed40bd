/*
 * A raster layer whose source is a GeoTiffSource built from the image path. The layer keeps its
 * own reference to that source, so reading or setting FilePath goes straight to it.
 */
namespace NorvoTix.MapKit.Layers
{
    using NorvoTix.MapKit.Geometries;

    public class GeoTiffLayer : RasterLayer
    {
        private GeoTiffSource source;

        #region Public Constructors

        public GeoTiffLayer(string imageFilePath, string worldFilePath)
        {
            this.Source = source = new GeoTiffSource(imageFilePath);
        }

        #endregion Public Constructors

        #region Public Properties

        public string FilePath
        {
            get { return source.FilePath; }
            set { source.FilePath = value; }
        }

        #endregion Public Properties
    }
}
