/*
 * Attaches each style from a CssDocument to a feature layer backed by a shapefile found under a
 * folder. The overlay and layer group extension methods both hand their layer collection to Load.
 * The style name picks the layer, reusing an existing feature layer of that name or adding a new
 * ShapefileLayer.
 */
namespace NorvoTix.MapKit.Symbologies
{
    using System;
    using System.Linq;
    using NorvoTix.MapKit.Layers;
    using NorvoTix.MapKit.Utilities;

    public static class LayerOverlayEx
    {
        public static void LoadStyledLayers(this Controls.ILayerOverlay layerOverlay,
            string folderPath, CssDocument cssDoc)
        {
            Load(layerOverlay.Layers, folderPath, cssDoc);
        }

        public static void LoadStyledLayers(this LayerGroup layerGroup,
           string folderPath, CssDocument cssDoc)
        {
            Load(layerGroup.Layers, folderPath, cssDoc);
        }

        private static void Load(NorvoTix.MapKit.Shared.KeyedCollection<Layers.Layer> layers,
            string folderPath,
            CssDocument cssDoc)
        {
            // Shapefiles are searched in all subfolders; every existing feature layer loses its
            // styles before any are added.
            var files = System.IO.Directory.GetFiles(folderPath, "*.shp", System.IO.SearchOption.AllDirectories);
            layers.OfType<FeatureLayer>().ForEach(l => l.Styles.Clear());

            foreach (GeneralStyle style in cssDoc.Styles)
            {
                string layerName = style.Name;
                string styleName = style.Name;
                // A double dash splits layer from style: "roads--major" targets layer "roads" and
                // renames the style to "roads-major".
                if (layerName.Contains("--"))
                {
                    styleName = layerName.Replace("--", "-");
                    layerName = layerName.Substring(0, layerName.IndexOf("--"));
                    style.Name = styleName;
                }

                // The first file whose name without extension matches, ignoring case, is used; if
                // none matches, the style is dropped.
                var path = files.FirstOrDefault(s => System.IO.Path.GetFileNameWithoutExtension(s).Equals(layerName, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(path))
                {
                    FeatureLayer layer = layers.OfType<FeatureLayer>().FirstOrDefault(l => l.Name.Equals(layerName, StringComparison.OrdinalIgnoreCase));
                    if (layer == null)
                    {
                        layer = new ShapefileLayer(path);
                        layers.Add(layer);
                    }
                    layer.Styles.Add(style);
                }
            }
        }
    }
}
