using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers {
	/// <summary>
	/// Represents a raster tiled layer using OpenStreetMap service.
	/// </summary>
	public class OpenStreetMapSource : TileServiceSource {
		/// <summary>
		/// The OSM scales.
		/// </summary>
		private static readonly ScaleLevels osmScales = new ScaleLevels();

		/// <summary>
		/// The max bound.
		/// </summary>
		private static readonly GeoBound maxBound = new GeoBound(-20037508.352e0, -20037508.352e0, 20037508.352e0, 20037508.352e0);

		/// <summary>
		/// The service template.
		/// </summary>
		private static readonly string serviceTemplate = "http://{0}.tile.openstreetmap.org/{1}/{2}/{3}.png";

		/// <summary>
		/// The sub domains.
		/// </summary>
		private static readonly string[] subDomains = new string[] { "a", "b", "c" };

		/// <summary>
		/// Gets the full map bound.
		/// </summary>
		/// <returns>The geo bound.</returns>
		protected override GeoBound GetBoundCore() {
			// This is the square spherical Web Mercator extent, ±20037508.352 metres on both axes.
			return maxBound;
		}

		/// <summary>
		/// Gets the OpenStreetMap requesting URI.
		/// </summary>
		/// <param name="row">The tiled server row.</param>
		/// <param name="column">The tiled server column.</param>
		/// <param name="zoom">The tiled server zoom level.</param>
		/// <returns><see cref="Uri"/> object.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public override Uri GetRequestingUri(int row, int column, int zoom) {
			// The row-major tile index is spread over the three subdomains. For example, zoom 2,
			// row 1, column 3 gives 4*1+3=7, 7%3=1, which selects "b". Math.Abs is there because
			// the C# remainder keeps the sign of a negative dividend.
			var subDomainIndex = Math.Abs(((int)Math.Pow(2, zoom) * row + column) % subDomains.Length);
			// The path order is zoom/column/row. Invariant culture keeps the numbers free of
			// locale formatting.
			return new Uri(string.Format(CultureInfo.InvariantCulture, serviceTemplate, subDomains[subDomainIndex], zoom, column, row));
		}

		/// <summary>
		/// Returns a tile matrix.
		/// </summary>
		/// <returns>The tiled matrix.</returns>
		protected override TileMatrix GetTileMatrix() {
			// The tile grid uses metres over the same extent that GetBoundCore reports.
			return new TileMatrix(maxBound, GeoUnit.Meter, TileWidth, TileHeight, osmScales);
		}
	}
}
