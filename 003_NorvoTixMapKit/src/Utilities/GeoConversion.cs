using System;
using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;

namespace NorvoTix.MapKit.Utilities
{
    /// <summary>
    /// Convention between geographic values.
    /// </summary>
    public static class GeoConversion
    {
        internal static readonly double RadiantFactor = Math.PI / 180;
        internal static readonly double DegreeFactor = 180 / Math.PI;

        /// <summary>
        /// Converts degree to radian.
        /// </summary>
        internal static double ConvertToRadian(double degree)
        {
            return degree * RadiantFactor;
        }

        /// <summary>
        /// Converts radian to degree.
        /// </summary>
        internal static double ConvertToDegree(double radian)
        {
            return radian * DegreeFactor;
        }

        /// <summary>
        /// Gets the resolution.
        /// </summary>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="screenWidth">Width of the screen.</param>
        /// <param name="screenHeight">Height of the screen.</param>
        public static double GetResolution(GeoBound worldBound, double screenWidth, double screenHeight)
        {
            // The larger of the two axis ratios is used so the whole bound fits; for 1000 by 500
            // world units on 100 by 50 pixels both give 10 units per pixel.
            return Math.Max(worldBound.Width / screenWidth, worldBound.Height / screenHeight);
        }

        /// <summary>
        /// Converts the given scale to resolution.
        /// </summary>
        /// <param name="scale">The scale of the world.</param>
        /// <param name="worldUnit">The unit of the world values.</param>
        public static double ConvertToResolution(this double scale, GeoUnit worldUnit)
        {
            return ConvertToResolution(scale, worldUnit, GeoCommonHelper.DotsPerInch);
        }

        /// <summary>
        /// Converts the given scale to resolution.
        /// </summary>
        /// <param name="scale">The scale of the world.</param>
        /// <param name="worldUnit">The unit of the world values.</param>
        /// <param name="dotsPerInch">The dots per inch.</param>
        public static double ConvertToResolution(double scale, GeoUnit worldUnit, double dotsPerInch)
        {
            // Resolution is world units per pixel: for meters at 96 dpi a scale of 37795 gives
            // 37795 / (39.3701 * 96), about 10.
            return scale / (GeoCommonHelper.GetInchesPerUnit(worldUnit) * dotsPerInch);
        }

        /// <summary>
        /// Converts the given resolution to scale.
        /// </summary>
        /// <param name="resolution">The resolution.</param>
        /// <param name="worldUnit">The unit of the world values.</param>
        public static double ConvertToScale(double resolution, GeoUnit worldUnit)
        {
            return ConvertToScale(resolution, worldUnit, GeoCommonHelper.DotsPerInch);
        }

        /// <summary>
        /// Converts the given resolution to scale.
        /// </summary>
        /// <param name="resolution">The resolution.</param>
        /// <param name="worldUnit">The unit of the world values.</param>
        /// <param name="dotsPerInch">The dots per inch.</param>
        public static double ConvertToScale(double resolution, GeoUnit worldUnit, double dotsPerInch)
        { 
            // Inverse of ConvertToResolution, so a round trip with the same unit and dpi returns
            // the original value.
            return resolution * GeoCommonHelper.GetInchesPerUnit(worldUnit) * dotsPerInch;
        }

        /// <summary>
        /// Gets scale according to the bound of the world and the width of the screen.
        /// The scale is represent in the GeoUnit in the unit param.
        /// The unknown unit is not supported and an exception will be thrown.
        /// </summary>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="screenWidth">Width of the screen.</param>
        /// <param name="screenHeight">Height of the screen.</param>
        /// <param name="worldUnit">The unit of the world values.</param>
        /// <returns>Scale in the right GeoUnit.</returns>
        public static double ConvertToScale(GeoBound worldBound, double screenWidth, double screenHeight, GeoUnit worldUnit)
        {
            // This overload uses a fixed 96 dpi rather than GeoCommonHelper.DotsPerInch, so it
            // diverges from the other overloads if that setting changes.
            return ConvertToScale(worldBound, screenWidth, screenHeight, worldUnit, 96);
        }

