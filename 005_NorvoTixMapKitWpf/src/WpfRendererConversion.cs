/*
 * Turns MapKit symbology values into WPF media objects: font styles into FontStyle, FontWeight and
 * Typeface, brushes by their runtime type, pens field by field, and colours channel by channel.
 * The public overloads are what the renderer's pen, brush and typeface getters call on a cache
 * miss, and the private ones serve them. Each call builds new WPF objects.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using FontStyle = System.Windows.FontStyle;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Conversion from geographic types to wpf types.
    /// </summary>
    internal static partial class WpfRendererConversion
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FontStyle ConvertToFontStyle(GeoFontStyles geoFontStyle)
        {
            // Only the Italic flag matters; a value without it gives Normal.
            if (geoFontStyle.HasFlag(GeoFontStyles.Italic))
            {
                return System.Windows.FontStyles.Italic;
            }
            else
            {
                return System.Windows.FontStyles.Normal;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FontWeight ConvertToFontWeight(GeoFontStyles geoFontStyle)
        {
            // Only the Bold flag matters, so a Bold and Italic value gets Bold weight here and
            // Italic style from ConvertToFontStyle.
            if (geoFontStyle.HasFlag(GeoFontStyles.Bold))
            {
                return System.Windows.FontWeights.Bold;
            }
            else
            {
                return System.Windows.FontWeights.Normal;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Typeface ConvertTo(GeoFont geoFont)
        {
            FontStyle fontStyle = ConvertToFontStyle(geoFont.FontStyles);
            FontWeight fontWeight = ConvertToFontWeight(geoFont.FontStyles);
            // The stretch is always Normal, whatever the font.
            return new Typeface(new FontFamily(geoFont.FontFamily), fontStyle, fontWeight, System.Windows.FontStretches.Normal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Brush ConvertTo(GeoBrush geoBrush)
        {
            // Types are tested in the order solid, texture, linear gradient, radial gradient, and
            // the first match wins; any other brush type throws NotSupportedException.
            GeoSolidBrush solidBrush = geoBrush as GeoSolidBrush;
            if (solidBrush != null)
            {
                return ConvertTo(solidBrush);
            }

            GeoTextureBrush textureBrush = geoBrush as GeoTextureBrush;
            if (textureBrush != null)
            {
                return ConvertTo(textureBrush);
            }

            GeoLinearGradientBrush linearBrush = geoBrush as GeoLinearGradientBrush;
            if (linearBrush != null)
            {
                return ConvertTo(linearBrush);
            }

            GeoRadialGradientBrush radialBrush = geoBrush as GeoRadialGradientBrush;
            if (radialBrush != null)
            {
                return ConvertTo(radialBrush);
            }
            throw new NotSupportedException("Brush not support. Please contact support for detail.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Pen ConvertTo(GeoPen geoPen)
        {
            // The pen's brush goes through the same brush dispatch, so a pen whose brush type is
            // not supported throws as well.
            return new System.Windows.Media.Pen
            {
                Brush = ConvertTo(geoPen.Brush),
                Thickness = geoPen.Thickness,
                MiterLimit = geoPen .MiterLimit,
                DashCap = ConvertTo(geoPen.DashCap),
                DashStyle = ConvertTo(geoPen.DashPattern),
                EndLineCap = ConvertTo(geoPen.EndCap),
                StartLineCap = ConvertTo(geoPen.StartCap),
                LineJoin = ConvertTo(geoPen.LineJoin),
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static System.Windows.Media.Color ConvertTo(GeoColor geoColor)
        {
            // FromArgb takes alpha first, then red, green and blue.
            return System.Windows.Media.Color.FromArgb(geoColor.Alpha, geoColor.Red, geoColor.Green, geoColor.Blue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SolidColorBrush ConvertTo(GeoSolidBrush geoBrush)
        {
            return new SolidColorBrush(ConvertTo(geoBrush.Color));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static PenLineJoin ConvertTo(GeoLineJoinMode geoLineJoinMode)
        {
            switch (geoLineJoinMode)
            {
                case GeoLineJoinMode.Miter:
                    return PenLineJoin.Miter;
                case GeoLineJoinMode.Bevel:
                    return PenLineJoin.Bevel;
                case GeoLineJoinMode.Round:
                // Round and any unlisted value map to a round join.
                default:
                    return PenLineJoin.Round;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DashStyle ConvertTo(float[] dashes)
        {
            DashStyle result = null;
            if (dashes != null)
            {
                // WPF reads dash and gap lengths as multiples of pen thickness, so {2, 1} on a
                // 3-unit pen gives 6-unit dashes and 3-unit gaps, starting at offset 0.
                result = new DashStyle(dashes.Select(p => (double)p), 0);
            }
            else
            {
                // A null pattern gives an empty DashStyle, which strokes a solid line.
                result = new DashStyle();
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static PenLineCap ConvertTo(GeoLineCapMode lineCap)
        {
            switch (lineCap)
            {
                case GeoLineCapMode.Round:
                    return PenLineCap.Round;
                case GeoLineCapMode.Triangle:
                    return PenLineCap.Triangle;
                case GeoLineCapMode.Square:
                    return PenLineCap.Square;
                case GeoLineCapMode.Flat:
                // Flat and any unlisted value map to a flat cap.
                default:
                    return PenLineCap.Flat;
            }
        }
    }
}
