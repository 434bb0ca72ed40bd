using System.Collections.Generic;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
#if WINDOWS_UWP
using System.Drawing;
using Point = Windows.Foundation.Point;
#elif WINDOWS_PHONE
using System.Drawing;
using Point = System.Windows.Point;
#else
#endif

namespace NorvoTix.MapKit.Symbologies
{
   public abstract class PointStyle : Style
   {
      private float rotation;

      public PointStyle()
      {
         rotation = 0;
      }

      public override DimensionType DimensionType => DimensionType.Point;

      public float Rotation
      {
         get { return rotation; }
         set { rotation = value; }
      }

      /// <summary>
      /// Draw the symbol to the drawing context at given location.
      /// </summary>
      protected abstract void DrawAt(GeoPoint position, Renderer renderer);

      protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
      {
         foreach (var feature in features)
         {
            if (feature.Geometry.WellKnownType == WellKnownType.Point ||
                feature.Geometry.WellKnownType == WellKnownType.MultiPoint)
            {
               var point = feature.Geometry as GeoPoint;
               if (point != null)
               {
                  DrawAt(point, renderer);
               }

               var multiPoint = feature.Geometry as GeoMultiPoint;
               if (multiPoint != null)
               {
                  foreach (var item in multiPoint.Points)
                  {
                     DrawAt(item, renderer);
                  }
               }
            }
         }
      }

      public override void LoadFromXml(XElement state)
      {
         base.LoadFromXml(state);
         Rotation = state.ReadFloat("Rotation");
      }

      public override XElement SaveAsXml()
      {
         var state = base.SaveAsXml();
         state.AppendFloat("Rotation", Rotation);
         return state;
      }
   }
}
