using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using System.Xml.Serialization;

namespace NorvoTix.MapKit.Utilities
{
    /// <summary>
    /// Provides the common helper.
    /// </summary>
    public static class GeoCommonHelper
    {
        /// <summary>
        /// Backing delegate for CaughtStatusException, kept private so only OnCaughtStatusException
        /// can raise it.
        /// </summary>
        static event EventHandler<CaughtStatusEventArgs> caughtStatusException;

        /// <summary>
        /// Happens when is going to be tho throw new exception.
        /// This event is useful while if the main thread should be raised an exception while the thread is reached.
        /// </summary>
        public static event System.EventHandler<CaughtStatusEventArgs> CaughtStatusException
        {
            add 
            {
                caughtStatusException += value;
            }
            remove
            {
                caughtStatusException -= value;
            }
        }

        static double dotsPerInch;

        /// <summary>
        /// Gets or sets the dots per inch used to calculate the scale of the map.
        /// We recommend that you should use 96.
        /// </summary>
        public static double DotsPerInch
        {
            get { return dotsPerInch; }
            set { dotsPerInch = value; }
        }

        static GeoCommonHelper()
        {
            // Every scale and resolution overload that takes no dpi argument reads this value, so
            // changing it shifts all of them together.
            DotsPerInch = 96;
        }

        /// <summary>
        /// Gets the angle in range (from 0 to 360).
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <returns>The angle in range.</returns>
        public static double GetAngleInRange(double angle)
        {
            // The C# remainder keeps the sign of the dividend, so -30 % 360 is -30 and adding 360
            // gives 330; the result is in [0, 360).
            double result = angle % 360.0;
            result = result < 0.0 ? result + 360.0 : result;
            return result;
        }

        /// <summary>
        /// Gets scale according to the bound of the world and the width of the screen.
        /// The scale is represent in the GeoUnit in the unit param.
        /// The unknown unit is not supported and an exception will be thrown.
        /// </summary>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="screenWidth">Width of the screen.</param>
        /// <param name="worldUnit">The unit of the world values.</param>
        /// <returns>Scale in the right GeoUnit.</returns>
        public static double GetScale(GeoBound worldBound, double screenWidth, GeoUnit worldUnit)
        {
            return GetScale(worldBound, screenWidth, worldUnit, DotsPerInch);
        }

        /// <summary>
        /// Gets scale according to the bound of the world, the width of the screen and the dots per inch.
        /// The scale is represent in the GeoUnit in the unit param.
        /// The unknown unit is not supported and an exception will be thrown.
        /// </summary>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="screenWidth">Width of the screen.</param>
        /// <param name="worldUnit">The unit of the world values.</param>
        /// <param name="dotsPerInch">The dots per inch.</param>
        /// <returns>Scale in the right GeoUnit.</returns>
        public static double GetScale(GeoBound worldBound, double screenWidth, GeoUnit worldUnit, double dotsPerInch)
        { 
            // Passing double.MaxValue as the height makes the vertical ratio effectively zero, so
            // only the width decides the scale in the Math.Max below.
            return GetScale(worldBound, new GeoSize(screenWidth, double.MaxValue), worldUnit, dotsPerInch);
        }

        /// <summary>
        /// Gets scale according to the bound of the world and the size of the screen.
        /// The scale is represent in the GeoUnit in the unit param.
        /// The unknown unit is not supported and an exception will be thrown.
        /// </summary>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="screenSize">Size of the screen.</param>
        /// <param name="worldUnit">The unit of the world values.</param>
        /// <returns>Scale in the right GeoUnit.</returns>
        public static double GetScale(GeoBound worldBound, GeoSize screenSize, GeoUnit worldUnit)
        { 
            return GetScale(worldBound, screenSize, worldUnit, DotsPerInch);
        }

        /// <summary>
        /// Gets scale according to the bound of the world, the size of the screen and the dots per inch.
        /// The scale is represent in the GeoUnit in the unit param.
        /// The unknown unit is not supported and an exception will be thrown.
        /// </summary>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="screenSize">Size of the screen.</param>
        /// <param name="worldUnit">The unit of the world values.</param>
        /// <param name="dotsPerInch">The dots per inch.</param>
        /// <returns>Scale in the right GeoUnit.</returns>
        public static double GetScale(GeoBound worldBound, GeoSize screenSize, GeoUnit worldUnit, double dotsPerInch)
        {
            ValidationHelper.CheckParamIsNotNull(worldBound, "worldBound");
            ValidationHelper.CheckNumberIsLargerThanZero(screenSize.Width, "ScreenWidth");
            ValidationHelper.CheckNumberIsLargerThanZero(screenSize.Height, "screenHeight");

            double inchesPerUnit = GetInchesPerUnit(worldUnit);
            double scale1 = worldBound.Width * inchesPerUnit * dotsPerInch / screenSize.Width;
            double scale2 = worldBound.Height * inchesPerUnit * dotsPerInch / screenSize.Height;
            // The larger of the two ratios wins so the whole bound fits on screen; for a 1000 by
            // 500 bound on a 100 by 100 screen in meters at 96 dpi, width gives 1000 * 39.3701 *
            // 96 / 100, about 37795, which beats height's half of that.
            return Math.Max(scale1, scale2);
        }

