using System;
using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Utilities
{
    /// <summary>
    /// GeoConversion
    ///     1. Helps converting world scale to resolution, and vice versa.
    ///     2. Helps converting from world coordinate to screen coordinate, and vice versa.
    ///     3. Helps converting between different length and area unit.
    /// </summary>
    public static class GeoConversion
    {
        /// <summary>
        /// Computed once in the static constructor and shared by ToRadian and ToDegree.
        /// </summary>
        internal static readonly double DegreeToRadianRate;     // Rate from degree to radian.
        internal static readonly double RadianToDegreeRate;     // Rate from radian to degree.
        static GeoConversion()
        {
            DegreeToRadianRate = Math.PI / 180.0;
            RadianToDegreeRate = 180 / Math.PI;
        }


        #region Internal Methods

        /// <summary>
        /// Convert degree to radian.
        /// </summary>
        /// <param name="degree">Degree.</param>
        /// <returns>Radian.</returns>
        internal static double ToRadian(double degree)
        {
            return degree * GeoConversion.DegreeToRadianRate;
        }


        /// <summary>
        /// Convert radian to degree.
        /// </summary>
        /// <param name="radian">Radian.</param>
        /// <returns>Degree.</returns>
        internal static double ToDegree(double radian)
        {
            return radian * GeoConversion.RadianToDegreeRate;
        }
        #endregion Internal Methods


        #region Public Methods

        /// <summary>
        /// Calculate the resolution based on the given world bound, screen width and screen height.
        /// </summary>
        /// <param name="worldBound">World bound.</param>
        /// <param name="screenWidth">Screen width.</param>
        /// <param name="screenHeight">Screen height.</param>
        /// <returns>Resolution.</returns>
        public static double GetResolution(GeoBound worldBound, double screenWidth, double screenHeight)
        {
            // Uses the coarser of the two axis resolutions, so the whole bound fits the screen. A
            // zero screen size gives infinity, not an exception.
            return Math.Max(worldBound.Width / screenWidth, worldBound.Height / screenHeight);
        }

        /// <summary>
        /// Convert world scale to resolution with default DPI.
        /// </summary>
        /// <param name="scale">World scale.</param>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>World resolution.</returns>
        public static double ConvertToResolution(double scale, GeoUnit worldUnit)
        {
            return ConvertToResolution(scale, worldUnit, GeoCommonHelper.DotsPerInch);
        }

        /// <summary>
        /// Convert world scale to resolution.
        /// </summary>
        /// <param name="scale">World scale.</param>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>World resolution.</returns>
        public static double ConvertToResolution(double scale, GeoUnit worldUnit, double dotsPerInch)
        {
            // Resolution is world units per pixel, the inverse of ConvertToScale. For example,
            // scale 4724.4 in meters at 96 DPI gives 4724.4 / (39.3701 * 96) ≈ 1.25.
            return scale / (GeoCommonHelper.GetInchesPerUnit(worldUnit) * dotsPerInch);
        }

        /// <summary>
        /// Convert world resolution to scale.
        /// </summary>
        /// <param name="resolution">World resolution.</param>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>World scale.</returns>
        public static double ConvertToScale(double resolution, GeoUnit worldUnit)
        {
            return ConvertToScale(resolution, worldUnit, GeoCommonHelper.DotsPerInch);
        }

        /// <summary>
        /// Convert world resolution to scale.
        /// </summary>
        /// <param name="resolution">World resolution.</param>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>World scale.</returns>
        public static double ConvertToScale(double resolution, GeoUnit worldUnit, double dotsPerInch)
        {
            return resolution * GeoCommonHelper.GetInchesPerUnit(worldUnit) * dotsPerInch;
        }

        /// <summary>
        /// Calculate the scale based on the given world bound, screen size and world unit with default DPI.
        /// </summary>
        /// <param name="worldBound">World bound.</param>
        /// <param name="screenWidth">Screen width.</param>
        /// <param name="screenHeight">Screen height.</param>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>World scale.</returns>
        public static double ConvertToScale(GeoBound worldBound, double screenWidth, double screenHeight, GeoUnit worldUnit)
        {
            // Uses a literal 96 regardless of GeoCommonHelper.DotsPerInch, unlike the other
            // overloads without a DPI.
            return ConvertToScale(worldBound, screenWidth, screenHeight, worldUnit, 96);
        }

        /// <summary>
        /// Calculate the scale based on the given world bound, screen size and world unit.
        /// </summary>
        /// <param name="worldBound">World bound.</param>
        /// <param name="screenWidth">Screen width.</param>
        /// <param name="screenHeight">Screen height.</param>
        /// <param name="worldUnit">World unit.</param>
        /// <returns>World scale.</returns>
        public static double ConvertToScale(GeoBound worldBound, double screenWidth, double screenHeight, GeoUnit worldUnit, double dotsPerInch)
        {
            double resolution = GetResolution(worldBound, screenWidth, screenHeight);

            return ConvertToScale(resolution, worldUnit, dotsPerInch);
        }

        /// <summary>
        /// Get the converted world coordinate from the given screen coordinate.
        /// </summary>
        /// <param name="screenCoordinate">Screen coordinate.</param>
        /// <param name="worldBound">World bound.</param>
        /// <param name="screenWidth">Screen width.</param>
        /// <param name="screenHeight">Screen height.</param>
        /// <returns>World coordinate.</returns>
        public static GeoCoordinate ConvertToWorldCoordinate(ScreenCoordinateF screenCoordinate, GeoBound worldBound, double screenWidth, double screenHeight)
        {
            // Each axis keeps its own resolution here, so a bound whose aspect ratio differs from
            // the screen's is stretched rather than letterboxed.
            double resolutionX = worldBound.Width / screenWidth;
            double resolutionY = worldBound.Height / screenHeight;

            return ConvertToWorldCoordinate(screenCoordinate.X, screenCoordinate.Y, worldBound, resolutionX, resolutionY);
        }

        /// <summary>
        /// Get the converted world coordinate from the given screen coordinate.
        /// </summary>
        /// <param name="screenCoordinateX">Screen coordinate x.</param>
        /// <param name="screenCoordinateY">Screen coordinate y.</param>
        /// <param name="worldBound">World bound.</param>
        /// <param name="resolutionX">Horizontal resolution.</param>
        /// <param name="resolutionY">Vertical resolution.</param>
        /// <returns>World coordinate.</returns>
        public static GeoCoordinate ConvertToWorldCoordinate(float screenCoordinateX, float screenCoordinateY, GeoBound worldBound, double resolutionX, double resolutionY)
        {
            double convertedWorldCoordinateX = worldBound.UpperLeft.X + screenCoordinateX * resolutionX;
            // Screen Y grows downward while world Y grows upward, so Y is subtracted from the
            // upper-left corner.
            double convertedWorldCoordinateY = worldBound.UpperLeft.Y - screenCoordinateY * resolutionY;

            // Casting to float drops precision. Large projected values, such as millions of
            // meters, lose their sub-meter digits.
            return new GeoCoordinate((float)convertedWorldCoordinateX, (float)convertedWorldCoordinateY);
        }

        /// <summary>
        /// Get the converted screen coordinate from the given world coordinate.
        /// </summary>
        /// <param name="worldCoordinate">World coordinate.</param>
        /// <param name="worldBound">World bound.</param>
        /// <param name="screenWidth">Screen width.</param>
        /// <param name="screenHeight">Screen height.</param>
        /// <returns>Screen coordinate.</returns>
        public static ScreenCoordinateF ConvertToScreenCoordinate(GeoCoordinate worldCoordinate, GeoBound worldBound, double screenWidth, double screenHeight)
        {
            double resolutionX = worldBound.Width / screenWidth;
            double resolutionY = worldBound.Height / screenHeight;

            return ConvertToScreenCoordinate(worldCoordinate.X, worldCoordinate.Y, worldBound, resolutionX, resolutionY);
        }

        /// <summary>
        /// Get the converted screen coordinate from the given world coordinate.
        /// </summary>
        /// <param name="worldCoordinateX">World coordinate x.</param>
        /// <param name="worldCoordinateY">World coordinate y.</param>
        /// <param name="worldBound">World bound.</param>
        /// <param name="resolutionX">Horizontal resolution.</param>
        /// <param name="resolutionY">Vertical resolution.</param>
        /// <returns>Screen coordinate.</returns>
        public static ScreenCoordinateF ConvertToScreenCoordinate(double worldCoordinateX, double worldCoordinateY, GeoBound worldBound, double resolutionX, double resolutionY)
        {
            double convertedScreenCoordinateX = (worldCoordinateX - worldBound.UpperLeft.X) / resolutionX;
            // Y is inverted to match the downward screen axis. A world point above UpperLeft gives
            // a negative screen Y.
            double convertedScreenCoordinateY = (worldBound.UpperLeft.Y - worldCoordinateY) / resolutionY;

            var result = new ScreenCoordinateF((float)convertedScreenCoordinateX, (float)convertedScreenCoordinateY);
            return result;
        }

        /// <summary>
        /// Projects targetWorldBound into the pixel space of fullWorldBound. For example, a bound
        /// half as wide as the full one on a 1000 px screen is 500 px wide.
        /// </summary>
        public static ScreenBoundF ConvertToScreenBound(GeoBound targetWorldBound, GeoBound fullWorldBound, int fullScreenWidth, int fullScreenHeight)
        {
            var topLeftCoordinate
                = ConvertToScreenCoordinate(targetWorldBound.UpperLeft, fullWorldBound, fullScreenWidth, fullScreenHeight);
            // Width and height are scaled per axis, matching ConvertToScreenCoordinate, so the box
            // lines up with its projected corner.
            float width = (float)((targetWorldBound.Width) * (fullScreenWidth) / (fullWorldBound.Width));
            float height = (float)((targetWorldBound.Height) * (fullScreenHeight) / (fullWorldBound.Height));

            ScreenBoundF result = new ScreenBoundF(topLeftCoordinate.X, topLeftCoordinate.Y, topLeftCoordinate.X + width, topLeftCoordinate.Y + height);
            return result;
        }

        /// <summary>
        /// Convert length from unit to unit.
        /// </summary>
        /// <param name="length">Length.</param>
        /// <param name="fromUnit">From unit.</param>
        /// <param name="toUnit">To unit.</param>
        /// <returns>Converted length.</returns>
        public static double ConvertLength(double length, LengthUnit fromUnit, LengthUnit toUnit)
        {
            // Rates are units per meter, so the value is divided into meters and then multiplied
            // out. For example, 1000 m to kilometers is 1000 * 0.001 / 1.0 = 1, and 3.2808399 ft
            // to meters is 1. An enum value missing from the table throws KeyNotFoundException.
            return length * lengthUnitRates[toUnit] / lengthUnitRates[fromUnit];
        }

        /// <summary>
        /// Convert area from unit to unit.
        /// </summary>
        /// <param name="area">Area.</param>
        /// <param name="fromUnit">From unit.</param>
        /// <param name="toUnit">To unit.</param>
        /// <returns>Converted area.</returns>
        public static double ConvertArea(double area, AreaUnit fromUnit, AreaUnit toUnit)
        {
            // Same per-square-meter basis as lengths. For example, 1 hectare is 1 / 0.0001 * 1.0 =
            // 10000 square meters.
            return area / areaUnitRates[fromUnit] * areaUnitRates[toUnit];
        }

        #endregion Public Methods

        /// <summary>
        /// Each entry is how many of that unit make one meter. Meter must stay at 1.0 as the common
        /// base.
        /// </summary>
        private static Dictionary<LengthUnit, double> lengthUnitRates = new Dictionary<LengthUnit, double>()
        {
            { LengthUnit.Feet, 3.2808399 },
            { LengthUnit.Kilometer, 0.001 },
            { LengthUnit.Meter, 1.0 },
            { LengthUnit.Mile, 0.000621371192 },
            { LengthUnit.UsSurveyFeet, 3.28083333 },
            { LengthUnit.Yard, 1.0936133 }
        };

        /// <summary>
        /// Each entry is how many of that unit make one square meter. SquareMeters must stay at
        /// 1.0.
        /// </summary>
        private static Dictionary<AreaUnit, double> areaUnitRates = new Dictionary<AreaUnit, double>()
        {
            { AreaUnit.Acres, 0.000247105381 },
            { AreaUnit.Hectares, 0.0001 },
            { AreaUnit.SquareFeet, 10.7639104 },
            { AreaUnit.SquareKilometers, 0.000001 },
            { AreaUnit.SquareMeters, 1.0 },
            { AreaUnit.SquareMiles, 0.000000386102159 },
            { AreaUnit.SquareUsSurveyFeet, 10.7638674 },
            { AreaUnit.SquareYards, 1.19599005 }
        };
    }
}
