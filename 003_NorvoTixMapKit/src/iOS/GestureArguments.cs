/*
 * Bundles the map state and the UIKit gesture recognizer that raised an event, so each
 * GestureBehavior handler receives both in one argument; both properties stay settable after
 * construction.
 */
using UIKit;

using NorvoTix.MapKit.Controls;

namespace NorvoTix.MapKit.iOS
{
   public class GestureArguments
   {
      private MapInfo mapInfo;

      private UIGestureRecognizer gestureRecognizer;

      public GestureArguments(MapInfo mapInfo, UIGestureRecognizer gestureRecognizer)
      {
         this.MapInfo = mapInfo;
         this.GestureRecognizer = gestureRecognizer;
      }

      public MapInfo MapInfo
      {
         get { return mapInfo; }
         set { mapInfo = value; }
      }

      public UIGestureRecognizer GestureRecognizer
      {
         get { return gestureRecognizer; }
         set { gestureRecognizer = value; }
      }
   }
}
