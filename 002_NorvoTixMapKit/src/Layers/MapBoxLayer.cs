using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a <see cref="Layer"/> that can display datas from MapBox servers.
    /// </summary>
    public class MapBoxLayer : ServiceLayer
    {
        /// <summary>
        /// Every property of this layer reads and writes this source, so the layer never holds its
        /// own copy of style, format or token.
        /// </summary>
        private MapBoxSource _MapBoxSource;


        /// <summary>
        /// Gets or sets the access token of this <see cref="MapBoxLayer"/>.
        /// </summary>
        public string AccessToken
        {
            get { return this._MapBoxSource.AccessToken; }
            set { this._MapBoxSource.AccessToken = value; }
        }


        /// <summary>
        /// Gets or sets the map style of this <see cref="MapBoxLayer"/>.
        /// </summary>
        public MapBoxStyle MapStyle
        {
            // Reads go straight to the source, so a value loaded from XML into the source shows
            // here without any copying.
            get
            {
                return this._MapBoxSource.MapStyle;
            }
            set
            {
                // The source clears its image cache when the style changes, so setting the style
                // through the layer also drops cached tiles.
                this._MapBoxSource.MapStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets the image format of this <see cref="MapBoxLayer"/>.
        /// </summary>
        public MapBoxImageFormat ImageFormat
        {
            get
            {
                return this._MapBoxSource.ImageFormat;
            }
            set
            {
                this._MapBoxSource.ImageFormat = value;
            }
        }
    }
}
