using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;

#if WINDOWS_UWP || WINDOWS_PHONE
using Windows.UI.Xaml.Media.Imaging;
using DrawingPoint = Windows.Foundation.Point;
using Point = Windows.Foundation.Point;
#else
using Foundation;
using UIKit;
using DrawingPoint = CoreGraphics.CGPoint;

#endif

namespace NorvoTix.MapKit.Symbologies
{
   [Obfuscation]
   internal class HatchPattern
   {
      private readonly XElement patternElement;
      private nfloat xStep;
      private nfloat yStep;
      private readonly List<CGPoint[]> points;
      private CGPattern pattern;
      private HatchShapeType shapeType;
      private CGPathDrawingMode drawingMode;
      private nfloat radius;
      private nfloat lineWidth = 1;

      public HatchPattern(XElement patternElement)
      {
         this.patternElement = patternElement;
         points = new List<CGPoint[]>();
      }

      public CGPattern Pattern => pattern ?? (pattern = CreatePattern());

      private CGPattern CreatePattern()
      {
         AnalyzeParameters(patternElement);

         return new CGPattern(new CGRect(0, 0, xStep, yStep), CGAffineTransform.MakeIdentity(),
                              xStep - 1, yStep - 1, CGPatternTiling.ConstantSpacingMinimalDistortion, false,
                              DrawPattern);
      }

      private void AnalyzeParameters(XElement patternElement)
      {
         xStep = nfloat.Parse(patternElement.Element("XStep").Value.Trim());
         yStep = nfloat.Parse(patternElement.Element("YStep").Value.Trim());

         var radiusElement = patternElement.Element("Radius");
         if (radiusElement != null)
         {
            radius = nfloat.Parse(radiusElement.Value.Trim());
         }

         foreach (var pointsElement in patternElement.Elements("Points"))
         {
            var pointsString = pointsElement.Value;
            var value = GetPointsFromString(pointsString);
            points.Add(value);
         }

         var lineWidthElement = patternElement.Element("LineWidth");
         if (lineWidthElement != null)
         {
            lineWidth = nfloat.Parse(lineWidthElement.Value.Trim());
         }

         drawingMode =
            (CGPathDrawingMode)
            Enum.Parse(typeof(CGPathDrawingMode), patternElement.Element("DrawingMode").Value);
         shapeType = (HatchShapeType)Enum.Parse(typeof(HatchShapeType), patternElement.Element("ShapeType").Value);
      }

      private void DrawPattern(CGContext context)
      {
         context.SetAllowsAntialiasing(false);
         context.SetShouldAntialias(false);

         switch (shapeType)
         {
            case HatchShapeType.Line:
               var path = new CGPath();
               foreach (var point in points)
               {
                  path.AddLines(point);
               }

               context.SetLineWidth(lineWidth);
               context.AddPath(path);
               context.DrawPath(drawingMode);
               break;
            case HatchShapeType.Point:
               foreach (var item in points.SelectMany(item => item))
               {
                  context.FillEllipseInRect(new CGRect(item, new CGSize(1, 1)));
               }
               break;
            case HatchShapeType.Ellipse:
               foreach (var item in points.SelectMany(item => item))
               {
                  context.FillEllipseInRect(new CGRect(item, new CGSize(radius, radius)));
               }
               break;
         }
      }

      private CGPoint[] GetPointsFromString(string pointsString)
      {
         // Get Points
         var strings = pointsString.Split(new[] { ',' });
         var length = strings.Length;
         var pointList = new CGPoint[length];

         // Convert points from formatted strings
         for (var i = 0; i < length; i++)
         {
            var v = strings[i].Trim();
            var s = v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // We need to hold the difference value, because the y value of the point in pattern is reversed
            pointList[i] = new CGPoint(nfloat.Parse(s[0].Trim()), yStep - nfloat.Parse(s[1].Trim()) - 1);
         }

         // Return the points
         return pointList;
      }
   }
}
