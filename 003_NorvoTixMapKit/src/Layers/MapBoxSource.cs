/*
 * Builds the tile request address for each tile by putting the style, zoom, column, row, image
 * format and access token into a fixed template. The bound and the tile matrix both use the same
 * fixed square extent in meters and one shared scale-level set. Style, token and format are saved
 * to XML and read back from it. Changing the style clears the image cache, so tiles fetched for
 * the old style are not reused.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System;
using System.Globalization;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
	public enum MapBoxStyle
	{
		Streets,
		Light,
		Dark,
		Satellite,
		StreetsSatellite,
		Wheatpaste,
		StreetsBasic,
		Comic,
		Outdoors,
		RunBikeHide,
		Pencil,
		Pirates,
		Emerald,
		HighContrast
	}

	public enum MapBoxImageFormat
	{
		Png,
		Png32,
		Png64,
		Png128,
		Png256,
		Jpg70,
		Jpg80,
		Jpg90,
	}

	public class MapBoxSource : TileServiceSource
	{
		/// <summary>
		/// Static fields, so every instance shares one scale-level set, one extent and one
		/// template.
		/// </summary>
		private static readonly ScaleLevels osmScales = new ScaleLevels();
		private static readonly GeoBound maxBound = new GeoBound(-20037508.3520000, -20037508.3520000, 20037508.3520000, 20037508.3520000);
		/// <summary>
		/// Each brace placeholder is replaced in GetRequestingUri, and the token goes in as a query
		/// value.
		/// </summary>
		private static readonly string serviceTemplate = "http://api.tiles.mapbox.com/v4/{mapStyle}/{z}/{x}/{y}.{format}?access_token={accessToken}";
		private MapBoxStyle mapStyle;
		private MapBoxImageFormat imageFormat;
		private string accessToken;

		public MapBoxSource(string accessToken)
		{
			AccessToken = accessToken;
		}

		/// <summary>
		/// Gets or sets the map style.
		/// </summary>
		/// <value>The map style.</value>
		public MapBoxStyle MapStyle
		{
			get { return mapStyle; }
			set
			{
				mapStyle = value;
				// Tiles already cached belong to the previous style, so keeping them would show
				// mixed styles.
				ImageCache.Clear();
			}
		}

		/// <summary>
		/// Gets or sets the image format.
		/// </summary>
		/// <value>The image format.</value>
		public MapBoxImageFormat ImageFormat
		{
			get { return imageFormat; }
			set { imageFormat = value; }
		}

		/// <summary>
		/// Gets or sets the access token.
		/// </summary>
		/// <value>The access token.</value>
		public string AccessToken
		{
			get { return accessToken; }
			set { accessToken = value; }
		}

		protected override GeoBound GetBoundCore()
		{
			return maxBound;
		}

		/// <summary>
		/// Column fills {x}, row fills {y} and zoom fills {z}, written with invariant culture so
		/// the numbers are plain digits. For example, row 5, column 3, zoom 4 with Dark and Png
		/// gives mapbox.dark/4/3/5.png. A null token makes Replace drop the placeholder and leave
		/// it empty.
		/// </summary>
		public override Uri GetRequestingUri(int row, int column, int zoom)
		{
			return new Uri(serviceTemplate.Replace("{mapStyle}", GetMapStyle())
				.Replace("{z}", zoom.ToString(CultureInfo.InvariantCulture))
				.Replace("{x}", column.ToString(CultureInfo.InvariantCulture))
				.Replace("{y}", row.ToString(CultureInfo.InvariantCulture))
				.Replace("{format}", GetImageFormat())
				.Replace("{accessToken}", AccessToken));
		}

		protected override TileMatrix GetTileMatrix()
		{
			// Tile pixel size comes from the base source's TileWidth and TileHeight.
			return new TileMatrix(maxBound, GeoUnit.Meter, TileWidth, TileHeight, osmScales);
		}

		public override XElement SaveAsXml()
		{
			XElement xElement = base.SaveAsXml();
			StorageHelper.AppendEnum(xElement, "MapStyle", MapStyle);
			StorageHelper.AppendText(xElement, "AccessToken", AccessToken);
			StorageHelper.AppendEnum(xElement, "ImageFormat", ImageFormat);
			return xElement;
		}

		public override void LoadFromXml(XElement state)
		{
			base.LoadFromXml(state);
			// The style is set through its property, so loading it also clears the image cache.
			AccessToken = StorageHelper.ReadText(state, "AccessToken");
			MapStyle = StorageHelper.ReadEnum<MapBoxStyle>(state, "MapStyle");
			ImageFormat = StorageHelper.ReadEnum<MapBoxImageFormat>(state, "ImageFormat");
		}

		private string GetImageFormat()
		{
			switch (ImageFormat)
			{
				case MapBoxImageFormat.Png32:
					return "png32";
				case MapBoxImageFormat.Png64:
					return "png64";
				case MapBoxImageFormat.Png128:
					return "png128";
				case MapBoxImageFormat.Png256:
					return "png256";
				case MapBoxImageFormat.Jpg70:
					return "jpg70";
				case MapBoxImageFormat.Jpg80:
					return "jpg80";
				case MapBoxImageFormat.Jpg90:
					return "jpg90";
				// Png and any value outside the named members both give "png".
				default:
					return "png";
			}
		}

		private string GetMapStyle()
		{
			switch (MapStyle)
			{
				case MapBoxStyle.Light:
					return "mapbox.light";
				case MapBoxStyle.Dark:
					return "mapbox.dark";
				case MapBoxStyle.Satellite:
					return "mapbox.satellite";
				case MapBoxStyle.StreetsSatellite:
					return "mapbox.streets-satellite";
				case MapBoxStyle.Wheatpaste:
					return "mapbox.wheatpaste";
				case MapBoxStyle.StreetsBasic:
					return "mapbox.streets-basic";
				case MapBoxStyle.Comic:
					return "mapbox.comic";
				case MapBoxStyle.Outdoors:
					return "mapbox.outdoors";
				case MapBoxStyle.RunBikeHide:
					return "mapbox.run-bike-hike";
				case MapBoxStyle.Pencil:
					return "mapbox.pencil";
				case MapBoxStyle.Pirates:
					return "mapbox.pirates";
				case MapBoxStyle.Emerald:
					return "mapbox.emerald";
				case MapBoxStyle.HighContrast:
					return "mapbox.high-contrast";
				// Streets and any value outside the named members both give "mapbox.streets".
				default:
					return "mapbox.streets";
			}
		}
	}
}
