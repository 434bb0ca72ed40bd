using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Utilities
{
    /// <summary>
    /// GeoCommonHelper
    ///     1. Helps calculating world bound, screen size, scale with various combinations.
    /// </summary>
    public static class GeoCommonHelper
    {

        #region Public Events

        /// <summary>
        /// Raised through OnCaughtStatusException with a null sender, because the class is static
        /// and has no instance to pass.
        /// </summary>
        public static event EventHandler<CaughtStatusEventArgs> CaughtStatusException;
        #endregion Public Events


        #region Public Properties

        /// <summary>
        /// Every overload without an explicit DPI reads this value, so changing it shifts all
        /// default scale and resolution results.
        /// </summary>
        public static double DotsPerInch { get; set; }
        #endregion Public Properties


        #region Constructors

        static GeoCommonHelper()
        {
            // 96 DPI is the starting value until a caller assigns another.
            DotsPerInch = 96.0;
        }
        #endregion Constructors


        #region Public Methods

        /// <summary>
        /// Get range of angle between 0~360.
        /// </summary>
        public static double GetAngleInRange(double angle)
        {
            // In C# the % operator keeps the sign of the dividend, so -30 % 360 gives -30, not
            // 330.
            double result = angle % 360;
            // Shifts negative remainders into [0, 360). For example, -30 becomes 330 and 720
            // becomes 0.
            result = result < 0 ? result + 360 : result;
            return result;
        }


        /// <summary>
        /// Get scale based on given world bound, screen width and world unit with default DPI.
        /// </summary>
        /// <param name="worldBound">World bound.</param>
        /// <param name="screenWidth">Screen width.</param>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>Scale of world bound and screen size.</returns>
        public static double GetScale(GeoBound worldBound, double screenWidth, GeoUnit worldUnit)
        {
            return GetScale(worldBound, screenWidth, worldUnit, DotsPerInch);
        }

        /// <summary>
        /// Get scale based on given world bound, screen width and world unit with specified DPI.
        /// </summary>
        /// <param name="worldBound">World bound.</param>
        /// <param name="screenWidth">Screen width.</param>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>Scale of world bound and screen size.</returns>
        public static double GetScale(GeoBound worldBound, double screenWidth, GeoUnit worldUnit, double dotsPerInch)
        {
            // Height is set to double.MaxValue so the height ratio comes out near zero and only
            // the width decides the scale.
            return GetScale(worldBound, new GeoSize(screenWidth, double.MaxValue), worldUnit, dotsPerInch);
        }

        /// <summary>
        /// Get scale based on given world bound, screen size and world unit with default DPI.
        /// </summary>
        /// <param name="worldBound">World bound.</param>
        /// <param name="screenSize">Screen size.</param>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>Scale of world bound and screen size.</returns>
        public static double GetScale(GeoBound worldBound, GeoSize screenSize, GeoUnit worldUnit)
        {
            return GetScale(worldBound, screenSize, worldUnit, DotsPerInch);
        }

        /// <summary>
        /// Get scale based on given world bound, screen size and world unit.
        /// </summary>
        /// <param name="worldBound">World bound.</param>
        /// <param name="screenSize">Screen size.</param>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>Scale of world bound and screen size.</returns>
        public static double GetScale(GeoBound worldBound, GeoSize screenSize, GeoUnit worldUnit, double dotsPerInch)
        {
            ValidationHelper.CheckObjectIsNotNull(worldBound, "worldBound");
            ValidationHelper.CheckValueIsGreaterThanZero(screenSize.Width, "ScreenWidth");
            ValidationHelper.CheckValueIsGreaterThanZero(screenSize.Height, "screenHeight");

            // An undefined unit fails validation inside GetInchesPerUnit before any arithmetic
            // runs.
            double worldInchesPerUnit = GetInchesPerUnit(worldUnit);

            // Compute dimension size of screen in world unit.
            double scaleWidth = worldBound.Width * worldInchesPerUnit * dotsPerInch / screenSize.Width;
            // Scale is world inches per screen inch. For example, 1000 m across 800 px at 96 DPI
            // gives 1000 * 39.3701 * 96 / 800 ≈ 4724.4.
            double scaleHeight = worldBound.Height * worldInchesPerUnit * dotsPerInch / screenSize.Height;

            // Taking the larger ratio makes the whole bound fit on screen in both directions.
            return Math.Max(scaleWidth, scaleHeight);
        }

        /// <summary>
        /// Returns the index of the scale closest to worldScale. An empty sequence makes Max throw
        /// InvalidOperationException.
        /// </summary>
        public static int GetSnappedScaleIndex(double worldScale, IEnumerable<double> zoomLevelScales)
        {
            List<double> zoomLevelScaleList = zoomLevelScales.ToList();
            // A scale above every level snaps to the first occurrence of the largest level,
            // without running the distance search.
            if (zoomLevelScaleList.Max() < worldScale)
                return zoomLevelScaleList.IndexOf(zoomLevelScaleList.Max());
            double minDiff = double.MaxValue;
            int minDiffIndex = -1;
            // The search runs from the end and uses a strict comparison, so on equal distance the
            // lower index wins.
            for (var i = zoomLevelScaleList.Count - 1; i >= 0; i--)
            {
                double s = zoomLevelScaleList[i];
                double diff = Math.Abs(worldScale - s);
                if (minDiff > diff)
                {
                    minDiff = diff;
                    minDiffIndex = i;
                }
            }

            return minDiffIndex;
        }

        public static double GetSnappedScale(double worldScale, IEnumerable<double> zoomLevelScales)
        {
            int minDiffIndex = GetSnappedScaleIndex(worldScale, zoomLevelScales);
            // zoomLevelScales is enumerated again here, so the sequence must give the same order
            // on every pass.
            double result = zoomLevelScales.ElementAt(minDiffIndex);

            return result;
        }

        /// <summary>
        /// Return length on each unit based on inches, default dots per resolution is 96.
        /// </summary>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>Length on each unit based on inches.</returns>
        public static double GetInchesPerUnit(GeoUnit worldUnit)
        {
            // Undefined enum values throw here, so the default branch below is reached only by
            // defined units not listed in the switch.
            ValidationHelper.CheckEnumIsDefined(worldUnit, "worldUnit");

            double result = double.NaN;
            switch (worldUnit)
            {
                case GeoUnit.Degree:
                    result = 4374754;
                    break;
                case GeoUnit.Meter:
                // Any other defined unit is treated as meters, at 39.3701 inches per meter.
                default:
                    result = 39.3701;
                    break;
                case GeoUnit.Feet:
                    result = 12;
                    break;
            }

            return result;
        }


        /// <summary>
        /// Degrees get the full longitude and latitude range. Meters and feet derive their bound
        /// from the first scale level on a 256 x 256 pixel view centred on the origin.
        /// </summary>
        public static GeoBound GetMaxBound(GeoUnit worldUnit)
        {
            if (worldUnit == GeoUnit.Degree)
            {
                return new GeoBound(-180, -90, 180, 90);
            }

            if (worldUnit == GeoUnit.Meter || worldUnit == GeoUnit.Feet)
            {
                return GeoBound.Create(new GeoPoint(), new ScaleLevels().First().Scale, worldUnit, 256, 256);
            }

            // Any other unit has no known bound.
            throw new NotSupportedException("Cannot calculate bound for unknown unit.");
        }

        /// <summary>
        /// Get the world center after zooming in or out
        /// </summary>
        /// <param name="worldCenter">Original world center.</param>
        /// <param name="logicalScale">Scale factor after zooming in or out </param>
        /// <param name="worldOrigin">World origin</param>
        /// <returns>Computed world center after zooming in or out</returns>
        public static GeoPoint GetWorldCenterAfterZooming(GeoPoint worldCenter, double logicalScale, GeoPoint worldOrigin)
        {
            // Moves the centre toward worldOrigin by (1 - logicalScale) of the gap, so the origin
            // keeps its place. For example, centre 0, origin 10 and logicalScale 0.5 give 5.
            GeoPoint computedWorldCenter = new GeoPoint(
                worldCenter.X + (worldOrigin.X - worldCenter.X) * (1 - logicalScale),
                worldCenter.Y + (worldOrigin.Y - worldCenter.Y) * (1 - logicalScale));
            return computedWorldCenter;
        }

        /// <summary>
        /// Get the scale after zooming in.
        /// </summary>
        /// <param name="scale">Scale.</param>
        /// <param name="scaleLevels">The snapped scale levels.</param>
        /// <returns>The scale after zooming in.</returns>
        public static double ZoomScaleIn(double scale, IEnumerable<double> scaleLevels)
        {
            int index = GetSnappedScaleIndex(scale, scaleLevels);
            // Steps to the next entry in list order and stops at the last one, so zooming in at
            // the final level returns that level again.
            if (index < scaleLevels.Count() - 1)
                index++;
            
            // The scale levels are enumerated several times, so they must be stable across passes.
            return scaleLevels.Skip(index).First();
        }

        /// <summary>
        /// Get the scale after zooming out.
        /// </summary>
        /// <param name="scale">Scale.</param>
        /// <param name="scaleLevels">The snapped scale levels.</param>
        /// <returns>The scale after zooming out.</returns>
        public static double ZoomScaleOut(double scale, IEnumerable<double> scaleLevels)
        {
            int index = GetSnappedScaleIndex(scale, scaleLevels);
            // Stops at index 0, so zooming out at the first level returns that level.
            if (index > 0)
                index--;

            return scaleLevels.Skip(index).First();
        }

        /// <summary>
        /// Save the thumbnail of the styles to the local directory.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="styles">The styles to be saved.</param>
        /// <param name="title">The title of this style file. Set as null for no title.</param>
        public static void SaveStylesTo(IEnumerable<Style> styles, string filePath, string title)
        {
            // The folder is created first because FileMode.Create makes the file but not a missing
            // directory.
            string directory = new FileInfo(filePath).Directory.FullName;
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // FileMode.Create truncates an existing file. The using block closes the stream even
            // if rendering throws.
            using (var fs = File.Open(filePath, FileMode.Create))
            {
                GeoCommonHelper.SaveStylesTo(styles, fs, title);
            }
        }

        public static void SaveStylesTo(IEnumerable<Style> styles, Stream stream, string title)
        {
            // Margin is the vertical gap, and padding is the horizontal gap and the left edge of
            // each row.
            const int margin = 60;
            const int padding = 85;
            GeoSize thumbnailSize = new GeoSize(50, 50);

            const int imageWidth = 1200;
            // Integer division gives a 1200 x 600 sheet.
            const int imageHeight = imageWidth / 2;
            GeoImage image = new GeoImage(imageWidth, imageHeight);

            // The bound and unit here only set up the renderer. All drawing below uses screen
            // coordinates.
            Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, 10, 10), GeoUnit.Degree);
            renderer.Clear(GeoColors.White);

            ScreenCoordinateF topLeftStyleSymbol = new ScreenCoordinateF(0, 0);

            if (!string.IsNullOrEmpty(title))
            {
                GeoFont titleStyle = new GeoFont()
                {
                    FontSize = 24,
                    FontStyles = GeoFontStyles.Bold
                };
                ScreenBoundF titleBound = renderer.MeasureText(title, titleStyle);
                // Centres the title horizontally, one margin below the top edge.
                topLeftStyleSymbol = new ScreenCoordinateF((imageWidth - titleBound.Width) / 2, margin);
                // DrawText is given the centre point of the measured title box.
                renderer.DrawText(new[]
                {
                    new ScreenCoordinateF(topLeftStyleSymbol.X + titleBound.Width / 2,
                        topLeftStyleSymbol.Y + titleBound.Height / 2),
                }, title, null, GeoBrushes.Black, titleStyle, 0f);

                // The symbol grid starts at the left padding, one margin below the title. With no
                // title it starts at (0, 0).
                topLeftStyleSymbol.X = padding;
                topLeftStyleSymbol.Y += titleBound.Height + margin;
            }

            GeoFont labelStyle = new GeoFont()
            {
                FontSize = 10
            };

            foreach (Style style in styles)
            {
                // The label is centred under each thumbnail, 10 px below it.
                GeoImage styleThumbnail = style.GetThumbnail(thumbnailSize);
                renderer.DrawImage(styleThumbnail, topLeftStyleSymbol);
                renderer.DrawText(new[]
                {
                    new ScreenCoordinateF(topLeftStyleSymbol.X + (float)thumbnailSize.Width / 2,
                        topLeftStyleSymbol.Y + (float)thumbnailSize.Height + 10 + labelStyle.FontSize / 2f),
                }, style.Name, null, GeoBrushes.Black, labelStyle, 0f);

                // Each cell is padding plus thumbnail width, so 135 px per step.
                topLeftStyleSymbol.X += padding + (float)thumbnailSize.Width;
                // Wraps to a new row when the next thumbnail and its padding would pass the right
                // edge. Nothing stops rows from running past the bottom of the 600 px sheet.
                if (topLeftStyleSymbol.X + thumbnailSize.Width + padding > imageWidth)
                {
                    topLeftStyleSymbol.X = padding;
                    topLeftStyleSymbol.Y += margin + (float)thumbnailSize.Height;
                }
            }

            // Writes to the caller's stream without closing it.
            image.Save(stream);
        }

        public static GeoBound GetBound(GeoPoint worldCenter, double worldScale, GeoUnit worldUnit, float screenWidth, float screenHeight)
        {
            // For example, a meter scale of about 3779.53 at 96 DPI gives a resolution of about 1
            // m per pixel, so an 800 x 600 view centred on (0, 0) spans (-400, -300) to (400,
            // 300).
            double resolution = GeoConversion.ConvertToResolution(worldScale, worldUnit);
            double halfWidth = screenWidth * 0.5 * resolution;
            double halfheight = screenHeight * 0.5 * resolution;
            double minx = worldCenter.X - halfWidth;
            double maxx = worldCenter.X + halfWidth;
            double maxy = worldCenter.Y + halfheight;
            double miny = worldCenter.Y - halfheight;
            return new GeoBound(minx, miny, maxx, maxy);
        }

        #endregion Public Methods

        #region Internal Methods
       
        internal static void OnCaughtStatusException(CaughtStatusEventArgs e)
        {
            // The ?. operator skips the call when no handler is attached.
            GeoCommonHelper.CaughtStatusException?.Invoke(null, e);
        }
        #endregion Internal Methods
    }
}
