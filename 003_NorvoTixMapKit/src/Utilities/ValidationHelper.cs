/*
 * Guard methods that each test one precondition and throw a specific exception type when it fails,
 * returning nothing when it holds. The license helpers differ: GetLicenseResult keeps the last
 * result in a static field shared by all callers, and CheckLicense turns an unhandled result into
 * a thrown exception. Range checks compare with plain relational operators, so a NaN argument
 * passes every numeric guard here because each comparison with NaN is false.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Resources;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Utilities
{
    internal static class ValidationHelper
    {
        private static readonly string invalidCrsFormatMessage = "Invalid CRS format.";
        /// <summary>
        /// Pairs the cached result with its storage time, kept as an OLE Automation date with the
        /// offset from GetLicenseResult added; null until the first call.
        /// </summary>
        private static Tuple<LicenseResult, double> lastLicenseCheckResult;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CheckLicense()
        {
            LicenseResult licenseResult = GetLicenseResult();

            // Handled results never throw, and neither does an unhandled result that carries no
            // exception.
            if (!licenseResult.IsHandled && licenseResult.Exception != null)
            {
                throw licenseResult.Exception;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static LicenseResult GetLicenseResult()
        {
            // Added to the timestamp when it is stored and subtracted again when it is read, so
            // the age below is measured from the real storage time.
            int offset = 9527;

            if (lastLicenseCheckResult != null)
            {
                // A result stored less than five minutes ago is returned as is; one stored at
                // 10:00 is reused until 10:05.
                if (DateTime.Now.Subtract(DateTime.FromOADate(lastLicenseCheckResult.Item2 - offset)).TotalMinutes < 5.0d) // don't need check frequently, licensing should check every 5 minutes
                {
                    return lastLicenseCheckResult.Item1;
                }
            }

            // Only a missing or unhandled result is re-queried. A handled result older than five
            // minutes is returned again without a new query, and its timestamp is not renewed.
            if (lastLicenseCheckResult == null || !lastLicenseCheckResult.Item1.IsHandled)
            {
                lastLicenseCheckResult = new Tuple<LicenseResult, double>(LicenseHelper.GetLicenseResult(), DateTime.Now.ToOADate() + offset);
            }

            return lastLicenseCheckResult.Item1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckValueIsInRange(double value, double minValue, double maxValue, string paramName)
        {
            // Both bounds are inclusive: with 0 and 1, the values 0 and 1 pass and 1.01 throws.
            if (value < minValue || value > maxValue)
            {
                throw new ArgumentOutOfRangeException(string.Format("Value of {0} should be in range from 0 to 1", paramName));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckIsOpened(bool isOpened)
        {
            if (!isOpened)
            {
                throw new Exception("Resource is not opened. Please call \"Open\" method before using this method/property.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CheckIsEditable(EditableTypes editingSupportTypes)
        {
            // Only None is rejected; any other value, including a combination of flags, passes.
            if (editingSupportTypes == EditableTypes.None)
            {
                throw new NotSupportedException("This class is not editable.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CheckIsSupportEditingType(EditableTypes source, EditableTypes target)
        {
            // HasFlag is true when every bit set in target is also set in source, so a target of
            // None always passes and a combined target needs all of its bits.
            if (!source.HasFlag(target))
            {
                throw new NotSupportedException(string.Format(Strings.NotSupportedBasedOnEditableTypes, target));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckParamIsNotNull(object parameter, string paramName)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(paramName, string.Format("{0} cannot be null.", paramName));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckStringIsNotNullOrEmpty(string parameter, string paramName)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                throw new ArgumentNullException(paramName, string.Format("{0} cannot be null or empty.", paramName));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckNumberIsLargerThanZero(double number, string paramName)
        {
            if (number <= 0.0d)
            {
                throw new ArgumentOutOfRangeException(paramName, string.Format("{0} must larger than 0.", paramName));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckNumberIsLargerThanOrEqualToZero(double number, string paramName)
        {
            if (number < 0.0d)
            {
                throw new ArgumentOutOfRangeException(paramName, string.Format("{0} must larger than or equal to 0.", paramName));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckNumberIsLargerThan(double number, double lowerBound, bool includeBound, string paramName)
        {
            // With lowerBound 0, the value 0 throws when includeBound is false and passes when it
            // is true; any value above the bound passes either way.
            if (!(number > lowerBound || (includeBound && number == lowerBound)))
            {
                string orEqualTo = includeBound ? "or equal to " : string.Empty;
                throw new ArgumentOutOfRangeException(paramName, string.Format("{0} must larger than {1} {2}.", paramName, orEqualTo, lowerBound));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckNumberIsLessThan(double number, double upperBound, bool includeBound, string paramName)
        {
            // Mirrors CheckNumberIsLargerThan: with upperBound 10, the value 10 passes only when
            // includeBound is true.
            if (!(number < upperBound || (includeBound && number == upperBound)))
            {
                string orEqualTo = includeBound ? "or equal to " : string.Empty;
                throw new ArgumentOutOfRangeException(paramName, string.Format("{0} must less than {1} {2}.", paramName, orEqualTo, upperBound));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckGeometryIsValid(Geometry geometry, string paramName)
        {
            ValidationResult result = geometry.Validate();

            if (!result.IsValid)
            {
                throw new ArgumentException(result.Error, paramName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckGeoUnitIsValid(GeoUnit mapUnit, string paramName)
        {
            // Unknown is rejected even if its underlying number lies inside 0 to 3, and so is any
            // cast integer outside that range.
            if (mapUnit == GeoUnit.Unknown || (int)mapUnit < 0 || (int)mapUnit > 3)
            {
                throw new ArgumentOutOfRangeException(paramName, "GeoUnit is out of range.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckLengthUnitIsValid(LengthUnit lengthUnit, string paramName)
        {
            // Accepts only underlying values 0 through 5, which rejects integers cast to
            // LengthUnit outside that range.
            if ((int)lengthUnit < 0 || (int)lengthUnit > 5)
            {
                throw new ArgumentOutOfRangeException(paramName, "LengthUnit is out of range");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckPercentageValueIsValid(double percentageValue, string paramName)
        {
            // Inclusive range, so 0 and 100 both pass.
            if (percentageValue < 0 || percentageValue > 100)
            {
                throw new ArgumentOutOfRangeException(paramName, "Percentage is out of range.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckIsValidWorldFileFormat(double[] worldFileContentLines)
        {
            // Only the count of values is checked, not the values themselves.
            if (worldFileContentLines.Length != 6)
            {
                throw new FormatException("WorldFile format is incorrect.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckFileExists(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("File not found.", filePath);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckFileIsWritable(FileAccess fileAccess)
        {
            // Only Read is rejected; Write and ReadWrite both pass.
            if (fileAccess == FileAccess.Read)
            {
                throw new IOException("The file is not ReadWrite.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckIsRendererInDrawing(Renderer renderer)
        {
            // Throws only when both resolutions are zero or negative; a positive value on either
            // axis is enough to pass.
            if (renderer.ResolutionX <= 0 && renderer.ResolutionY <= 0)
            {
                throw new InvalidOperationException("The DrawingContext is currently not drawing.  Please call the BeginDraw method before calling this method.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckGeometryIsLinear(Geometry geometry, string paramName)
        {
            // A GeometryCollection passes without its members being checked.
            if (geometry.WellKnownType != WellKnownType.LineString
                && geometry.WellKnownType != WellKnownType.MultiLineString
                && geometry.WellKnownType != WellKnownType.GeometryCollection)
            {
                throw new ArgumentException("The well known binary is not valid for drawing.", paramName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckGeometryIsAreaBase(Geometry geometry, string paramName)
        {
            // As with the linear check, a GeometryCollection passes without its members being
            // inspected.
            if (geometry.WellKnownType != WellKnownType.Polygon
                && geometry.WellKnownType != WellKnownType.MultiPolygon
                && geometry.WellKnownType != WellKnownType.GeometryCollection)
            {
                throw new ArgumentException("The well known binary is not valid for drawing.", paramName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckClassBreaksAreValid(Collection<ClassBreak> classBreaks)
        {
            double previousValue = double.MinValue;

            // Values must strictly increase: 10, 20, 30 passes, while 10, 20, 20 throws at index
            // 2. Empty and single-item collections pass.
            for (int i = 0; i < classBreaks.Count; ++i)
            {
                if (i > 0 && classBreaks[i].Value <= previousValue)
                {
                    throw new ArgumentException("The class breaks you have provided are invalid");
                }

                previousValue = classBreaks[i].Value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckCrsIsValid(string crs, out int crsCode)
        {
            // Empty pieces are dropped, so "EPSG:4326" and "EPSG::4326" both give two parts, while
            // "a:b:c" gives three and fails.
            string[] splitResults = crs.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

            if (splitResults.Length != 2)
            {
                throw new FormatException(invalidCrsFormatMessage);
            }

            // Only the second part is parsed and the first is not inspected. NumberStyles.Number
            // allows thousands separators, so "EPSG:4,326" yields 4326.
            if (!int.TryParse(splitResults[1], NumberStyles.Number, CultureInfo.InvariantCulture, out crsCode))
            {
                throw new FormatException(invalidCrsFormatMessage);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckAxisOrderIsValid(WmsAxisOrder axisOrder)
        {
            // Any other value, including integers cast to WmsAxisOrder, is rejected.
            if (axisOrder != WmsAxisOrder.XY && axisOrder != WmsAxisOrder.YX)
            {
                throw new NotSupportedException("Not a supported WmsAxisOrder. Please set ether XY or YX.");
            }
        }
    }
}
