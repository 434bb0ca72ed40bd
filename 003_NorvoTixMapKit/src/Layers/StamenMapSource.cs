/*
 * Tile source that builds Stamen tile URIs from row, column and zoom, spreads requests over three
 * subdomains, and uses one fixed meter bound for both its bound and its tile matrix.
 */
using System;
using System.Globalization;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
	public class StamenMapSource : TileServiceSource
	{
		private StamenMapType mapType;

		public StamenMapSource()
			: this(StamenMapType.Toner)
		{ }

		public StamenMapSource(StamenMapType mapType)
		{
			MapType = mapType;
		}

		public StamenMapType MapType
		{
			get { return mapType; }
			set
			{
				// Setting the same type returns early and keeps cached images; only a real change
				// clears ImageCache.
				if (mapType == value)
					return;

				mapType = value;
				ImageCache.Clear();
			}
		}

		protected override GeoBound GetBoundCore()
		{
			return maxBound;
		}

		public override Uri GetRequestingUri(int row, int column, int zoom)
		{
			// The index is (2^zoom * row + column) mod 3; for example, zoom 2, row 1, column 3
			// gives 7 mod 3 = 1, which is subdomain "b". Math.Abs keeps a negative remainder in
			// range.
			var subdomain_index = Math.Abs(((int)Math.Pow(2, zoom) *  row + column) % subDomains.Length);
			return new Uri(string.Format(CultureInfo.InvariantCulture, serviceTemplate,
				subDomains[subdomain_index], zoom, column, row, MapType.ToString().ToLowerInvariant()));
		}

		protected override TileMatrix GetTileMatrix()
		{
			return new TileMatrix(maxBound, GeoUnit.Meter, TileWidth, TileHeight, osmScales);
		}

		#region Stamen's map URI and info

		/// <summary>
		/// Stamen Maps URI template
		/// http://{a|b|c}.tile.stamen.com/{mapType}/{zoom}/{column}/{row}.png
		/// Example: http://a.tile.stamen.com/toner/0/0/0.png
		/// 
		/// Features:
		/// Bounding box (in meters):        -20037508.352,-20037508.352 : 20037508.352,20037508.352
		/// Default subdomains:              a,b,c
		/// </summary>
		static readonly ScaleLevels osmScales = new ScaleLevels();
		static readonly GeoBound maxBound = new GeoBound(-2.0037508352E+07, -2.0037508352E+07, 2.0037508352E+07, 2.0037508352E+07);
		/// <summary>
		/// Placeholders are {0} subdomain, {1} zoom, {2} column, {3} row and {4} the lowercase map
		/// type name.
		/// </summary>
		static readonly string serviceTemplate = "http://{0}.tile.stamen.com/{4}/{1}/{2}/{3}.png";
		static readonly string[] subDomains = { "a", "b", "c" };

		#endregion
	}
}
