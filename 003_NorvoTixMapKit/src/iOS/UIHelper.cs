/*
 * Adds an extension method that detaches and disposes every subview of a view.
 */
using UIKit;

using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.iOS
{
   internal static class UIHelper
   {
      public static void ClearSubviews(this UIView view)
      {
         // Iterates backwards so each index stays valid as removals shrink the subview list.
         for (int i = view.Subviews.Length - 1; i >= 0; i--)
         {
            var subview = view.Subviews[i];
            subview.RemoveFromSuperview();
            subview.Dispose();
         }  
      }
   }
}
