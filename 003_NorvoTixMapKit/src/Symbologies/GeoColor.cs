using System;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents a color with alpha, red, green and blue channels.
    /// </summary>
    public class GeoColor
    {
        /// <summary>
        ///The random
        /// </summary>
        private static readonly Random ra;

        /// <summary>
        /// The alpha
        /// </summary>
        private byte alpha;

        /// <summary>
        /// The blue
        /// </summary>
        private byte blue;

        /// <summary>
        /// The green
        /// </summary>
        private byte green;

        /// <summary>
        /// The red
        /// </summary>
        private byte red;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoColor" /> class.
        /// </summary>
        public GeoColor()
            : this(0, 0, 0, 255)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoColor" /> class.
        /// </summary>
        /// <param name="htmlColor">Color of the HTML.</param>
        public GeoColor(string htmlColor)
        {
            // The parsed channels are copied into this instance. Parse errors surface here as
            // FormatException.
            var color = ParseHexColor(htmlColor);
            alpha = color.Alpha;
            red = color.Red;
            green = color.Green;
            blue = color.Blue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoColor" /> class.
        /// </summary>
        /// <param name="integerColor">Color of the integer.</param>
        public GeoColor(int integerColor)
        {
            // Uses the same ARGB byte layout as FromInteger and ToInteger.
            var color = FromInteger(integerColor);
            alpha = color.Alpha;
            red = color.Red;
            green = color.Green;
            blue = color.Blue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoColor" /> class.
        /// </summary>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        public GeoColor(byte red, byte green, byte blue)
            : this(red, green, blue, 255)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoColor" /> class.
        /// </summary>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        /// <param name="alpha">The alpha.</param>
        public GeoColor(byte red, byte green, byte blue, byte alpha)
        {
            this.alpha = alpha;
            this.red = red;
            this.green = green;
            this.blue = blue;
        }

        /// <summary>
        /// Gets or sets the alpha.
        /// </summary>
        /// <value>
        /// The alpha.
        /// </value>
        public byte Alpha
        {
            get
            {
                return alpha;
            }
            set
            {
                alpha = value;
            }
        }

        /// <summary>
        /// Gets or sets the blue.
        /// </summary>
        /// <value>
        /// The blue.
        /// </value>
        public byte Blue
        {
            get
            {
                return blue;
            }
            set
            {
                blue = value;
            }
        }

        /// <summary>
        /// Gets or sets the green.
        /// </summary>
        /// <value>
        /// The green.
        /// </value>
        public byte Green
        {
            get
            {
                return green;
            }
            set
            {
                green = value;
            }
        }

        /// <summary>
        /// Gets or sets the red.
        /// </summary>
        /// <value>
        /// The red.
        /// </value>
        public byte Red
        {
            get
            {
                return red;
            }
            set
            {
                red = value;
            }
        }

        /// <summary>
        /// Froms the hexadecimal.
        /// </summary>
        /// <param name="hexColor">Color of the hexadecimal.</param>
        /// <returns></returns>
        public static GeoColor FromHex(string hexColor)
        {
            return ParseHexColor(hexColor);
        }

        /// <summary>
        /// Froms the HSL.
        /// </summary>
        /// <param name="hue">The hue.</param>
        /// <param name="saturation">The saturation.</param>
        /// <param name="luminosity">The luminosity.</param>
        /// <returns></returns>
        public static GeoColor FromHsl(double hue, double saturation, double luminosity)
        {
            // All three inputs must be fractions in 0..1, not degrees or percentages.
            ValidationHelper.CheckValueIsInRange(hue, 0, 1, "hue");
            ValidationHelper.CheckValueIsInRange(saturation, 0, 1, "saturation");
            ValidationHelper.CheckValueIsInRange(luminosity, 0, 1, "luminosity");

            double red, green, blue;
            // With zero saturation every channel equals the lightness, so hue has no effect.
            if (saturation == 0)
            {
                red = green = blue = luminosity;
            }
            else
            {
                // t2 becomes the largest channel value and t1 the smallest. For example, lightness
                // 0.25 and saturation 0.5 give t2 = 0.375 and t1 = 0.125.
                var t2 = luminosity < 0.5 ? luminosity * (1 + saturation) : luminosity + saturation - luminosity * saturation;
                var t1 = 2 * luminosity - t2;

                // Red and blue sample the hue one third of a turn ahead and behind. The offset can
                // leave 0..1, which HueToRgb wraps.
                red = HueToRgb(t1, t2, hue + 1d / 3d);
                green = HueToRgb(t1, t2, hue);
                blue = HueToRgb(t1, t2, hue - 1d / 3d);
            }

            // Channels are scaled to 0..255 and rounded rather than truncated, so 0.5 becomes 128.
            return new GeoColor((byte)Math.Round(red * 255), (byte)Math.Round(green * 255), (byte)Math.Round(blue * 255));
        }

        /// <summary>
        /// Froms the HSV.
        /// </summary>
        /// <param name="hue">The hue.</param>
        /// <param name="saturation">The saturation.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static GeoColor FromHsv(double hue, double saturation, double value)
        {
            double red, green, blue;
            // Hue is a fraction of a turn, and each sixth selects one sector. Hue 1 gives i = 6,
            // which wraps to sector 0 just as hue 0 does. A negative hue gives a negative
            // remainder and reaches the default branch. Saturation and value are not range-checked
            // here.
            var i = Math.Floor(hue * 6);
            var f = hue * 6 - i;
            var p = value * (1 - saturation);
            var q = value * (1 - f * saturation);
            var t = value * (1 - (1 - f) * saturation);

            switch ((int)(i % 6))
            {
                case 0:
                    red = value;
                    green = t;
                    blue = p;
                    break;
                case 1:
                    red = q;
                    green = value;
                    blue = p;
                    break;
                case 2:
                    red = p;
                    green = value;
                    blue = t;
                    break;
                case 3:
                    red = p;
                    green = q;
                    blue = value;
                    break;
                case 4:
                    red = t;
                    green = p;
                    blue = value;
                    break;
                case 5:
                    red = value;
                    green = p;
                    blue = q;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Hsv is not in range.");
            }

            return new GeoColor((byte)Math.Round(red * 255), (byte)Math.Round(green * 255), (byte)Math.Round(blue * 255));
        }

        /// <summary>
        /// Froms the HTML.
        /// </summary>
        /// <param name="htmlColor">Color of the HTML.</param>
        /// <returns></returns>
        public static GeoColor FromHtml(string htmlColor)
        {
            return ParseHexColor(htmlColor);
        }

        /// <summary>
        /// Converts integer to color.
        /// </summary>
        /// <param name="integerColor">The integer color.</param>
        /// <returns></returns>
        public static GeoColor FromInteger(int integerColor)
        {
            // Each mask selects one byte of the ARGB layout. For alpha of 0x80 or more the int is
            // negative and the right shift sign-extends, but the byte cast keeps only the low
            // eight bits. For example, 0x80FF0000 yields alpha 0x80, red 0xFF, green 0 and blue 0.
            return FromRgba((byte)((integerColor & unchecked((int)0x00FF0000)) >> 16), (byte)((integerColor & unchecked((int)0x0000FF00)) >> 8), (byte)(integerColor & unchecked((int)0x000000FF)), (byte)((integerColor & unchecked((int)0xFF000000)) >> 24));
        }

        /// <summary>
        /// Form RGBA.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="alpha">The alpha.</param>
        /// <returns></returns>
        public static GeoColor FromRgba(GeoColor color, byte alpha)
        {
            return FromRgba(color.Red, color.Green, color.Blue, alpha);
        }

        /// <summary>
        /// Form RGBA.
        /// </summary>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        /// <returns></returns>
        public static GeoColor FromRgba(byte red, byte green, byte blue)
        {
            return FromRgba(red, green, blue, 255);
        }

        /// <summary>
        /// Form RGBA.
        /// </summary>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        /// <param name="alpha">The alpha.</param>
        /// <returns></returns>
        public static GeoColor FromRgba(byte red, byte green, byte blue, byte alpha)
        {
            return new GeoColor(red, green, blue, alpha);
        }

        /// <summary>
        /// Gets the colors in hue element.
        /// </summary>
        /// <param name="baseColor">Color of the base.</param>
        /// <param name="colorCount">The color count.</param>
        /// <param name="gradualTargetHuePercentage">The gradual target hue percentage.</param>
        /// <param name="colorWheelDirection">The colorWheelDirection</param>
        /// <returns></returns>
        private static Collection<GeoColor> GetColorsInHueFamily(GeoColor baseColor, int colorCount, float gradualTargetHuePercentage,GeoColorWheelDirection colorWheelDirection)
        {
            // The target is an absolute channel value in 0..1, not an offset from the base color.
            ValidationHelper.CheckValueIsInRange(gradualTargetHuePercentage, 0, 1, "gradualTargetHuePercentage");
            var baseColorHsl = ToHsl(baseColor);
            var fromHue = baseColorHsl[0];
            var fromSaturation = baseColorHsl[1];
            var fromLuminance = baseColorHsl[2];

            // Only the hue varies across this ramp. Saturation and lightness stay at the base
            // color's values.
            var hslElements = GetHslColorElements(fromHue, gradualTargetHuePercentage, colorCount, GeoColorFamily.Hue,colorWheelDirection);
            // FromHsl always produces an opaque color, so every ramp color takes the base color's
            // alpha back.
            return new Collection<GeoColor>(hslElements.Select(h => FromRgba(FromHsl(h, fromSaturation, fromLuminance), baseColor.alpha)).ToList());
        }

        /// <summary>
        /// Gets the colors in saturation element.
        /// </summary>
        /// <param name="baseColor">Color of the base.</param>
        /// <param name="colorCount">The color count.</param>
        /// <param name="gradualTargetSaturationPercentage">The gradual target saturation percentage.</param>
        /// <param name="colorWheelDirection">The colorWheelDirection.</param>
        /// <returns></returns>
        private static Collection<GeoColor> GetColorsInSaturationFamily(GeoColor baseColor, int colorCount, float gradualTargetSaturationPercentage,GeoColorWheelDirection colorWheelDirection)
        {
            ValidationHelper.CheckValueIsInRange(gradualTargetSaturationPercentage, 0, 1, "gradualTargetSaturationPercentage");
            var baseColorHsl = ToHsl(baseColor);
            var fromHue = baseColorHsl[0];
            var fromSaturation = baseColorHsl[1];
            var fromLuminance = baseColorHsl[2];

            // Only the saturation varies across this ramp.
            var hslElements = GetHslColorElements(fromSaturation, gradualTargetSaturationPercentage, colorCount, GeoColorFamily.Saturation, colorWheelDirection);
            return new Collection<GeoColor>(hslElements.Select(s => FromRgba(FromHsl(fromHue, s, fromLuminance), baseColor.alpha)).ToList());
        }

        /// <summary>
        /// Gets the colors in luminance element.
        /// </summary>
        /// <param name="baseColor">Color of the base.</param>
        /// <param name="colorCount">The color count.</param>
        /// <param name="gradualTargetLuminancePercentage">The gradual target luminance percentage.</param>
        /// <param name="colorWheelDirection">The colorWheelDirection.</param>
        /// <returns></returns>
        private static Collection<GeoColor> GetColorsInLuminanceFamily(GeoColor baseColor, int colorCount, float gradualTargetLuminancePercentage, GeoColorWheelDirection colorWheelDirection)
        {
            ValidationHelper.CheckValueIsInRange(gradualTargetLuminancePercentage, 0, 1, "gradualTargetLuminancePercentage");
            var baseColorHsl = ToHsl(baseColor);
            var fromHue = baseColorHsl[0];
            var fromSaturation = baseColorHsl[1];
            var fromLuminance = baseColorHsl[2];

            // Only the lightness varies across this ramp.
            var hslElements = GetHslColorElements(fromLuminance, gradualTargetLuminancePercentage, colorCount, GeoColorFamily.Lightness, colorWheelDirection);
            return new Collection<GeoColor>(hslElements.Select(l => FromRgba(FromHsl(fromHue, fromSaturation, l), baseColor.alpha)).ToList());
        }

        /// <summary>
        /// Gets the colors.
        /// </summary>
        /// <param name="baseColor">Color of the base.</param>
        /// <param name="colorCount">The color count.</param>
        /// <param name="colorFamily">The color family.</param>
        /// <param name="gradualTargetPercentage">The gradual target percentage.</param>
        /// <returns></returns>
        public static Collection<GeoColor> GetColors(GeoColor baseColor, int colorCount, GeoColorFamily colorFamily, float gradualTargetPercentage)
        {
            // The single-color family ramp defaults to clockwise.
            return GetColors(baseColor, colorCount, colorFamily, gradualTargetPercentage, GeoColorWheelDirection.Clockwise);
        }

        public static Collection<GeoColor> GetColors(GeoColor baseColor, int colorCount, GeoColorFamily colorFamily, float gradualTargetPercentage,GeoColorWheelDirection colorWheelDirection) {
            Collection<GeoColor> colors = null;
            switch (colorFamily)
            {
                case GeoColorFamily.Lightness:
                    colors = GetColorsInLuminanceFamily(baseColor, colorCount, gradualTargetPercentage,colorWheelDirection);
                    break;
                case GeoColorFamily.Saturation:
                    colors = GetColorsInSaturationFamily(baseColor, colorCount, gradualTargetPercentage,colorWheelDirection);
                    break;
                case GeoColorFamily.Default:
                    colors = GetColorsInHueFamily(baseColor, colorCount, gradualTargetPercentage,colorWheelDirection);
                    break;
                // Any family other than lightness or saturation, including hue itself, falls back
                // to the hue ramp.
                default:
                    colors = GetColorsInHueFamily(baseColor, colorCount, gradualTargetPercentage,colorWheelDirection);
                    break;
            }

            return colors;
        }

        /// <summary>
        /// Gets the colors.
        /// </summary>
        /// <param name="startColor">Color of the start.</param>
        /// <param name="endColor">Color of the end.</param>
        /// <param name="colorCount">The color count.</param>
        /// <returns></returns>
        public static Collection<GeoColor> GetColors(GeoColor startColor, GeoColor endColor, int colorCount)
        {
            // The two-color ramp defaults to counterclockwise, which moves each channel directly
            // from the start value toward the end value.
            return GetColors(startColor, endColor, colorCount, GeoColorWheelDirection.CounterColockwise);
        }

        /// <summary>
        /// Gets the colors.
        /// </summary>
        /// <param name="startColor">Color of the start.</param>
        /// <param name="endColor">Color of the end.</param>
        /// <param name="colorCount">The color count.</param>
        /// <param name="colorWheelDirection">The colorWheelDirection.</param>
        /// <returns></returns>
        public static Collection<GeoColor> GetColors(GeoColor startColor, GeoColor endColor, int colorCount, GeoColorWheelDirection colorWheelDirection)
        {
            var colors = new Collection<GeoColor>();
            // Alpha is interpolated linearly and separately from the HSL ramp. For example, going
            // from 0 to 255 over three colors steps by 127.5, giving 0, 127.5 and 255.
            // Convert.ToByte rounds the 127.5 to the even value 128.
            var alphaIncreaseRatio = ((double)(endColor.Alpha - startColor.Alpha)) / ((double)Math.Max(colorCount - 1, 1));

            var startColorHsl = ToHsl(startColor);
            var endColorHsl = ToHsl(endColor);

            // Each HSL channel gets its own list of colorCount values, using the same direction.
            // Index i of the three lists together forms color i.
            var hues = GetHslColorElements(startColorHsl[0], endColorHsl[0], colorCount, GeoColorFamily.Hue, colorWheelDirection);
            var saturations = GetHslColorElements(startColorHsl[1], (float)endColorHsl[1], colorCount, GeoColorFamily.Saturation,colorWheelDirection);
            var lightness = GetHslColorElements(startColorHsl[2], (float)endColorHsl[2], colorCount, GeoColorFamily.Lightness, colorWheelDirection);

            for (int i = 0; i < colorCount; i++)
            {
                // FromHsl returns an opaque color, so the interpolated alpha is set afterwards.
                var tempColor = FromHsl(hues[i], saturations[i], lightness[i]);
                // Alpha stays between the two end alphas, so the conversion to byte stays in
                // 0..255.
                tempColor.Alpha = Convert.ToByte(startColor.Alpha + alphaIncreaseRatio * i);
                colors.Add(tempColor);
            }

            return colors;
        }

        /// <summary>
        /// Gets the random.
        /// </summary>
        /// <returns></returns>
        public static GeoColor GetRandom()
        {
            return GetRandom(255);
        }

        /// <summary>
        /// Gets the random.
        /// </summary>
        /// <param name="alpha">The alpha.</param>
        /// <returns></returns>
        public static GeoColor GetRandom(byte alpha)
        {
            return new GeoColor((byte)ra.Next(255), (byte)ra.Next(255), (byte)ra.Next(255), alpha);
        }

        /// <summary>
        /// Conversion methods, to hexadecimal
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        public static string ToHex(GeoColor color)
        {
            // The output is #AARRGGBB, which FromHex parses back to the same four channels.
            return string.Format("#{0}{1}{2}{3}", color.Alpha.ToString("X2", CultureInfo.InvariantCulture), color.Red.ToString("X2", CultureInfo.InvariantCulture), color.Green.ToString("X2", CultureInfo.InvariantCulture), color.Blue.ToString("X2", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// To the HTML.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        public static string ToHtml(GeoColor color)
        {
            // The output is #RRGGBB, which drops alpha. Parsing it back yields an opaque color.
            return string.Format("#{0}{1}{2}", color.Red.ToString("X2", CultureInfo.InvariantCulture), color.Green.ToString("X2", CultureInfo.InvariantCulture), color.Blue.ToString("X2", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Converts to integer.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        public static int ToInteger(GeoColor color)
        {
            // Shifting alpha into the top byte makes the int negative whenever alpha is 128 or
            // more. This is the same ARGB layout that FromInteger reads back, so the two
            // round-trip.
            return (int)((((((color.Alpha << 24) | (color.Red << 16)) | (color.Green << 8)))
                | color.Blue) & 0xFFFFFFFF);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public GeoColor Clone()
        {
            // The copy is a new instance, so later setter calls on either color do not affect the
            // other.
            return FromRgba(Red, Green, Blue, Alpha);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var nativeColor = obj as GeoColor;
            // Equality compares all four channels, so colors that differ only in alpha are not
            // equal.
            return nativeColor != null && (this.alpha == nativeColor.Alpha && this.red == nativeColor.Red && this.green == nativeColor.green && this.blue == nativeColor.Blue);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Equal colors give equal hashes. The channel setters change the hash, so a color
            // should not be modified while it is held in a hash-based collection.
            return alpha.GetHashCode() ^ red.GetHashCode() ^ green.GetHashCode() ^ blue.GetHashCode();
        }

        /// <summary>
        /// Coverts true color values to HSL.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        internal static double[] ToHsl(GeoColor color)
        {
            double redDecimal = color.Red;
            double greenDecimal = color.Green;
            double blueDecimal = color.Blue;

            //Normalize each color channel
            redDecimal /= 255;
            greenDecimal /= 255;
            blueDecimal /= 255;
            var max = Math.Max(redDecimal, Math.Max(greenDecimal, blueDecimal));
            var min = Math.Min(redDecimal, Math.Min(greenDecimal, blueDecimal));
            double hue, saturation;
            var luminance = (max + min) / 2;

            // Gray colors have no defined hue, so both hue and saturation report 0.
            if (max == min)
            {
                hue = saturation = 0;
            }
            else
            {
                var delta = max - min;
                // The saturation formula depends on which half of the lightness range the color
                // falls in. This keeps saturation within 0..1.
                saturation = luminance > 0.5 ? delta / (2 - max - min) : delta / (max + min);

                if (max == redDecimal)
                {
                    // Adding 6 keeps hue non-negative when red is the maximum but blue exceeds
                    // green. For example, (255, 0, 128) gives -0.502 + 6 = 5.498, and dividing by
                    // 6 gives hue 0.916.
                    hue = (greenDecimal - blueDecimal) / delta + (greenDecimal < blueDecimal ? 6 : 0);
                }
                else if (max == greenDecimal)
                {
                    hue = (blueDecimal - redDecimal) / delta + 2;
                }
                else if (max == blueDecimal)
                {
                    hue = (redDecimal - greenDecimal) / delta + 4;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "{0} is not in range.", "color"));
                }

                // Hue is returned as a fraction of a turn in 0..1, which is the range FromHsl and
                // GetHslColorElements expect.
                hue = hue / 6;
            }

            // The array order is hue, saturation, lightness. The family ramps index it as [0], [1]
            // and [2].
            return new[] { hue, saturation, luminance };
        }

        /// <summary>
        /// Converts true color value to HSV.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        internal static double[] ToHsv(GeoColor color)
        {
            double redDecimal = color.Red;
            double greenDecimal = color.Green;
            double blueDecimal = color.Blue;

            //Normalize each color channel
            redDecimal /= 255;
            greenDecimal /= 255;
            blueDecimal /= 255;
            var max = Math.Max(redDecimal, Math.Max(greenDecimal, blueDecimal));
            var min = Math.Min(redDecimal, Math.Min(greenDecimal, blueDecimal));
            double hue, saturation;
            var value = max;
            var delta = max - min;
            // A black color has max 0, so saturation is forced to 0 to avoid dividing by zero.
            saturation = max == 0 ? 0 : delta / max;

            if (max == min)
            {
                hue = 0;
            }
            else
            {
                if (max == redDecimal)
                {
                    hue = (greenDecimal - blueDecimal) / delta + (greenDecimal < blueDecimal ? 6 : 0);
                }
                else if (max == greenDecimal)
                {
                    hue = (blueDecimal - redDecimal) / delta + 2;
                }
                else if (max == blueDecimal)
                {
                    hue = (redDecimal - greenDecimal) / delta + 4;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "{0} is not in range.", "color"));
                }

                hue = hue / 6;
            }

            return new[] { hue, saturation, value };
        }

        /// <summary>
        /// Hues to RGB.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="q">The q.</param>
        /// <param name="t">The t.</param>
        /// <returns></returns>
        private static double HueToRgb(double p, double q, double t)
        {
            // t arrives within -1/3 to 4/3, so a single add or subtract of 1 brings it into 0..1.
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            // The curve has four parts: a rising ramp over the first sixth, a plateau at q up to
            // one half, a falling ramp to two thirds, and p for the rest.
            if (t < 1d / 6) return p + (q - p) * 6 * t;
            if (t < 1d / 2) return q;
            if (t < 2d / 3) return p + (q - p) * (2d / 3 - t) * 6;
            return p;
        }

        /// <summary>
        /// Parses the hexadecimal character.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException">Invalid hex color.</exception>
        private static int ParseHexChar(char c)
        {
            int charCode = c;
            if (charCode >= '0' && charCode <= '9')
            {
                return charCode - '0';
            }

            if (charCode >= 'a' && charCode <= 'f')
            {
                return charCode - 'a' + 10;
            }

            if (charCode >= 'A' && charCode <= 'F')
            {
                return charCode - 'A' + 10;
            }

            throw new FormatException("Invalid hex color.");
        }

        /// <summary>
        /// Parses the hexadecimal color.
        /// </summary>
        /// <param name="trimmedColor">Color of the trimmed.</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException">Color format doesn't support.</exception>
        private static GeoColor ParseHexColor(string trimmedColor)
        {
            // Every leading '#' is removed. The remaining length picks the format. Only the first
            // 8, 6, 4 or 3 characters are read, so any characters beyond those are not examined.
            trimmedColor = trimmedColor.TrimStart('#');
            var alpha = 0xFF;
            int red, green, blue;

            // The eight-digit form is AARRGGBB, which is the same order ToHex writes.
            if (trimmedColor.Length > 7)
            {
                // aarrggbb
                alpha = ParseHexChar(trimmedColor[0]) * 16 + ParseHexChar(trimmedColor[1]);
                red = ParseHexChar(trimmedColor[2]) * 16 + ParseHexChar(trimmedColor[3]);
                green = ParseHexChar(trimmedColor[4]) * 16 + ParseHexChar(trimmedColor[5]);
                blue = ParseHexChar(trimmedColor[6]) * 16 + ParseHexChar(trimmedColor[7]);
            }
            else if (trimmedColor.Length > 5)
            {
                // rrggbb
                red = ParseHexChar(trimmedColor[0]) * 16 + ParseHexChar(trimmedColor[1]);
                green = ParseHexChar(trimmedColor[2]) * 16 + ParseHexChar(trimmedColor[3]);
                blue = ParseHexChar(trimmedColor[4]) * 16 + ParseHexChar(trimmedColor[5]);
            }
            else if (trimmedColor.Length > 3)
            {
                // argb
                alpha = ParseHexChar(trimmedColor[0]);
                alpha = alpha + alpha * 16;
                red = ParseHexChar(trimmedColor[1]);
                red = red + red * 16;
                green = ParseHexChar(trimmedColor[2]);
                green = green + green * 16;
                blue = ParseHexChar(trimmedColor[3]);
                blue = blue + blue * 16;
            }
            else if (trimmedColor.Length > 2)
            {
                // rgb
                red = ParseHexChar(trimmedColor[0]);
                red = red + red * 16;
                green = ParseHexChar(trimmedColor[1]);
                green = green + green * 16;
                blue = ParseHexChar(trimmedColor[2]);
                blue = blue + blue * 16;
            }
            else
            {
                // Strings shorter than three characters after trimming are rejected. Non-hex
                // characters are rejected by ParseHexChar.
                throw new FormatException("Color format doesn't support.");
            }

            return GeoColor.FromRgba((byte)red, (byte)green, (byte)blue, (byte)alpha);
        }

        /// <summary>
        /// Gets the HSL color elements.
        /// </summary>
        /// <param name="fromElementValue">From element value.</param>
        /// <param name="targetElementValue">The target element value.</param>
        /// <param name="colorCount">The color count.</param>
        /// <param name="elementFamily">The element family.</param>
        /// <param name="colorWheelDirection">The colorWheelDirection.</param>
        /// <returns></returns>
        private static Collection<double> GetHslColorElements(double fromElementValue, double targetElementValue, int colorCount, GeoColorFamily elementFamily,GeoColorWheelDirection colorWheelDirection)
        {
            // Both ends must already be normalized to 0..1. Every family uses the same 0..1 bounds
            // below.
            ValidationHelper.CheckValueIsInRange(fromElementValue, 0, 1, "fromElementValue");
            ValidationHelper.CheckValueIsInRange(targetElementValue, 0, 1, "targetElementValue");
            float maxValue;
            float minValue;
            switch (elementFamily)
            {
                case GeoColorFamily.Default://Hue default
                    maxValue = 1;
                    minValue = 0;
                    break;
                case GeoColorFamily.Hue:
                    maxValue = 1;
                    minValue = 0;
                    break;
                case GeoColorFamily.Saturation:
                    maxValue = 1;
                    minValue = 0;
                    break;
                case GeoColorFamily.Lightness:
                    maxValue = 1;
                    minValue = 0;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("elementFamily", elementFamily, null);
            }

            double ratio;
            if (GeoColorWheelDirection.CounterColockwise == colorWheelDirection)
            {
                // Counterclockwise steps from the start toward the target. Clockwise steps the
                // other way and wraps past 0 or 1. For example, going from 0.2 to 0.8 with four
                // colors, counterclockwise gives 0.2, 0.4, 0.6, 0.8 and clockwise gives 0.2, 0.0,
                // 0.8, 0.6.
                ratio = (targetElementValue - fromElementValue) / Math.Max(colorCount - 1, 1);
            }
            else
            {
                // colorCount - 1 is the number of steps, so the first element is the start value
                // and the last lands on the target (or its wrapped opposite). Both ends are in
                // 0..1, so the total offset i * ratio never goes beyond ±1.
                ratio = (fromElementValue - targetElementValue) / Math.Max(colorCount - 1, 1);
            }

            var elements = new Collection<double>();
            for (int i = 0; i < colorCount; i++)
            {
                var currentElementValue = IncreseHslElementValue(fromElementValue, i * ratio, maxValue, minValue);
                elements.Add(currentElementValue);
            }

            return elements;
        }

        /// <summary>
        /// Increses HSL element value.
        /// </summary>
        /// <param name="currentValue">The current value.</param>
        /// <param name="ratio">The ratio.</param>
        /// <param name="maxValue">The max value.</param>
        /// <param name="minValue">The min value.</param>
        /// <returns></returns>
        private static double IncreseHslElementValue(double currentValue, double ratio, double maxValue, double minValue)
        {
            // At most one wrap is applied. This is enough because both the start and the
            // accumulated offset stay within one unit of the range. For example, 0.9 + 0.3 gives
            // 1.2, which wraps to 0.2, and 0.1 - 0.3 gives -0.2, which wraps to 0.8.
            var value = currentValue + ratio;
            // The wrap treats the 0..1 range as a circle, which suits hue. It also applies to
            // saturation and lightness, so a clockwise ramp in those families can jump from near 0
            // to near 1.
            if (value > maxValue)
            {
                value -= maxValue;
            }
            else if (value < minValue)
            {
                value += maxValue;
            }

            return value;
        }

        /// <summary>
        /// Initializes the static members of the <see cref="GeoColor" /> class.
        /// </summary>
        static GeoColor()
        {
            // One shared generator is created for the type. Repeated GetRandom calls draw from a
            // single sequence instead of reseeding each time.
            ra = new Random();
        }
    }
}