        /// <summary>
        /// Gets snapped number which is the index of zoom level.
        /// </summary>
        public static int GetSnappedScaleIndex(double worldScale, IEnumerable<double> zoomLevelScales)
        {
            List<double> scaleLevels = zoomLevelScales.ToList();

            // Any scale above the largest level snaps to the largest level's index rather than to
            // whichever level is merely closest.
            if (scaleLevels.Max() < worldScale)
            {
                return scaleLevels.IndexOf(scaleLevels.Max());
            }

            double difference = double.MaxValue;
            int currentIndex = -1;

            // Walking from the end with a strict greater-than means that when two levels are
            // equally distant, the one with the lower index is kept. An empty sequence already
            // fails at Max above.
            for (int i = scaleLevels.Count - 1; i >= 0; i--)
            {
                double scaleLevel = scaleLevels[i];
                double scaleDifference = Math.Abs(worldScale - scaleLevel);
                if (difference > scaleDifference)
                {
                    difference = scaleDifference;
                    currentIndex = i;
                }
            }
            return currentIndex;
        }

        /// <summary>
        /// Gets snapped scale which is the nearest and the largest scale from the world scale.
        /// </summary>
        public static double GetSnappedScale(double worldScale, IEnumerable<double> zoomLevelScales)
        {
            int currentIndex = GetSnappedScaleIndex(worldScale, zoomLevelScales);
            // The index from GetSnappedScaleIndex is never -1 for a non-empty list, so ElementAt
            // stays in range; the sequence is enumerated twice, so it must yield the same items
            // both times.
            return zoomLevelScales.ElementAt(currentIndex);
        }

        /// <summary>
        /// Gets the inches per unit.
        /// </summary>
        /// <param name="worldUnit">The unit of the world values.</param>
        public static double GetInchesPerUnit(GeoUnit worldUnit)
        {
            ValidationHelper.CheckGeoUnitIsValid(worldUnit, "worldUnit");

            double inchesPerUnit = double.NaN;
            switch (worldUnit)
            {
                case GeoUnit.Degree:
                    inchesPerUnit = 4.374754E+06;
                    break;
                case GeoUnit.Feet:
                    inchesPerUnit = 12;
                    break;
                case GeoUnit.Meter:
                // Meter and any other unit that passes validation share the meter value, so a new
                // unit needs its own case here.
                default:
                    inchesPerUnit = 39.3701;
                    break;
            }
            return inchesPerUnit;
        }

        /// <summary>
        /// The max bound.
        /// </summary>
        public static GeoBound GetMaxBound(GeoUnit worldUnit)
        {
            switch (worldUnit)
            {
                case GeoUnit.Degree: 
                    return new GeoBound(-180, -90, 180, 90);
                case GeoUnit.Meter:
                case GeoUnit.Feet:
                    // For projected units the bound is the 256 by 256 pixel view at the first
                    // scale level, centered on the default point.
                    return GeoBound.Create(new GeoPoint(), new ScaleLevels().First().Scale, worldUnit, 256, 256);
                default:
                    throw new NotSupportedException("Cannot calculate bound for unknown unit.");
            }
        }

        /// <summary>
        /// The world center after zooming.
        /// </summary>
        public static GeoPoint GetWorldCenterAfterZooming(GeoPoint worldCenter, double logicalScale, GeoPoint worldOrigin)
        {
            // Moves the center toward the origin by (1 - logicalScale) of the gap; with
            // logicalScale 1 the center does not move, with 0 it lands on the origin.
            return new GeoPoint(
                  worldCenter.X + (worldOrigin.X - worldCenter.X) * (1 - logicalScale),
                  worldCenter.Y + (worldOrigin.Y - worldCenter.Y) * (1 - logicalScale));
        }

        /// <summary>
        /// The zoom scale in.
        /// </summary>
        public static double ZoomScaleIn(this double scale, IEnumerable<double> scaleLevels)
        {
            int index = GetSnappedScaleIndex(scale, scaleLevels);
            // The index is clamped, so zooming in at the last level returns that same level rather
            // than running off the end.
            if (index < scaleLevels.Count() - 1) index++;
            return scaleLevels.Skip(index).First();
        }

        /// <summary>
        /// The zoom scale out.
        /// </summary>
        public static double ZoomScaleOut(this double scale, IEnumerable<double> scaleLevels)
        {
            int index = GetSnappedScaleIndex(scale, scaleLevels);
            // At index 0 zooming out stays on the first level.
            if (index > 0) index--;
            return scaleLevels.Skip(index).First();
        }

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

        /// <summary>
        /// The get bound.
        /// </summary>
        public static GeoBound GetBound(GeoPoint worldCenter, double worldScale, GeoUnit worldUnit, float screenWidth, float screenHeight)
        {
            double resolution = GeoConversion.ConvertToResolution(worldScale, worldUnit);
            // Half the screen in world units on each side of the center; world Y grows upward, so
            // top is center plus half height.
            double halfWidth = screenWidth * 0.5 * resolution;
            double halfHeight = screenHeight * 0.5 * resolution;
            double left = worldCenter.X - halfWidth;
            double right = worldCenter.X + halfWidth;
            double top = worldCenter.Y + halfHeight;
            double bottom = worldCenter.Y - halfHeight;

            return new GeoBound(left, bottom, right, top);
        }

        internal static void OnCaughtStatusException(CaughtStatusEventArgs e)
        {
            // Raised with a null sender because the helper is static; with no subscribers the
            // status is dropped.
            if (caughtStatusException != null) caughtStatusException.Invoke(null, e);
        }

    }
}
