using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
   /// <summary>
   /// Provides helpers to create random styles.
   /// </summary>
   public static class Styles
   {
      #region Static Methods

      /// <summary>
      /// Gets a random LineStyle.
      /// </summary>
      public static LineStyle GetRandomLineStyle()
      {
         // Each call returns a new random line style.
         return LineStyle.GetRandom();
      }

      /// <summary>
      /// Gets a random LineStyle with the given alpha level.
      /// </summary>
      /// <param name="alpha">The alpha level for the random GeoColor.</param>
      public static LineStyle GetRandomLineStyle(byte alpha)
      {
         return LineStyle.GetRandom(alpha);
      }

      /// <summary>
      /// Gets a random PointStyle.
      /// </summary>
      public static PointStyle GetRandomPointStyle()
      {
         // The symbol type is left to SymbolStyle to choose.
         return SymbolStyle.GetRandom();
      }

      /// <summary>
      /// Gets a random PointStyle with the given symbol type.
      /// </summary>
      public static PointStyle GetRandomPointStyle(SymbolType symbolType)
      {
         return SymbolStyle.GetRandom(symbolType);
      }

      /// <summary>
      /// Gets a random PointStyle with the given symbol type and alpha level.
      /// </summary>
      public static PointStyle GetRandomPointStyle(SymbolType symbolType, byte alpha)
      {
         return SymbolStyle.GetRandom(symbolType, alpha);
      }

      /// <summary>
      /// Gets a random FillStyle.
      /// </summary>
      public static FillStyle GetRandomFillStyle()
      {
         // Each call returns a new random fill style.
         return FillStyle.GetRandom();
      }

      /// <summary>
      /// Gets a random FillStyle with the given alpha level.
      /// </summary>
      /// <param name="alpha">The alpha level for the random FillStyle.</param>
      public static FillStyle GetRandomFillStyle(byte alpha)
      {
         return FillStyle.GetRandom(alpha);
      }

      /// <summary>
      /// Gets a random LabelStyle with the specific column name for evaluation.
      /// </summary>
      public static LabelStyle GetRandomLabelStyle(string dataColumn, byte alpha)
      {
         return LabelStyle.GetRandom(dataColumn, alpha);
      }

      /// <summary>
      /// Alpha is left to LabelStyle to choose.
      /// </summary>
      public static LabelStyle GetRandomLabelStyle(string dataColumn)
      {
         return LabelStyle.GetRandom(dataColumn);
      }

      /// <summary>
      /// Takes the maximum before the minimum; arguments passed in the usual min, max order end up
      /// swapped.
      /// </summary>
      public static ClassBreakStyle GetRandomClassBreakStyle(string dataColumn, int maxValue, int minValue,
                                                             int breakCount,
                                                             DimensionType dimensionType)
      {
         // Uses the default color family when none is given.
         return GetRandomClassBreakStyle(dataColumn, maxValue, minValue, breakCount, dimensionType,
                                         GeoColorFamily.Default);
      }

      public static ClassBreakStyle GetRandomClassBreakStyle(string dataColumn, int maxValue, int minValue,
                                                             int breakCount,
                                                             DimensionType dimensionType, GeoColorFamily colorFamily)
      {
         return ClassBreakStyle.GetRandom(dataColumn, maxValue, minValue, breakCount, dimensionType, colorFamily);
      }

      public static ValueStyle GetRandomValueStyle(string dataColumn, IEnumerable<string> fieldValues,
                                                   DimensionType dimensionType)
      {
         // Uses the default color family when none is given.
         return GetRandomValueStyle(dataColumn, fieldValues, dimensionType, GeoColorFamily.Default);
      }

      public static ValueStyle GetRandomValueStyle(string dataColumn, IEnumerable<string> fieldValues,
                                                   DimensionType dimensionType, GeoColorFamily colorFamily)
      {
         return ValueStyle.GetRandom(dataColumn, fieldValues, dimensionType, colorFamily);
      }

      /// <summary>
      /// Gets a random Style with the given DimensionType.
      /// </summary>
      public static Style GetRandom(DimensionType dimensionType)
      {
         // Full opacity: an alpha of 255 gives opaque random colors.
         return GetRandom(dimensionType, 255);
      }

      /// <summary>
      /// Gets a random Style with the given DimensionType and alpha level.
      /// </summary>
      public static Style GetRandom(DimensionType dimensionType, byte alpha)
      {
         // Hybrid, Unknown and any unlisted dimension type fall back to a random style group, so
         // callers always get a style back.
         Style defaultStyle = null;
         switch (dimensionType)
         {
            case DimensionType.Point:
               // Point styles are always random circles here, unlike GetRandomPointStyle, which
               // lets the caller choose the symbol type.
               defaultStyle = SymbolStyle.GetRandom(SymbolType.Circle, alpha);
               break;
            case DimensionType.Linear:
               defaultStyle = LineStyle.GetRandom(alpha);
               break;
            case DimensionType.Area:
               defaultStyle = FillStyle.GetRandom(alpha);
               break;
            case DimensionType.Hybrid:
            case DimensionType.Unknown:
            default:
               defaultStyle = StyleGroup.GetRandom(alpha);
               break;
         }
         return defaultStyle;
      }

      #endregion
   }
}
