using System.Collections.Generic;
using System.IO;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Utilities
{
    public static partial class GeoCommonHelper
    {
        /// <summary>
        /// The save styles to.
        /// </summary>
        public static void SaveStylesTo(IEnumerable<Style> styles, string filePath, string title)
        {
            // The parent folder is created first because FileMode.Create does not create missing
            // directories.
            string fileDirectory = new FileInfo(filePath).Directory.FullName;
            if (!Directory.Exists(fileDirectory))
            {
                Directory.CreateDirectory(fileDirectory);
            }
            using (FileStream fileStream = File.Open(filePath, FileMode.Create))
            {
                SaveStylesTo(styles, fileStream, title);
            }
        }

        /// <summary>
        /// The save styles to.
        /// </summary>
        public static void SaveStylesTo(IEnumerable<Style> styles, Stream stream, string title)
        {
            int top = 60;
            int left = 85;
            GeoSize size = new GeoSize(50, 50);
            int width = 1200;
            int height = 600;

            GeoImage geoImage = new GeoImage(width, height);
            // The bound and unit here only set up the renderer; all drawing below is in pixel
            // coordinates on the 1200 by 600 image.
            Renderer renderer = Renderer.Open(geoImage, new GeoBound(0, 0, 10, 10), GeoUnit.Degree);
            renderer.Clear(GeoColors.White);

            ScreenCoordinateF coordinate = new ScreenCoordinateF(0, 0);
            GeoFont geoFont;
            if(!string.IsNullOrEmpty(title))
            {
                geoFont = new GeoFont();
                geoFont.FontSize = 24;
                geoFont.FontStyles = GeoFontStyles.Bold;
                ScreenBoundF textBound = renderer.MeasureText(title, geoFont);
                // The title is centered horizontally; DrawText is given the center of the measured
                // text, hence the half width and half height added.
                coordinate = new ScreenCoordinateF((width - textBound.Width) / 2, top);
                renderer.DrawText(new ScreenCoordinateF[] { new ScreenCoordinateF(coordinate.X + textBound.Width / 2, coordinate.Y + textBound.Height / 2) }, title, null, GeoBrushes.Black, geoFont, 0);
                // Thumbnails then start at the left margin one top margin below the title; without
                // a title they start at 0,0.
                coordinate.X = left;
                coordinate.Y = coordinate.Y + textBound.Height + top;
            }

            geoFont = new GeoFont();
            geoFont.FontSize = 10;
            foreach (Style style in styles)
            {
                GeoImage thumbnailImage = style.GetThumbnail(size);
                renderer.DrawImage(thumbnailImage, coordinate);

                // Each label is centered under its thumbnail, 10 pixels below it.
                renderer.DrawText(new ScreenCoordinateF[] { new ScreenCoordinateF(coordinate.X + (float)size.Width / 2, coordinate.Y + (float)size.Height + 10 + geoFont.FontSize / 2f) }, style.Name, null, GeoBrushes.Black, geoFont, 0);

                coordinate.X = coordinate.X + left + (float)size.Width;
                // Wraps to a new row when the next 50 pixel thumbnail plus margin would pass the
                // 1200 pixel width; rows step by 60 + 50 = 110 pixels, and nothing stops rows from
                // running past the 600 pixel height.
                if (coordinate.X + size.Width + left > width)
                {
                    coordinate.X = left;
                    coordinate.Y += top + (float)size.Height;
                }
            }
            geoImage.Save(stream);
        }
    }
}
