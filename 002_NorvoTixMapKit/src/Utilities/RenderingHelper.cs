/*
 * Runs a drawing action with a renderer setting or style level changed for that call only, then
 * puts the saved value back after the action returns.
 */
using System;
using System.Runtime.CompilerServices;

using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Utilities
{
    internal static class RenderingHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawWithDrawingQuality(this Renderer renderer, DrawingQuality drawingQuality, Action drawingAction)
        {
            DrawingQuality oldDrawingQuality = renderer.DrawingQuality;
            // Inherit here means keep the renderer's current quality, so only a concrete quality
            // replaces it while the action runs.
            if (drawingQuality != DrawingQuality.Inherit) renderer.DrawingQuality = drawingQuality;
            if (drawingAction != null) drawingAction();
            renderer.DrawingQuality = oldDrawingQuality;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyWithRenderingLevel(this Style style, RenderingLevel renderingLevel, Action drawingAction)
        {
            RenderingLevel oldRenderingLevel = style.Level;
            // Unlike drawing quality, the check is on the style's own level: a style with a set
            // level keeps it and the passed level is ignored.
            if (style.Level == RenderingLevel.Inherit) style.Level = renderingLevel;
            if (drawingAction != null) drawingAction();
            style.Level = oldRenderingLevel;
        }
    }
}
