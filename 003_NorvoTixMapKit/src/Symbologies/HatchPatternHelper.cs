using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using CoreGraphics;
using XPathExtensions = System.Xml.XPath.Extensions;

#if WINDOWS_UWP || WINDOWS_PHONE
using Point = Windows.Foundation.Point;
using DrawingPoint = Windows.Foundation.Point;
using Windows.UI.Xaml.Media.Imaging;
#else
using UIKit;
using DrawingPoint = CoreGraphics.CGPoint;
#endif

namespace NorvoTix.MapKit.Symbologies
{
   [Obfuscation]
   internal static class HatchPatternHelper
   {
      private static readonly XDocument patternXDocument;

      private static readonly Dictionary<GeoHatchStyle, CGPattern> cgPatternCache;

      static HatchPatternHelper()
      {
         cgPatternCache = new Dictionary<GeoHatchStyle, CGPattern>();

         var fullResourceName = "NorvoTix.MapKit.Symbologies.Hatches.HatchStylePattern.xml";

         var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fullResourceName);
         patternXDocument = XDocument.Load(stream);
      }

      internal static CGPattern GetPattern(GeoHatchStyle hatchStyle)
      {
         CGPattern cgPattern = null;

         if (cgPatternCache.ContainsKey(hatchStyle))
         {
            cgPattern = cgPatternCache[hatchStyle];
         }

         if (cgPattern == null)
         {
            var path = string.Format("HatchStylePatterns/{0}", hatchStyle);
            var patternElement = XPathExtensions.XPathSelectElement(patternXDocument, path);

            var hatchPattern = new HatchPattern(patternElement);
            cgPattern = hatchPattern.Pattern;
            cgPatternCache[hatchStyle] = cgPattern;
         }

         return cgPattern;
      }
   }
}
