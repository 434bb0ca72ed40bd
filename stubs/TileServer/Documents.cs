// A local stand-in for the map tile services that the core's layers request, written for this project's tests and examples.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TileServer
{
	/// <summary>
	/// Writes the WMS 1.3.0 and WMTS 1.0.0 capabilities documents and the Bing imagery metadata, with the element
	/// names the core's parsers read.
	/// </summary>
	internal static class Documents
	{
		private static readonly XNamespace wms = "http://www.opengis.net/wms";
		private static readonly XNamespace wmts = "http://www.opengis.net/wmts/1.0";
		private static readonly XNamespace ows = "http://www.opengis.net/ows/1.1";
		private static readonly XNamespace xlink = "http://www.w3.org/1999/xlink";
		private static readonly XNamespace bing = "http://schemas.microsoft.com/search/local/ws/rest/v1";

		// The WMS layers with their extents in degrees.
		private static readonly (string Name, string Title, double West, double South, double East, double North)[] wmsLayers =
		{
			("countries", "Countries", -180, -90, 180, 90),
			("roads", "Roads", -10, 35, 30, 60),
		};

		/// <param name="serviceUrl">The address the capabilities request came to, without its query.</param>
		public static XDocument WmsCapabilities(string serviceUrl)
		{
			XElement Resource() => new XElement(wms + "OnlineResource", new XAttribute(xlink + "type", "simple"), new XAttribute(xlink + "href", serviceUrl + "?"));
			XElement Operation(string name, string format) => new XElement(wms + name, new XElement(wms + "Format", format),
				new XElement(wms + "DCPType", new XElement(wms + "HTTP", new XElement(wms + "Get", Resource()))));

			return new XDocument(new XElement(wms + "WMS_Capabilities", new XAttribute("version", "1.3.0"), new XAttribute(XNamespace.Xmlns + "xlink", xlink),
				new XElement(wms + "Service", new XElement(wms + "Name", "WMS"), new XElement(wms + "Title", "TileServer WMS"), Resource()),
				new XElement(wms + "Capability",
					new XElement(wms + "Request", Operation("GetCapabilities", "text/xml"), Operation("GetMap", "image/png")),
					new XElement(wms + "Exception", new XElement(wms + "Format", "XML")),
					new XElement(wms + "Layer", new XElement(wms + "Title", "TileServer"), Extent(-180, -90, 180, 90),
						wmsLayers.Select(l => new XElement(wms + "Layer", new XAttribute("queryable", "0"),
							new XElement(wms + "Name", l.Name), new XElement(wms + "Title", l.Title), Extent(l.West, l.South, l.East, l.North)))))));
		}

		/// <param name="serviceUrl">The WMTS address: the KVP request's path, or the RESTful one before /1.0.0/.</param>
		public static XDocument WmtsCapabilities(string serviceUrl)
		{
			serviceUrl = serviceUrl.TrimEnd('/');
			XElement Operation(string name) => new XElement(ows + "Operation", new XAttribute("name", name),
				new XElement(ows + "DCP", new XElement(ows + "HTTP", new XElement(ows + "Get", new XAttribute(xlink + "href", serviceUrl + "?"),
					new XElement(ows + "Constraint", new XAttribute("name", "GetEncoding"), new XElement(ows + "AllowedValues", new XElement(ows + "Value", "KVP")))))));
			IEnumerable<XElement> Matrixes(int count) => Enumerable.Range(0, count).Select(z => new XElement(wmts + "TileMatrix", new XElement(ows + "Identifier", z),
				new XElement(wmts + "ScaleDenominator", 559082264.0287178 / (1 << z)),
				new XElement(wmts + "TopLeftCorner", "-20037508.3427892 20037508.3427892"),
				new XElement(wmts + "TileWidth", 256), new XElement(wmts + "TileHeight", 256),
				new XElement(wmts + "MatrixWidth", 1 << z), new XElement(wmts + "MatrixHeight", 1 << z)));

			// GoogleMapsCompatible: 256-pixel tiles on EPSG:3857, 2^z by 2^z tiles at level z, identified by the level number.
			// NorthEast: levels 0 and 1 of the same grid, with the same identifiers. The grid layer's limits for this set keep
			// only the north-east tile of level 1; they do not limit GoogleMapsCompatible.
			return new XDocument(new XElement(wmts + "Capabilities", new XAttribute("version", "1.0.0"),
				new XAttribute(XNamespace.Xmlns + "ows", ows), new XAttribute(XNamespace.Xmlns + "xlink", xlink),
				new XElement(ows + "ServiceIdentification", new XElement(ows + "Title", "TileServer WMTS"),
					new XElement(ows + "ServiceType", "OGC WMTS"), new XElement(ows + "ServiceTypeVersion", "1.0.0")),
				new XElement(ows + "OperationsMetadata", Operation("GetCapabilities"), Operation("GetTile")),
				new XElement(wmts + "Contents",
					new XElement(wmts + "Layer", new XElement(ows + "Title", "Grid"), new XElement(ows + "Identifier", "grid"),
						new XElement(ows + "WGS84BoundingBox", new XElement(ows + "LowerCorner", "-180 -85.0511287798"), new XElement(ows + "UpperCorner", "180 85.0511287798")),
						new XElement(wmts + "Style", new XAttribute("isDefault", "true"), new XElement(ows + "Identifier", "default")),
						new XElement(wmts + "Format", "image/png"),
						new XElement(wmts + "TileMatrixSetLink", new XElement(wmts + "TileMatrixSet", "GoogleMapsCompatible")),
						new XElement(wmts + "TileMatrixSetLink", new XElement(wmts + "TileMatrixSet", "NorthEast"), new XElement(wmts + "TileMatrixSetLimits",
							new XElement(wmts + "TileMatrixLimits", new XElement(wmts + "TileMatrix", 1), new XElement(wmts + "MinTileRow", 0),
								new XElement(wmts + "MaxTileRow", 0), new XElement(wmts + "MinTileCol", 1), new XElement(wmts + "MaxTileCol", 1)))),
						new XElement(wmts + "ResourceURL", new XAttribute("format", "image/png"), new XAttribute("resourceType", "tile"),
							new XAttribute("template", serviceUrl + "/1.0.0/grid/{Style}/{TileMatrixSet}/{TileMatrix}/{TileRow}/{TileCol}.png"))),
					new XElement(wmts + "TileMatrixSet", new XElement(ows + "Identifier", "GoogleMapsCompatible"),
						new XElement(ows + "SupportedCRS", "urn:ogc:def:crs:EPSG:6.18.3:3857"),
						new XElement(wmts + "WellKnownScaleSet", "urn:ogc:def:wkss:OGC:1.0:GoogleMapsCompatible"), Matrixes(19)),
					new XElement(wmts + "TileMatrixSet", new XElement(ows + "Identifier", "NorthEast"),
						new XElement(ows + "SupportedCRS", "urn:ogc:def:crs:EPSG:6.18.3:3857"), Matrixes(2))),
				new XElement(wmts + "ServiceMetadataURL", new XAttribute(xlink + "href", serviceUrl + "/1.0.0/WMTSCapabilities.xml"))));
		}

		public static XDocument BingMetadata(string imageUrl, string[] subdomains)
		{
			return new XDocument(new XElement(bing + "Response", new XElement(bing + "StatusCode", 200),
				new XElement(bing + "ResourceSets", new XElement(bing + "ResourceSet", new XElement(bing + "EstimatedTotal", 1),
					new XElement(bing + "Resources", new XElement(bing + "ImageryMetadata",
						new XElement(bing + "ImageUrl", imageUrl),
						new XElement(bing + "ImageUrlSubdomains", subdomains.Select(s => new XElement(bing + "string", s))),
						new XElement(bing + "ImageWidth", 256), new XElement(bing + "ImageHeight", 256),
						new XElement(bing + "ZoomMin", 1), new XElement(bing + "ZoomMax", 21)))))));
		}

		// CRS list and extent of a WMS layer. As WMS 1.3.0 says, the EPSG:4326 box lists latitude first (minx is the south edge).
		private static object[] Extent(double west, double south, double east, double north)
		{
			return new object[]
			{
				new XElement(wms + "CRS", "EPSG:4326"), new XElement(wms + "CRS", "EPSG:3857"),
				new XElement(wms + "EX_GeographicBoundingBox", new XElement(wms + "westBoundLongitude", west), new XElement(wms + "eastBoundLongitude", east),
					new XElement(wms + "southBoundLatitude", south), new XElement(wms + "northBoundLatitude", north)),
				Box("EPSG:4326", south, west, north, east),
				Box("EPSG:3857", MercatorX(west), MercatorY(south), MercatorX(east), MercatorY(north)),
			};
		}

		private static XElement Box(string crs, double minX, double minY, double maxX, double maxY)
		{
			return new XElement(wms + "BoundingBox", new XAttribute("CRS", crs),
				new XAttribute("minx", minX), new XAttribute("miny", minY), new XAttribute("maxx", maxX), new XAttribute("maxy", maxY));
		}

		private static double MercatorX(double longitude) => longitude * Math.PI / 180 * 6378137;

		private static double MercatorY(double latitude) => Math.Log(Math.Tan(Math.PI / 4 + Math.Clamp(latitude, -85.0511287798, 85.0511287798) * Math.PI / 360)) * 6378137;
	}
}
