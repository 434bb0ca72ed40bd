using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
#if XAMARIN_FORMS
using Point = NorvoTix.MapKit.Geometries.GeoPoint;
#elif WINDOWS_UWP
using Windows.Foundation;
using Windows.UI.Xaml.Media.Imaging;
#elif WINDOWS_PHONE
using Windows.Foundation;
using Windows.UI.Xaml.Media.Imaging;
#else
#endif

namespace NorvoTix.MapKit.Symbologies
{
   public abstract class GeoBrush : IStorable
   {
      public virtual void LoadFromXml(XElement state)
      {
         // Do nothing
      }

      public virtual XElement SaveAsXml()
      {
         return StorageHelper.CreateObjectRoot(this, "GeoBrush");
      }

      public abstract GeoBrush Clone();

      public abstract bool IsEmpty { get; }

      public static GeoBrush GetRandom()
      {
         return GetRandom(255);
      }

      public static GeoBrush GetRandom(byte alpha)
      {
         return new GeoSolidBrush(GeoColor.GetRandom(alpha));
      }
   }
}
