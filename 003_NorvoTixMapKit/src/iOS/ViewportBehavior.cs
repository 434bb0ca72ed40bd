/*
 * Turns pan, pinch and double-tap gestures into new map viewports, keeping the current rotation.
 * Pan shifts the center by the finger movement, and pinch zooms around the pinch point. Double tap
 * halves the scale toward the tapped point with an animation. Each result carries the viewport for
 * the caller to apply.
 */
using System;

using CoreGraphics;

using UIKit;

using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.iOS
{
   public class ViewportBehavior : GestureBehavior
   {
      public ViewportBehavior()
      {
         // A fixed name replaces the base constructor's GUID, so every instance of this class
         // shares one key.
         Name = "ViewportBehavior";
      }

      public override GestureBehaviorResult OnTouchMove(GestureArguments e)
      {
         var result = base.OnTouchMove(e);

         if (e.GestureRecognizer != null)
         {
            if (e.GestureRecognizer is UIPanGestureRecognizer)
            {
               UIPanGestureRecognizer pan = (UIPanGestureRecognizer)e.GestureRecognizer;

               double resolution = GeoConversion.ConvertToResolution(
                  e.MapInfo.CurrentScale,
                  e.MapInfo.MapUnit);

               CGPoint p = pan.TranslationInView(this.Container.Superview);

               // X is negated and Y is not because screen Y grows downward. With a resolution of 2
               // and a 10-point drag to the right, the center moves 20 units left, so the map
               // follows the finger.
               double distanceX = resolution * -p.X;
               double distanceY = resolution * p.Y;

               GeoCoordinate center = e.MapInfo.CurrentCenter.ToCoordinate();
               center.X += distanceX;
               center.Y += distanceY;

               var viewport = new MapViewport(
                  new GeoPoint(center),
                  e.MapInfo.CurrentScale,
                  e.MapInfo.Rotation);

               result.Viewport = viewport;

               // Resetting the translation makes each Changed event report only the movement since
               // the previous one, so no offset is applied twice.
               pan.SetTranslation(CGPoint.Empty, this.Container.Superview);
            }
            else if (e.GestureRecognizer is UIPinchGestureRecognizer)
            {
               UIPinchGestureRecognizer pinch = (UIPinchGestureRecognizer)e.GestureRecognizer;

               nfloat scale = pinch.Scale;

               GeoPoint center = e.MapInfo.CurrentCenter;
               double newResolution = e.MapInfo.CurrentScale / scale;
               CGPoint locationInFrame = pinch.LocationInView(this.Container.Superview);

               var coordinate = GeoConversion.ConvertToWorldCoordinate(
                  new ScreenCoordinateF(
                     (float)locationInFrame.X,
                     (float)locationInFrame.Y),
                  e.MapInfo.CurrentBound,
                  e.MapInfo.ScreenWidth,
                  e.MapInfo.ScreenHeight);

               // scaleRatio equals 1 / pinch.Scale, and the transform scales the center about the
               // pinch point. For example, Scale 2 gives a ratio of 0.5, so center (0,0) with
               // pinch point (100,0) moves to (50,0).
               var scaleRatio = newResolution / e.MapInfo.CurrentScale;
               CGAffineTransform scaleTransform = new CGAffineTransform(
                  (nfloat)scaleRatio, 0, 0, (nfloat)scaleRatio,
                  (nfloat)(1 - scaleRatio) * (nfloat)coordinate.X,
                  (nfloat)(1 - scaleRatio) * (nfloat)coordinate.Y);

               CGPoint newCenter = scaleTransform.TransformPoint(new CGPoint(center.X, center.Y));

               var viewport = new MapViewport(
                  new GeoPoint(newCenter.X, newCenter.Y),
                  newResolution,
                  e.MapInfo.Rotation);
               result.Viewport = viewport;

               // Resetting Scale to 1 keeps each event's zoom relative to the previous event
               // rather than to the start of the gesture.
               pinch.Scale = 1;
            }
         }
         return result;
      }

      public override GestureBehaviorResult OnDoubleTap(GestureArguments e)
      {
         var result = base.OnDoubleTap(e);
         CGPoint locationInFrame = e.GestureRecognizer.LocationInView(this.Container.Superview);

         var coordinate = GeoConversion.ConvertToWorldCoordinate(
            new ScreenCoordinateF(
               (float)locationInFrame.X,
               (float)locationInFrame.Y),
            e.MapInfo.DrawingBound,
            e.MapInfo.ScreenWidth,
            e.MapInfo.ScreenHeight);

         // A ratio of 0.5 halves the scale value, and the tapped world point anchors the new
         // center. Within this class, only double tap marks the result as handled.
         double ratio = 0.5;
         var centerPoint = GeoCommonHelper.GetWorldCenterAfterZooming(e.MapInfo.CurrentCenter, ratio, new GeoPoint(coordinate));

         var viewport = new MapViewport(
            centerPoint,
            e.MapInfo.CurrentScale * ratio,
            e.MapInfo.Rotation);
         result.Viewport = viewport;
         result.ViewportAnimationDuration = 200;
         result.Handled = true;

         return result;
      }
   }
}
