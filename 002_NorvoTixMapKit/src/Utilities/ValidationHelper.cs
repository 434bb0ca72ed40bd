/*
 * Guard methods that check arguments and object state and throw a standard exception with a
 * message when a check fails; each returns normally when the value passes. Beside the guards, the
 * license check keeps one static cache holding the last result and the time stamp that came with
 * it. Calls within five minutes of that stamp reuse the cached result instead of going through the
 * embedded license, the status event and the web service again.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Utilities
{
    internal static class ValidationHelper
    {
        /// <summary>
        /// Shared message for both ways ValidateEpsgText rejects its input: a wrong part count or a
        /// second part that is not an integer.
        /// </summary>
        static readonly string crsTextInvalid = "Invalid CRS format.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ValidateLicense()
        {
            LicenseResult result = ValidateLicenseInternal();
            // Throws only when the result is not marked handled and carries an exception; a
            // handled result, or one without an exception, lets the caller go on.
            if (!result.IsHandled && result.Exception != null) throw result.Exception;
        }

        /// <summary>
        /// Holds the last license result and its time stamp as a Unix timestamp plus the shuffle
        /// offset; null until the first validation runs.
        /// </summary>
        static Tuple<LicenseResult, double> internalCache;
        /// <summary>
        /// Added to the time stamp when it is stored and taken away again before the stamp is
        /// compared with the current time.
        /// </summary>
        const int shuffle = 9527;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static LicenseResult ValidateLicenseInternal()
        {           
            // Reuses the cached result while fewer than five minutes have passed since its stored
            // time once the offset is removed; for example, a stamp for 10:00 is reused until
            // 10:05.
            if (internalCache != null && DateTime.Now.Subtract(DateTimeExtension.FromUnixTimestamp(internalCache.Item2 - shuffle)).TotalMinutes < 5)
            {
                return internalCache.Item1;
            }
            else
            {                
                // Past the five-minute window, only a missing or unhandled result is checked
                // again; a handled result is returned as it is, without a new check.
                if (internalCache == null || !internalCache.Item1.IsHandled)
                {
                    LicenseResult result = LicenseHelper.IsLicensedByEmbeddedLicense();
                    string target = LicenseHelper.GetTargetAssemblyName();
                    CaughtStatusEventArgs args = new CaughtStatusEventArgs(LicenseHelper.GetValueFromEmbeddedLicenseData(result, target));
                    // The status event runs before the web service call, and the service receives
                    // args.StatusData as it stands after the event handlers have run.
                    GeoCommonHelper.OnLicenseStatusChecked(args);
                    var aa = LicenseHelper.ValidateLicenseByWebService(args.StatusData, target);
                    // The cached time comes from the web service result, not from the local clock,
                    // and is stored shifted by the offset.
                    internalCache = new Tuple<LicenseResult, double>(aa.Item1, DateTimeExtension.ToUnixTimestamp(aa.Item2) + shuffle);
                }                
                return internalCache.Item1;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidatePercent(double value, double minValue, double maxValue, string varName)
        {
            // Both bounds are inclusive, so a value equal to minValue or maxValue passes.
            if (value < minValue || value > maxValue) throw new ArgumentOutOfRangeException(string.Format("Value of {0} should be in range from 0 to 1", varName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RequireOpen(bool isOpened)
        {
            if (!isOpened) throw new Exception("Resource is not opened. Please call \"Open\" method before using this method/property.");
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RequireEditable(EditableTypes mode)
        {
            if (mode == EditableTypes.None)
                throw new NotSupportedException("This class is not editable.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RequireMode(EditableTypes current, EditableTypes require)
        {
            // HasFlag needs every bit of require to be set in current, so a requirement made of
            // several flags fails when any one of them is missing.
            if (!current.HasFlag(require))
                throw new NotSupportedException(string.Format("{0} is not supported by this FeatureSource.", require));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateNotNull(object value, string varName)
        {
            if (value == null) throw new ArgumentNullException(varName, string.Format("{0} cannot be null.", varName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateNotNullOrEmpty(string value, string varName)
        {
            // An empty string is rejected with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(value)) throw new ArgumentNullException(varName, string.Format("{0} cannot be null or empty.", varName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateLargerThan(double value, string varName)
        {
            // Zero fails here, while the or-equal variant below accepts it.
            if (value <= 0) throw new ArgumentOutOfRangeException(varName, string.Format("{0} must larger than 0.", varName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateLargerThanOrEqualTo(double value, string varName)
        {
            if (value < 0) throw new ArgumentOutOfRangeException(varName, string.Format("{0} must larger than or equal to 0.", varName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateLargerThan(double value, double minValue, bool allowEqual, string varName)
        {
            // && binds tighter than ||, so this reads as value above minValue, or allowEqual and
            // value equal to it; for example, with minValue 0, a value of 0 passes only when
            // allowEqual is true.
            bool pass = value > minValue || allowEqual && (value == minValue);
            if (!pass)
            {
                // The connecting words appear in the message only when equality was allowed.
                string str = allowEqual ? "or equal to " : string.Empty;
                throw new ArgumentOutOfRangeException(varName, string.Format("{0} must larger than {1} {2}.", varName, str, minValue));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateLessThan(double value, double maxValue, bool allowEqual, string varName)
        {
            // Mirrors ValidateLargerThan: with maxValue 10, a value of 10 passes only when
            // allowEqual is true.
            bool pass = value < maxValue || allowEqual && (value == maxValue);
            if (!pass)
            {
                string str = allowEqual ? "or equal to " : string.Empty;
                throw new ArgumentOutOfRangeException(varName, string.Format("{0} must less than {1} {2}.", varName, str, maxValue));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateGeometry(Geometry value, string varName)
        {
            var result = value.Validate();
            // Passes the geometry's own error text on as the exception message, with varName as
            // the parameter name.
            if (!result.IsValid) throw new ArgumentException(result.Error, varName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateGeoUnit(GeoUnit unit, string varName)
        {
            // Only three GeoUnit values are accepted; any other value, including one cast from an
            // unlisted integer, falls through to the throw.
            switch (unit)
            {
                case GeoUnit.DecimalDegree:
                case GeoUnit.UsSurveyFeet:
                case GeoUnit.Meter:
                    return;
            }
            throw new ArgumentOutOfRangeException(varName, "GeoUnit is out of range.");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateLengthUnit(LengthUnit unit, string varName)
        {
            // Six length units pass; any other value reaches the default branch and throws.
            switch (unit)
            {
                case LengthUnit.DecimalDegree:
                case LengthUnit.Feet:
                case LengthUnit.Inch:
                case LengthUnit.KiloMeter:
                case LengthUnit.Meter:
                case LengthUnit.Mile:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(varName, "LengthUnit is out of range");
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidatePercentage(double value, string varName)
        {
            // Fixed inclusive range of 0 to 100, unlike ValidatePercent, whose bounds come from
            // the caller.
            if (value < 0 || value > 100) throw new ArgumentOutOfRangeException(varName, "Percentage is out of range.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateWorldFile(double[] worldString)
        {
            // Requires exactly six values; both fewer and more are rejected with the same format
            // error.
            if (worldString.Length != 6)
            {
                throw new FormatException("WorldFile format is incorrect.");
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RequireFileExist(string filePath)
        {
            if (!File.Exists(filePath)) throw new FileNotFoundException("File not found.", filePath);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateFileMode(FileAccess access)
        {
            // Only plain Read access is rejected; Write and ReadWrite both pass.
            if (access == FileAccess.Read) { throw new IOException("The file is not ReadWrite."); }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RequireBeginDraw(Renderer renderer)
        {
            // Throws only when both resolutions are zero or below, so a renderer with one positive
            // resolution counts as drawing.
            if (renderer.ResolutionX <= 0 && renderer.ResolutionY <= 0) throw new InvalidOperationException("The DrawingContext is currently not drawing.  Please call the BeginDraw method before calling this method.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateDrawnLinearWellknownBinary(Geometry geometry, string varName)
        {
            // Line types and geometry collections pass; a collection is accepted without looking
            // at what it contains.
            switch (geometry.WellKnownType)
            {
                case WellKnownType.LineString:
                case WellKnownType.MultiLineString:
                case WellKnownType.GeometryCollection:
                    break;
                default:
                    throw new ArgumentException("The well known binary is not valid for drawing.", varName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateDrawnPolygonalWellknownBinary(Geometry geometry, string varName)
        {
            // Polygon types and geometry collections pass; any other type, such as a point or a
            // line, throws.
            switch (geometry.WellKnownType)
            {
                case WellKnownType.Polygon:
                case WellKnownType.MultiPolygon:
                case WellKnownType.GeometryCollection:
                    break;
                default:
                    throw new ArgumentException("The well known binary is not valid for drawing.", varName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateClassBreaks(Collection<ClassBreak> classBreaks)
        {
            double preValue = double.MinValue;
            for (int i = 0; i < classBreaks.Count; i++)
            {
                // Values must rise strictly, so equal neighbours fail; for example, 1, 5, 5 throws
                // at index 2, while an empty or one-item list passes.
                if (i > 0 && classBreaks[i].Value <= preValue)
                {
                    throw new ArgumentException("The class breaks you have provided are invalid");
                }
                preValue = classBreaks[i].Value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateEpsgText(string id, out int srid)
        {
            // Empty parts are dropped, so "EPSG:4326" and "EPSG::4326" both give two parts and
            // parse to 4326, while "4326" alone, ":4326" or "a:b:c" fail on the part count.
            string[] idArray = id.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (idArray.Length != 2) throw new FormatException(crsTextInvalid);
            string srrString = idArray[1];
            // Only the second part is parsed, with the invariant culture; the first part is never
            // checked, so any prefix is accepted.
            if (!int.TryParse(srrString, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out srid))
            {
                throw new FormatException(crsTextInvalid);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidateWmsAxisOrder(WmsAxisOrder order)
        {
            // Only the two named orders pass; any other value, such as one cast from an unlisted
            // integer, throws.
            if (order != WmsAxisOrder.XY && order != WmsAxisOrder.YX) throw new NotSupportedException("Not a supported WmsAxisOrder. Please set ether XY or YX.");
        }
    }
}
