// A local stand-in for the map tile services that the core's layers request, written for this project's tests and examples.
// Start: dotnet run --project stubs/TileServer -- --urls http://127.0.0.1:5901
// Requests are matched on path and query (keys and the SERVICE/REQUEST values ignore case); anything else is 404.
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using TileServer;

var builder = WebApplication.CreateBuilder(args);
// Only the start-up lines ("Now listening on: ...") and warnings; no line per request.
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
app.MapGet("/{**path}", (HttpRequest request) => Handle(request));
app.Run();

static IResult Handle(HttpRequest request)
{
	var path = request.Path.Value ?? "/";
	var query = request.Query;
	var service = query["SERVICE"].ToString();
	var operation = query["REQUEST"].ToString();
	// The server's own address as the request came in; documents point back at it.
	var self = $"{request.Scheme}://{request.Host}{request.PathBase}";
	Match match;

	if (Is(service, "WMS") && Is(operation, "GetCapabilities"))
	{
		return Xml(Documents.WmsCapabilities(self + path));
	}
	if (Is(service, "WMS") && Is(operation, "GetMap"))
	{
		var layers = query["LAYERS"].ToString();
		var crs = query.ContainsKey("CRS") ? query["CRS"].ToString() : query["SRS"].ToString();
		return Png(Images.Map(int.Parse(query["WIDTH"]), int.Parse(query["HEIGHT"]), Images.LayerColor(layers.Split(',')[0]),
			"LAYERS " + layers, "BBOX " + query["BBOX"], "CRS " + crs));
	}
	if (Is(service, "WMTS") && Is(operation, "GetCapabilities"))
	{
		return Xml(Documents.WmtsCapabilities(self + path));
	}
	if (path.EndsWith("/1.0.0/WMTSCapabilities.xml", StringComparison.OrdinalIgnoreCase))
	{
		return Xml(Documents.WmtsCapabilities(self + path.Substring(0, path.Length - "/1.0.0/WMTSCapabilities.xml".Length)));
	}
	if (Is(service, "WMTS") && Is(operation, "GetTile"))
	{
		return Tile(int.Parse(query["TILEMATRIX"]), int.Parse(query["TILECOL"]), int.Parse(query["TILEROW"]), "");
	}
	// WMTS RESTful: the ResourceURL template .../1.0.0/{layer}/{Style}/{TileMatrixSet}/{TileMatrix}/{TileRow}/{TileCol}.png,
	// and WmtsSource's own pattern without a ResourceURL, which ends in .../{TileRow}/{TileCol}/.png.
	if ((match = Regex.Match(path, @"1\.0\.0/[^/]+/[^/]+/[^/]+/(\d+)/(\d+)/(\d+)/?\.\w+$")).Success)
	{
		return Tile(Number(match, 1), Number(match, 3), Number(match, 2), "");
	}
	// Bing imagery metadata, /REST/v1/Imagery/Metadata/{type}, in XML (BingMapsSource asks with o=xml).
	if ((match = Regex.Match(path, @"^/REST/v1/Imagery/Metadata/([^/]+)$", RegexOptions.IgnoreCase)).Success)
	{
		var imageUrl = $"{self}/bing/{match.Groups[1].Value}/{{subdomain}}/{{quadkey}}.png?mkt={{culture}}";
		return Xml(Documents.BingMetadata(imageUrl, new[] { "t0", "t1", "t2", "t3" }));
	}
	// Bing tiles, from the metadata's ImageUrl: /bing/{type}/{subdomain}/{quadkey}.png
	if ((match = Regex.Match(path, @"^/bing/[^/]+/[^/]+/([0-3]*)\.png$", RegexOptions.IgnoreCase)).Success)
	{
		var quadKey = match.Groups[1].Value;
		int x = 0, y = 0;
		for (var i = 0; i < quadKey.Length; i++)
		{
			var bit = 1 << (quadKey.Length - 1 - i);
			x |= (quadKey[i] - '0') % 2 == 1 ? bit : 0;
			y |= (quadKey[i] - '0') >= 2 ? bit : 0;
		}
		return Tile(quadKey.Length, x, y, " q" + quadKey);
	}
	// Google static map: center=lat,lon&zoom=z&size=WxH&maptype=...
	if (path.Equals("/maps/api/staticmap", StringComparison.OrdinalIgnoreCase))
	{
		var size = query["size"].ToString().Split('x');
		return Png(Images.Map(int.Parse(size[0]), int.Parse(size[1]), Color.FromArgb(230, 120, 0),
			"center " + query["center"], "zoom " + query["zoom"], "maptype " + query["maptype"]));
	}
	// XYZ tiles with any prefix: OpenStreetMap /{z}/{x}/{y}.png, Stamen /{type}/{z}/{x}/{y}.png,
	// MapBox /v4/{id}/{z}/{x}/{y}.{format}, style paths .../{z}/{x}/{y} without an extension.
	if ((match = Regex.Match(path, @"/(\d+)/(\d+)/(\d+)(\.\w+)?$")).Success)
	{
		return Tile(Number(match, 1), Number(match, 2), Number(match, 3), "");
	}
	return Results.NotFound();
}

static bool Is(string value, string expected) => string.Equals(value, expected, StringComparison.OrdinalIgnoreCase);

static int Number(Match match, int group) => int.Parse(match.Groups[group].Value);

static IResult Tile(int z, int x, int y, string suffix) => Png(Images.Tile(z, x, y, $"{z}/{x}/{y}{suffix}"));

static IResult Png(byte[] png) => Results.Bytes(png, "image/png");

static IResult Xml(XDocument document)
{
	using var stream = new MemoryStream();
	document.Save(stream);
	return Results.Bytes(stream.ToArray(), "text/xml; charset=utf-8");
}
