using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    ///     Provides a set of random style generation methods.
    /// </summary>
    public static class Styles
    {
        /// <summary>
        ///     Returns a random line style object.
        /// </summary>
        /// <returns>A LineStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LineStyle GetRandomLineStyle()
        {
            // Each overload only forwards to the matching style's own GetRandom.
            return LineStyle.GetRandom();
        }

        /// <summary>
        ///     Returns a random line style object using given alpha value.
        /// </summary>
        /// <returns>A LineStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LineStyle GetRandomLineStyle(byte alpha)
        {
            return LineStyle.GetRandom(alpha);
        }

        /// <summary>
        ///     Returns a random point style object.
        /// </summary>
        /// <returns>A PointStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PointStyle GetRandomPointStyle()
        {
            // The parameterless form leaves the symbol type choice to SymbolStyle.
            return SymbolStyle.GetRandom();
        }

        /// <summary>
        ///     Returns a random point style object with the given symbol type.
        /// </summary>
        /// <param name="symbolType">The type of symbol.</param>
        /// <returns>A PointStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PointStyle GetRandomPointStyle(SymbolType symbolType)
        {
            return SymbolStyle.GetRandom(symbolType);
        }

        /// <summary>
        ///     Returns a random point style object with the given symbol type.
        /// </summary>
        /// <param name="symbolType">The type of symbol.</param>
        /// <param name="alpha">Transparency.</param>
        /// <returns>A PointStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PointStyle GetRandomPointStyle(SymbolType symbolType, byte alpha)
        {
            return SymbolStyle.GetRandom(symbolType, alpha);
        }

        /// <summary>
        ///     Returns a random fill style object.
        /// </summary>
        /// <returns>A FillStyle.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FillStyle GetRandomFillStyle()
        {
            return FillStyle.GetRandom();
        }

        /// <summary>
        ///     Returns a random fill style object using specified alpha value.
        /// </summary>
        /// <returns>A FillStyle.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FillStyle GetRandomFillStyle(byte alpha)
        {
            return FillStyle.GetRandom(alpha);
        }

        /// <summary>
        ///     Returns a random label style with the specified data column name and alpha value.
        /// </summary>
        /// <returns>A LabelStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LabelStyle GetRandomLabelStyle(string dataColumn, byte alpha)
        {
            return LabelStyle.GetRandom(dataColumn, alpha);
        }

        /// <summary>
        ///     Returns a random label style with the specified data column name.
        /// </summary>
        /// <returns>A LabelStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LabelStyle GetRandomLabelStyle(string dataColumn)
        {
            return LabelStyle.GetRandom(dataColumn);
        }

        /// <summary>
        ///     Returns a random class break style.
        /// </summary>
        /// <returns>A ClassBreakStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ClassBreakStyle GetRandomClassBreakStyle(string dataColumn, int maxValue, int minValue,
            int breakCount, DimensionType dimensionType)
        {
            // Uses the default color family; maxValue comes before minValue in the argument order.
            return GetRandomClassBreakStyle(dataColumn, maxValue, minValue, breakCount, dimensionType,
                GeoColorFamily.Default);
        }

        /// <summary>
        ///     Returns a random class break style.
        /// </summary>
        /// <returns>A ClassBreakStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ClassBreakStyle GetRandomClassBreakStyle(string dataColumn, int maxValue, int minValue,
            int breakCount, DimensionType dimensionType, GeoColorFamily colorFamily)
        {
            return ClassBreakStyle.GetRandom(dataColumn, maxValue, minValue, breakCount, dimensionType, colorFamily);
        }

        /// <summary>
        ///     Returns a random value style with the specified data column name, field values and geometry type.
        /// </summary>
        /// <returns>A ValueStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueStyle GetRandomValueStyle(string dataColumn, IEnumerable<string> fieldValues,
            DimensionType dimensionType)
        {
            // Uses the default color family for the value categories.
            return GetRandomValueStyle(dataColumn, fieldValues, dimensionType, GeoColorFamily.Default);
        }

        /// <summary>
        ///     Returns a random ValueStyle with the specified data column name, field values and color family.
        /// </summary>
        /// <returns>A ValueStyle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueStyle GetRandomValueStyle(string dataColumn, IEnumerable<string> fieldValues,
            DimensionType dimensionType, GeoColorFamily colorFamily)
        {
            return ValueStyle.GetRandom(dataColumn, fieldValues, dimensionType, colorFamily);
        }

        /// <summary>
        ///     Returns a random style based on the specified dimension type.
        /// </summary>
        /// <returns>A basic style.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Style GetRandom(DimensionType dimensionType)
        {
            // 255 makes the random style fully opaque.
            return GetRandom(dimensionType, 255);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Style GetRandom(DimensionType dimensionType, byte alpha)
        {
            Style result = null;
            switch (dimensionType)
            {
                case DimensionType.Point:
                    // Random point styles from this method are always circles.
                    result = SymbolStyle.GetRandom(SymbolType.Circle, alpha);
                    break;
                case DimensionType.Linear:
                    result = LineStyle.GetRandom(alpha);
                    break;
                case DimensionType.Area:
                    result = FillStyle.GetRandom(alpha);
                    break;
                // Unknown, hybrid and any unlisted dimension type all fall back to a random style
                // group.
                case DimensionType.Unknown:
                case DimensionType.Hybrid:
                default:
                    result = StyleGroup.GetRandom(alpha);
                    break;
            }

            return result;
        }
    }
}
