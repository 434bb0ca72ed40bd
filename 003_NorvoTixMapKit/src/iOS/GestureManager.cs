/*
 * Attaches UIKit gesture recognizers to a view and turns their callbacks into six Action
 * delegates. Long press, pan, pinch and rotation share one handler that maps recognizer state to
 * TouchDown, TouchMove or TouchUp. Single and double taps share another handler that chooses Tap
 * or DoubleTap. The delegates are called directly, so each one a gesture can reach must be
 * assigned before the view receives touches.
 */
using System;

using UIKit;

namespace NorvoTix.MapKit.iOS
{
   internal class GestureManager
   {
      public Action<UIGestureRecognizer> LongPress;
      public Action<UIGestureRecognizer> Tap;
      public Action<UIGestureRecognizer> DoubleTap;
      public Action<UIGestureRecognizer> TouchMove;
      public Action<UIGestureRecognizer> TouchDown;
      public Action<UIGestureRecognizer> TouchUp;

      public GestureManager(UIView view)
      {
         UIPinchGestureRecognizer pinch = new UIPinchGestureRecognizer(GestureHandler);
         // Lets pinch run alongside the other recognizers, such as pan, instead of excluding them.
         pinch.ShouldRecognizeSimultaneously =
            (gestureRecognizer, otherGestureRecognizer) =>
            {
               return true;
            };
         view.AddGestureRecognizer(new UILongPressGestureRecognizer(GestureHandler));
         view.AddGestureRecognizer(new UIPanGestureRecognizer(GestureHandler));
         view.AddGestureRecognizer(pinch);
         view.AddGestureRecognizer(new UIRotationGestureRecognizer(GestureHandler));

         UITapGestureRecognizer tapGesture = new UITapGestureRecognizer(TapGestureHandler) 
         { 
            NumberOfTapsRequired = 1, 
            DelaysTouchesBegan = true 
         };

         UITapGestureRecognizer doubleTapGesture = new UITapGestureRecognizer(TapGestureHandler) 
         { 
            NumberOfTapsRequired = 2, 
            DelaysTouchesBegan = true 
         };

         // A single tap fires only after the double-tap recognizer fails, so a double tap never
         // also raises Tap, at the cost of a delay before Tap.
         tapGesture.RequireGestureRecognizerToFail(doubleTapGesture);

         view.AddGestureRecognizer(tapGesture);
         view.AddGestureRecognizer(doubleTapGesture);
      }

      private void TapGestureHandler(UITapGestureRecognizer recognizer)
      {
         // Both tap recognizers use this handler, so the required tap count is what tells them
         // apart.
         if (recognizer.NumberOfTapsRequired == 1)
            Tap(recognizer);
         else if (recognizer.NumberOfTapsRequired == 2)
            DoubleTap(recognizer);
      }

      private void GestureHandler(UIGestureRecognizer recognizer)
      {
         switch (recognizer.State)
         {
            case UIGestureRecognizerState.Began:
               TouchDown(recognizer);

               // A long press that begins raises both TouchDown and LongPress.
               if (recognizer is UILongPressGestureRecognizer)
                  LongPress(recognizer);
               break;
            case UIGestureRecognizerState.Changed:
               TouchMove(recognizer);
               break;
            case UIGestureRecognizerState.Ended:
               TouchUp(recognizer);
               break;
            // Every other state, including cancelled and failed, is also reported as TouchUp so
            // behaviors still see the gesture end.
            default:
               TouchUp(recognizer);
               break;
         }
      }
   }
}
