/*
 * Attaches CSS-defined styles to shapefile layers found under a folder. Both public extensions
 * pass their layer collection to one private routine. It clears the styles of every feature layer
 * already present, then matches each style name to a shapefile name. The style goes to the
 * existing layer of that name, or to a new shapefile layer.
 */
using System;
using System.IO;
using System.Linq;
using Path = System.IO.Path;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Symbologies
{
    public static class LayerOverlayEx
    {
        public static void LoadStyledLayers(this ILayerOverlay layerOverlay, string folderPath, CssDocument cssDoc)
        {
            LoadStyledLayers(layerOverlay.Layers, folderPath, cssDoc);
        }

        public static void LoadStyledLayers(this LayerGroup layerGroup, string folderPath, CssDocument cssDoc)
        {
            LoadStyledLayers(layerGroup.Layers, folderPath, cssDoc);
        }

        private static void LoadStyledLayers(KeyedCollection<Layer> layers, string folderPath, CssDocument cssDoc)
        {
            // Searches subfolders too; when two files share a name, the first one in the returned
            // array is used.
            string[] shapefiles = Directory.GetFiles(folderPath, "*.shp", SearchOption.AllDirectories);
            // Only the styles are cleared; layers already in the collection stay and are reused
            // below.
            layers.OfType<FeatureLayer>().ForEach(l => l.Styles.Clear());
            // Each entry is cast to GeneralStyle, so any other style type throws
            // InvalidCastException.
            foreach (GeneralStyle style in cssDoc.Styles)
            {
                string layerName = style.Name;
                string styleName = style.Name;
                // A double dash separates layer from style: "roads--major" targets layer "roads",
                // and the style in the document itself is renamed "roads-major".
                if (layerName.Contains("--"))
                {
                    styleName = style.Name.Replace("--", "-");
                    layerName = layerName.Substring(0, layerName.IndexOf("--"));
                    style.Name = styleName;
                }

                // The match ignores case and extension; a style with no matching shapefile is
                // dropped even when a layer of that name exists.
                string shapefile = shapefiles.FirstOrDefault(s => Path.GetFileNameWithoutExtension(s).Equals(layerName, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(shapefile))
                {
                    FeatureLayer layer = layers.OfType<FeatureLayer>().FirstOrDefault(l => l.Name.Equals(layerName, StringComparison.OrdinalIgnoreCase));
                    if (layer == null)
                    {
                        layer = new ShapefileLayer(shapefile);
                        layers.Add(layer);
                    }
                    layer.Styles.Add(style);
                }
            }
        }
    }
}