        /// <summary>
        /// Gets scale according to the bound of the world, the width of the screen and the dots per inch.
        /// The scale is represent in the GeoUnit in the unit param.
        /// The unknown unit is not supported and an exception will be thrown.
        /// </summary>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="screenWidth">Width of the screen.</param>
        /// <param name="screenHeight">Height of the screen.</param>
        /// <param name="worldUnit">The unit of the world values.</param>
        /// <param name="dotsPerInch">The dots per inch.</param>
        /// <returns>Scale in the right GeoUnit.</returns>
        public static double ConvertToScale(GeoBound worldBound, double screenWidth, double screenHeight, GeoUnit worldUnit, double dotsPerInch)
        {
            return ConvertToScale(GetResolution(worldBound, screenWidth, screenHeight), worldUnit, dotsPerInch);
        }

        /// <summary>
        /// Converts ScreenCoordinate to WorldCoordinate.
        /// </summary>
        /// <param name="screenCoordinate">The screen coordinate.</param>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="screenWidth">The screen width.</param>
        /// <param name="screenHeight">The screen height.</param>
        /// <returns>Converted world coordinate.</returns>
        public static GeoCoordinate ConvertToWorldCoordinate(ScreenCoordinateF screenCoordinate, GeoBound worldBound, double screenWidth, double screenHeight)
        {
            // X and Y resolution are kept separate here, so a bound whose aspect differs from the
            // screen is stretched rather than fitted.
            double resolutionX = worldBound.Width / screenWidth;
            double resolutionY = worldBound.Height / screenHeight;

            return ConvertToWorldCoordinate(screenCoordinate.X, screenCoordinate.Y, worldBound, resolutionX, resolutionY);
        }

        /// <summary>
        /// Converts ScreenCoordinate to WorldCoordinate according to the horizontal and vertical resolution.
        /// </summary>
        /// <param name="screenCoordinateX">The screen coordinate X.</param>
        /// <param name="screenCoordinateY">The screen coordinate Y.</param>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="resolutionX">The horizontal resolution.</param>
        /// <param name="resolutionY">The vertical resultion.</param>
        /// <returns>Converted world coordinate.</returns>
        public static GeoCoordinate ConvertToWorldCoordinate(float screenCoordinateX, float screenCoordinateY, GeoBound worldBound, double resolutionX, double resolutionY)
        {
            double worldCoordinateX = worldBound.UpperLeft.X + screenCoordinateX * resolutionX;
            // Screen Y grows downward while world Y grows upward, so the offset is subtracted from
            // the upper-left Y.
            double worldCoordinateY = worldBound.UpperLeft.Y - screenCoordinateY * resolutionY;
            // The result is narrowed to float, which loses precision for large projected
            // coordinates.
            return new GeoCoordinate((float)worldCoordinateX, (float)worldCoordinateY);
        }

        /// <summary>
        /// Converts WorldCoordinate to ScreenCoordinate.
        /// </summary>
        /// <param name="worldCoordinate">The world coordinate.</param>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="screenWidth">The screen width.</param>
        /// <param name="screenHeight">The screen height.</param>
        public static ScreenCoordinateF ConvertToScreenCoordinate(GeoCoordinate worldCoordinate, GeoBound worldBound, double screenWidth, double screenHeight)
        {
            double resolutionX = worldBound.Width / screenWidth;
            double resolutionY = worldBound.Height / screenHeight;

            return ConvertToScreenCoordinate(worldCoordinate.X, worldCoordinate.Y, worldBound, resolutionX, resolutionY);
        }

