/*
 * Runs frame-by-frame animations on a repeating NSTimer at a fixed 60 frames per second, and uses
 * that to move a map viewport to a new center and scale. The viewport overload computes the start
 * and change of scale, center X and center Y up front. It then hands the generic overload a tick
 * callback that eases each value along an ease-out quadratic curve. Both overloads return at once,
 * and the ticks arrive later on the run loop the timer is scheduled on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Foundation;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Animations
{
    public static class EaseFuncAnimator
    {
        private static double fps = 60;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RunAsync(double duration, Action<int, int> tick, CancellationTokenSource cancellation)
        {
            if (tick == null)
            {
                return;
            }

            // At 60 fps the interval is about 16.7 ms, so a 500 ms duration gives roughly 30
            // steps.
            double interval = 1000.0 / fps;
            // Durations shorter than one interval still give one step, so tick runs once on the
            // target.
            int steps = Math.Max(1, (int)(duration / interval));
            // The timer callback captures i and advances it once per tick, so tick sees 1, 2, up
            // to steps, and the last call has i equal to steps.
            int i = 1;

            NSTimer.CreateRepeatingScheduledTimer(
                TimeSpan.FromMilliseconds(interval), t =>
                {
                    if (cancellation != null && cancellation.IsCancellationRequested)
                    {
                        // Cancellation stops the timer, and the current tick does not run.
                        t.Invalidate();
                        return;
                    }

                    tick((int)i, (int)steps);

                    // The timer stops after the tick for the final step, so no further callbacks
                    // run.
                    if (++i > steps)
                    {
                        t.Invalidate();
                    }
                });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RunAsync(double duration, MapViewport fromViewport, MapViewport toViewport, Action<MapViewport> viewportChanged,
            CancellationTokenSource cancellation = null)
        {
            double scaleFrom = fromViewport.WorldScale;
            double scaleChange = toViewport.WorldScale - scaleFrom;

            double xFrom = fromViewport.WorldCenter.X;
            double xChange = toViewport.WorldCenter.X - xFrom;

            double yFrom = fromViewport.WorldCenter.Y;
            double yChange = toViewport.WorldCenter.Y - yFrom;

            EaseFuncMethod easeFunc = EaseFuncMethods.EaseOutQuad;

            // EaseOutQuad returns the full change when i equals step, so the final tick yields
            // exactly the target scale and center.
            RunAsync(duration, (i, step) =>
            {
                double scale = easeFunc.GetCurrent(i, 0, scaleChange, step) + scaleFrom;
                double x = easeFunc.GetCurrent(i, 0, xChange, step) + xFrom;
                double y = easeFunc.GetCurrent(i, 0, yChange, step) + yFrom;

                // Each interim viewport keeps the target's rotation.
                viewportChanged?.Invoke(new MapViewport(new GeoPoint(x, y), scale, toViewport.Rotation));
            }, cancellation);
        }
    }

    public abstract class EaseFuncMethod
    {
        public abstract double GetCurrent(double t, double b, double c, double d);
    }

    public class EaseOutQuadFuncMethod : EaseFuncMethod
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override double GetCurrent(double t, double b, double c, double d)
        {
            // This scales t to a fraction of d and applies -c·t·(t−2)+b. With d = 4 and t = 2 it
            // gives 0.75c + b, so values move fast early and slowly near the end, reaching b + c
            // at t = d.
            return -c * (t /= d) * (t - 2) + b;
        }
    }

    public static class EaseFuncMethods
    {
        private static EaseFuncMethod easeOut = new EaseOutQuadFuncMethod();

        public static EaseFuncMethod EaseOutQuad
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return easeOut; }
        }
    }
}
