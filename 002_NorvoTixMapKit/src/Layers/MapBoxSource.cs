using System;
using System.Linq;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a <see cref="TileServiceSource"/> that can provide the way to access the datas from MapBox servers.
    /// </summary>
    public class MapBoxSource : TileServiceSource
    {
        private static readonly ScaleLevels _ScaleLevels = new ScaleLevels();
        /// <summary>
        /// Square extent in meters, the same on both axes, and the same bound is used for the tile
        /// matrix so that tile addresses and the reported bound stay in step.
        /// </summary>
        private static readonly GeoBound _ExtentBound = new GeoBound(-20037508.3520, -20037508.3520, +20037508.3520, +20037508.3520);
        /// <summary>
        /// Each placeholder is replaced once per request, and the token is placed without escaping,
        /// so it must not hold characters that break a query string.
        /// </summary>
        private static readonly string _Url =
            "http://api.tiles.mapbox.com/v4/{mapStyle}/{z}/{x}/{y}.{format}?access_token={accessToken}";


        private MapBoxStyle _MapStyle;


        /// <summary>
        /// Initializes a new instance of the <see cref="MapBoxSource"/> class.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        public MapBoxSource(string accessToken)
        {
            this.AccessToken = accessToken;
        }


        /// <summary>
        /// Gets or sets the map style.
        /// </summary>
        public MapBoxStyle MapStyle
        {
            get
            {
                return this._MapStyle;
            }
            set
            {
                // Cached tiles were fetched for the old style and would be wrong after the change,
                // so they are cleared here. Changing the format or token does not clear them.
                this._MapStyle = value;

                // Clear image cache
                this.ImageCache.Clear();
            }
        }

        /// <summary>
        /// Gets or sets the image format.
        /// </summary>
        public MapBoxImageFormat ImageFormat { get; set; }

        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        public string AccessToken { get; set; }


        /// <summary>
        /// Gets the extent bound of this <see cref="TileServiceSource"/>.
        /// </summary>
        /// <returns>The extent bound in <see cref="Projection.TargetSpatialReference"/>.</returns>
        protected override GeoBound GetBoundCore()
        {
            return MapBoxSource._ExtentBound;
        }

        /// <summary>
        /// Gets an <see cref="Uri"/> that represents an image tile when this source provides image tiles from web service.
        /// </summary>
        /// <param name="row">The row number of a specific image tile.</param>
        /// <param name="column">The column number of a specific image tile.</param>
        /// <param name="zoom">The zoom level.</param>
        /// <returns>A <see cref="Uri"/> that represents an image tile.</returns>
        public override Uri GetRequestingUri(int row, int column, int zoom)
        {
            var uri = MapBoxSource._Url;
            // Update map type
            uri = uri.Replace("{mapStyle}", this.GetMapStyleString());

            // Update image location
            uri = uri.Replace("{z}", zoom.ToString(CultureInfo.InvariantCulture));
            // Column maps to x and row maps to y. Swapping them would request the transposed tile.
            // For example, row 3, column 5, zoom 4 gives ".../4/5/3.png...".
            uri = uri.Replace("{x}", column.ToString(CultureInfo.InvariantCulture));
            uri = uri.Replace("{y}", row.ToString(CultureInfo.InvariantCulture));

            // Update image format
            uri = uri.Replace("{format}", this.GetImageFormatString());

            // Update access token
            uri = uri.Replace("{accessToken}", this.AccessToken);

            // Throws if the result is not a valid absolute URI.
            return new Uri(uri);
        }


        /// <summary>
        /// Gets the <see cref="TileMatrix"/> with a bound.
        /// </summary>
        /// <returns>The <see cref="TileMatrix"/>.</returns>
        protected override TileMatrix GetTileMatrix()
        {
            return new TileMatrix(MapBoxSource._ExtentBound, GeoUnit.Meter, this.TileWidth, this.TileHeight, MapBoxSource._ScaleLevels);
        }


        /// <summary>
        /// Saves to a <see cref="XElement"/>.
        /// </summary>
        /// <returns>The <see cref="XElement"/> which represents this <see cref="MapBoxSource"/>.</returns>
        public override XElement SaveAsXml()
        {
            var xml = base.SaveAsXml();

            StorageHelper.SetEnumerationValueToXElement(xml, "MapStyle", this.MapStyle);

            StorageHelper.SetStringValueToXElement(xml, "AccessToken", this.AccessToken);

            StorageHelper.SetEnumerationValueToXElement(xml, "ImageFormat", this.ImageFormat);

            return xml;
        }

        /// <summary>
        /// Loads from the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="state">The target <see cref="XElement"/>.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);

            // The token is loaded first and the style after it, so setting the style also clears
            // any tiles cached before loading.
            this.AccessToken = StorageHelper.GetStringValueFromXElement(state, "AccessToken");

            this.MapStyle = StorageHelper.GetEnumerationValueFromXElement<MapBoxStyle>(state, "MapStyle");

            this.ImageFormat = StorageHelper.GetEnumerationValueFromXElement<MapBoxImageFormat>(state, "ImageFormat");
        }


        // Get requesting string of <see cref="ImageFormat"/>
        private string GetImageFormatString()
        {
            switch (this.ImageFormat)
            {
                case MapBoxImageFormat.Png32: return "png32";
                case MapBoxImageFormat.Png64: return "png64";
                case MapBoxImageFormat.Png128: return "png128";
                case MapBoxImageFormat.Png256: return "png256";
                case MapBoxImageFormat.Jpg70: return "jpg70";
                case MapBoxImageFormat.Jpg80: return "jpg80";
                case MapBoxImageFormat.Jpg90: return "jpg90";
            }

            // Any format value without its own case falls back to plain "png".
            return "png";
        }

        // Get requesting string of <see cref="MapStyle"/>
        private string GetMapStyleString()
        {
            switch (this.MapStyle)
            {
                case MapBoxStyle.Light: return "mapbox.light";
                case MapBoxStyle.Dark: return "mapbox.dark";
                case MapBoxStyle.Satellite: return "mapbox.satellite";
                case MapBoxStyle.StreetsSatellite: return "mapbox.streets-satellite";
                case MapBoxStyle.Wheatpaste: return "mapbox.wheatpaste";
                case MapBoxStyle.StreetsBasic: return "mapbox.streets-basic";
                case MapBoxStyle.Comic: return "mapbox.comic";
                case MapBoxStyle.Outdoors: return "mapbox.outdoors";
                case MapBoxStyle.RunBikeHide: return "mapbox.run-bike-hike";
                case MapBoxStyle.Pencil: return "mapbox.pencil";
                case MapBoxStyle.Pirates: return "mapbox.pirates";
                case MapBoxStyle.Emerald: return "mapbox.emerald";
                case MapBoxStyle.HighContrast: return "mapbox.high-contrast";
            }

            // Any style value without its own case falls back to "mapbox.streets".
            return "mapbox.streets";
        }
    }
}