        /// <summary>
        /// Converts WorldCoordinate to ScreenCoordinate according to the horizontal and vertical resolution.
        /// </summary>
        /// <param name="worldCoordinateX">The world coordinate X.</param>
        /// <param name="worldCoordinateY">The world coordinate Y.</param>
        /// <param name="worldBound">The bound of the world.</param>
        /// <param name="resolutionX">The resolution of the x coordinate.</param>
        /// <param name="resolutionY">The resolution of the y coordinate.</param>
        public static ScreenCoordinateF ConvertToScreenCoordinate(double worldCoordinateX, double worldCoordinateY, GeoBound worldBound, double resolutionX, double resolutionY)
        {
            double screenCoordinateX = (worldCoordinateX - worldBound.UpperLeft.X) / resolutionX;
            // Mirrors ConvertToWorldCoordinate: distance below the top edge, divided by the Y
            // resolution, gives the pixel row.
            double screenCoordinateY = (worldBound.UpperLeft.Y - worldCoordinateY) / resolutionY;

            return new ScreenCoordinateF((float)screenCoordinateX, (float)screenCoordinateY);
        }

        /// <summary>
        /// Converts the sub target world bound to screen bound.
        /// </summary>
        public static ScreenBoundF ConvertToScreenBound(GeoBound targetWorldBound, GeoBound fullWorldBound, int fullScreenWidth, int fullScreenHeight)
        {
            ScreenCoordinateF upperLeft = ConvertToScreenCoordinate(targetWorldBound.UpperLeft, fullWorldBound, fullScreenWidth, fullScreenHeight);
            // Width and height scale by the full screen over the full bound; a target half as wide
            // as the full bound on 800 pixels is 400 pixels wide.
            float width = (float)(targetWorldBound.Width * fullScreenWidth / fullWorldBound.Width);
            float height = (float)(targetWorldBound.Height * fullScreenHeight / fullWorldBound.Height);

            return new ScreenBoundF(upperLeft.X, upperLeft.Y, upperLeft.X + width, upperLeft.Y + height);
        }

        /// <summary>
        /// Converts length from unit to another.
        /// </summary>
        public static double ConvertLength(this double length, LengthUnit fromUnit, LengthUnit toUnit)
        {
            // The table holds how many of each unit make one meter, so length is first divided
            // into meters and then multiplied out; 1 mile is 1 / 0.000621371192 meters, about
            // 1609.34, times 3.2808399 is about 5280 feet.
            return length * distanceDictionary[toUnit] / distanceDictionary[fromUnit];
        }

        /// <summary>
        /// Converts the area from unit to another.
        /// </summary>
        public static double ConvertArea(double area, AreaUnit fromUnit, AreaUnit toUnit)
        {
            // The area table is likewise per one square meter; 1 hectare divided by 0.0001 is
            // 10000 square meters, times 0.000247105381 is about 2.471 acres.
            return area / areaDictionary[fromUnit] * areaDictionary[toUnit];
        }

        /// <summary>
        /// A unit missing from either table makes the conversion throw KeyNotFoundException.
        /// </summary>
        static Dictionary<LengthUnit, double> distanceDictionary = new Dictionary<LengthUnit, double>
        {
            { LengthUnit.Feet, 3.2808399 },
            { LengthUnit.Kilometer, .001 },
            { LengthUnit.Meter, 1d },
            { LengthUnit.Mile, 0.000621371192 },
            { LengthUnit.UsSurveyFeet, 3.28083333},
            { LengthUnit.Yard, 1.0936133}
        };

        static Dictionary<AreaUnit, double> areaDictionary = new Dictionary<AreaUnit, double>
        {
            { AreaUnit.Acres, 0.000247105381 },
            { AreaUnit.Hectares, 0.0001 },
            { AreaUnit.SquareFeet, 10.7639104 },
            { AreaUnit.SquareKilometers,  0.000001 },
            { AreaUnit.SquareMeters, 1 },
            { AreaUnit.SquareMiles, 0.000000386102159 },
            { AreaUnit.SquareUsSurveyFeet, 10.7638674 },
            { AreaUnit.SquareYards, 1.19599005 }
        };
    }
}
