/*
 * Carries a gesture handler's outcome: whether it handled the event, whether a refresh is wanted,
 * and an optional new viewport with an animation duration.
 */
using NorvoTix.MapKit.Controls;

namespace NorvoTix.MapKit.iOS
{
   public class GestureBehaviorResult
   {
      private bool handled;

      private bool needToRefresh;

      private MapViewport? viewport;

      private double viewportAnimationDuration;

      /// <summary>
      /// These defaults mean not handled, no refresh, no viewport and zero duration, which is what
      /// every base GestureBehavior handler returns.
      /// </summary>
      public GestureBehaviorResult()
      {
         Handled = false;
         NeedToRefresh = false;
         Viewport = null;
         ViewportAnimationDuration = 0;
      }

      public bool Handled
      {
         get { return handled; }
         set { handled = value; }
      }

      public bool NeedToRefresh
      {
         get { return needToRefresh; }
         set { needToRefresh = value; }
      }

      public MapViewport? Viewport
      {
         get { return viewport; }
         set { viewport = value; }
      }

      public double ViewportAnimationDuration
      {
         get { return viewportAnimationDuration; }
         set { viewportAnimationDuration = value; }
      }
   }
}
