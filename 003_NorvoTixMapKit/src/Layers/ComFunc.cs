using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Shared helpers of the projection engine: parameter lookup, guarded inverse functions,
    /// DMS parsing, the meridian distance series and the configuration files.
    /// </summary>
    internal static class ComFunc
    {
        private const double ONE_TOL = 1.00000000000001;
        private const double ATOL = 1e-50;
        private const double SPI = 3.14159265359;

        // pj_enfn coefficients
        private const double C00 = 1.0;
        private const double C02 = .25;
        private const double C04 = .046875;
        private const double C06 = .01953125;
        private const double C08 = .01068115234375;
        private const double C22 = .75;
        private const double C44 = .46875;
        private const double C46 = .01302083333333333333;
        private const double C48 = .00712076822916666666;
        private const double C66 = .36458333333333333333;
        private const double C68 = .00569661458333333333;
        private const double C88 = .3076171875;
        private const double MLFN_EPS = 1e-11;
        private const int MLFN_MAX_ITER = 10;

        private const string DmsSigns = "NnEeSsWw";
        private static readonly double[] DmsFactors =
            { DataConst.DEG_TO_RAD, DataConst.DEG_TO_RAD / 60.0, DataConst.DEG_TO_RAD / 3600.0 };

        #region Parameters

        /// <summary>
        /// Looks a parameter up as PROJ's pj_param does. The first letter of spec is the type and
        /// the rest the key: 't' presence (t, and i as 1/0), 'i' integer, 'd' real, 'r' angle as
        /// degrees or DMS returned in radians, 's' string, 'b' boolean. A missing key gives zeros
        /// and a null string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ParaValue GetParam(Dictionary<string, string> paras, string spec,
                                           ref int pj_Error)
        {
            ParaValue value = new ParaValue();
            char type = spec[0];
            string text;
            bool present = paras.TryGetValue(spec.Substring(1), out text);

            if ('t' == type)
            {
                value.t = present;
                value.i = present ? 1 : 0;
                return value;
            }

            if (!present)
            {
                return value;
            }

            int pos = 0;
            switch (type)
            {
                case 'i':
                    value.i = (int)ReadNumber(text, ref pos, false);
                    break;
                case 'd':
                    value.f = ReadNumber(text, ref pos, true);
                    break;
                case 'r':
                    value.f = Dmstor(text, ref pj_Error);
                    break;
                case 's':
                    value.s = text;
                    break;
                case 'b':
                    switch (text.Length == 0 ? '\0' : text[0])
                    {
                        case 'F':
                        case 'f':
                            value.i = 0;
                            break;
                        case '\0':
                        case 'T':
                        case 't':
                            value.i = 1;
                            break;
                        default:
                            pj_Error = -8;
                            value.i = 0;
                            break;
                    }
                    value.t = 1 == value.i;
                    break;
                default:
                    throw new ArgumentException("invalid request to GetParam: " + spec);
            }
            return value;
        }

        /// <summary>
        /// Reads the number at the start of text[pos..] as strtod (or atoi) would, moving pos past
        /// it. No number gives 0 and leaves pos unchanged. An exponent is taken only when a digit
        /// follows it, so "10E" reads as 10 followed by the hemisphere letter.
        /// </summary>
        private static double ReadNumber(string text, ref int pos, bool real)
        {
            int start = pos;
            int i = pos;
            while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
            int numStart = i;
            if (i < text.Length && (text[i] == '+' || text[i] == '-')) i++;
            int digits = 0;
            while (i < text.Length && char.IsDigit(text[i])) { i++; digits++; }
            if (real)
            {
                if (i < text.Length && text[i] == '.')
                {
                    i++;
                    while (i < text.Length && char.IsDigit(text[i])) { i++; digits++; }
                }
                if (digits > 0 && i < text.Length && (text[i] == 'e' || text[i] == 'E'))
                {
                    int j = i + 1;
                    if (j < text.Length && (text[j] == '+' || text[j] == '-')) j++;
                    if (j < text.Length && char.IsDigit(text[j]))
                    {
                        i = j;
                        while (i < text.Length && char.IsDigit(text[i])) i++;
                    }
                }
            }
            if (0 == digits)
            {
                pos = start;
                return 0.0;
            }
            pos = i;
            return double.Parse(text.Substring(numStart, i - numStart), NumberStyles.Float,
                                CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts degrees text to radians as PROJ's dmstor: "12.5", "-12d30'", "2d20'14.025\"E",
        /// "0.2r" (radians). A trailing S or W negates. Misordered parts set error -16 and return
        /// infinity; text that does not start with a number gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double Dmstor(string text, ref int pj_Error)
        {
            string s = text.Trim();
            int pos = 0;
            char sign = '+';
            if (pos < s.Length && (s[pos] == '+' || s[pos] == '-'))
            {
                sign = s[pos++];
            }

            double v = 0.0;
            int n = 0;
            for (int nl = 0; nl < 3; nl = n + 1)
            {
                if (pos >= s.Length || !(char.IsDigit(s[pos]) || s[pos] == '.'))
                {
                    break;
                }
                double tv = ReadNumber(s, ref pos, true);
                switch (pos < s.Length ? s[pos] : '\0')
                {
                    case 'D':
                    case 'd':
                        n = 0;
                        break;
                    case '\'':
                        n = 1;
                        break;
                    case '"':
                        n = 2;
                        break;
                    case 'r':
                    case 'R':
                        if (0 != nl)
                        {
                            pj_Error = -16;
                            return double.PositiveInfinity;
                        }
                        ++pos;
                        v = tv;
                        n = 4;
                        continue;
                    default:
                        v += tv * DmsFactors[nl];
                        n = 4;
                        continue;
                }
                if (n < nl)
                {
                    pj_Error = -16;
                    return double.PositiveInfinity;
                }
                v += tv * DmsFactors[n];
                ++pos;
            }

            if (pos < s.Length && DmsSigns.IndexOf(s[pos]) >= 0)
            {
                sign = DmsSigns.IndexOf(s[pos]) >= 4 ? '-' : '+';
            }
            return '-' == sign ? -v : v;
        }

        #endregion

        #region Guarded functions

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double aasin(double v, ref int pj_Error)
        {
            double av = MyMath.Abs(v, ref pj_Error);
            if (av >= 1.0)
            {
                if (av > ONE_TOL)
                {
                    pj_Error = -19;
                }
                return v < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
            }
            return MyMath.Asin(v, ref pj_Error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double aacos(double v, ref int pj_Error)
        {
            double av = MyMath.Abs(v, ref pj_Error);
            if (av >= 1.0)
            {
                if (av > ONE_TOL)
                {
                    pj_Error = -19;
                }
                return v < 0.0 ? DataConst.PI : 0.0;
            }
            return MyMath.Acos(v, ref pj_Error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double asqrt(double v, ref int pj_Error)
        {
            return (v <= 0) ? 0.0 : MyMath.Sqrt(v, ref pj_Error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double aatan2(double n, double d, ref int pj_Error)
        {
            return (MyMath.Abs(n, ref pj_Error) < ATOL && MyMath.Abs(d, ref pj_Error) < ATOL)
                ? 0.0 : MyMath.Atan2(n, d, ref pj_Error);
        }

        /// <summary>
        /// Brings a longitude into -pi..pi by whole turns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double Adjlon(double lon, ref int pj_Error)
        {
            if (MyMath.Abs(lon, ref pj_Error) <= SPI)
            {
                return lon;
            }
            lon += DataConst.PI;
            lon -= DataConst.TWOPI * MyMath.Floor(lon / DataConst.TWOPI);
            lon -= DataConst.PI;
            return lon;
        }

        #endregion

        #region Meridian distance

        /// <summary>
        /// Coefficients of the meridian distance series for the eccentricity squared es.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double[] pj_enfn(double es)
        {
            double t;
            double[] en = new double[5];
            en[0] = C00 - es * (C02 + es * (C04 + es * (C06 + es * C08)));
            en[1] = es * (C22 - es * (C04 + es * (C06 + es * C08)));
            en[2] = (t = es * es) * (C44 - es * (C46 + es * C48));
            en[3] = (t *= es) * (C66 - es * C68);
            en[4] = t * es * C88;
            return en;
        }

        /// <summary>
        /// Meridian distance from the equator to phi on an ellipsoid of semi-major axis 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double pj_mlfn(double phi, double sphi, double cphi, double[] en)
        {
            cphi *= sphi;
            sphi *= sphi;
            return en[0] * phi - cphi * (en[1] + sphi * (en[2] + sphi * (en[3] + sphi * en[4])));
        }

        /// <summary>
        /// Latitude of the meridian distance arg, by Newton iteration; error -17 when it does not
        /// converge.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double pj_inv_mlfn(double arg, double es, double[] en, ref int pj_Error)
        {
            double s, t, phi, k = 1.0 / (1.0 - es);
            phi = arg;
            for (int i = MLFN_MAX_ITER; i > 0; --i)
            {
                s = MyMath.Sin(phi, ref pj_Error);
                t = 1.0 - es * s * s;
                phi -= t = (pj_mlfn(phi, s, MyMath.Cos(phi, ref pj_Error), en) - arg) *
                           (t * MyMath.Sqrt(t, ref pj_Error)) * k;
                if (MyMath.Abs(t, ref pj_Error) < MLFN_EPS)
                {
                    return phi;
                }
            }
            pj_Error = -17;
            return phi;
        }

        #endregion

        #region Configuration files

        /// <summary>
        /// Opens a file under the application base directory, or returns null when it is missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static FileStream GetDefaultConfigFile(string relativePath, FileAccess access)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
            if (!File.Exists(path))
            {
                return null;
            }
            return new FileStream(path, FileMode.Open, access, FileShare.Read);
        }

        /// <summary>
        /// Returns the section name of a "&lt;name&gt;" line of proj_def.dat, or the trimmed line
        /// (a key=value pair) otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetTag(string line)
        {
            string text = line.Trim();
            int end = text.IndexOf('>');
            if (text.StartsWith("<", StringComparison.Ordinal) && end > 0)
            {
                return text.Substring(1, end - 1).Trim();
            }
            return text;
        }

        #endregion
    }
}
