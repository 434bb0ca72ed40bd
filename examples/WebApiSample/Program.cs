/*
 * Hosts MapController with ASP.NET Core. The shapefile path goes into configuration under
 * "Shapefile", where the controller's constructor reads it. A single MapModelManager is registered
 * as a singleton, so every request shares the same pool of models.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.WebApi;

// Serves the tiles and features of one shapefile on http://127.0.0.1:5080: the path given as the
// first argument, or a small shapefile of three regions written here through the core.
string shapefile = args.Length > 0 ? args[0] : WriteRegions(Directory.CreateTempSubdirectory("WebApiSample").FullName);

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Services.AddControllers();
// The key must be set before Build, so that the configuration the controllers receive holds it.
builder.Configuration["Shapefile"] = shapefile;
builder.Services.AddSingleton(new MapModelManager());
var app = builder.Build();
app.MapControllers();
app.Run();

static string WriteRegions(string folder)
{
    string path = Path.Combine(folder, "regions.shp");
    // This is a polygon shapefile with one 20-character NAME column. ApplyEditing writes the added
    // features before Close.
    var source = ShapefileSource.Create(path, ShapefileType.Polygon, new[] { new DbfColumn("NAME", DbfColumnType.Character, 20, 0) });
    source.AddFeatures(new[]
    {
        Region("POLYGON((10 10, 50 10, 50 50, 10 50, 10 10))", "north"),
        Region("POLYGON((-120 -40, -60 -40, -60 20, -120 20, -120 -40))", "west"),
        Region("POLYGON((100 -60, 160 -60, 130 -10, 100 -60))", "south"),
    });
    source.ApplyEditing();
    source.Close();
    Console.WriteLine("Wrote " + path);
    return path;
}

// Parses a polygon from WKT. The ring closes by repeating its first point.
static Feature Region(string wkt, string name)
{
    return new Feature(new GeoPolygon(wkt), null, new Dictionary<string, string> { { "NAME", name } });
}
