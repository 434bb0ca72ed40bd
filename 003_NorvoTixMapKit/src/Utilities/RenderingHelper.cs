/*
 * Runs a draw callback with a temporary drawing quality on a renderer, or a temporary rendering
 * level on a style. Each method saves the current value, swaps in the dynamic one when its rule
 * allows, invokes the callback if it is not null, and then writes the saved value back.
 */
using System;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Utilities
{
    internal static class RenderingHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UseDynamicDrawingQuality(this Renderer renderer, DrawingQuality dynamicDrawingQuality, Action drawAction)
        {
            DrawingQuality oldDrawingQuality = renderer.DrawingQuality;

            // Inherit means "keep the renderer's current quality", so that value is never applied.
            if (dynamicDrawingQuality != DrawingQuality.Inherit)
            {
                renderer.DrawingQuality = dynamicDrawingQuality;
            }

            if (drawAction != null)
            {
                drawAction();
            }

            renderer.DrawingQuality = oldDrawingQuality;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UseDynamicRenderingLevel(this Style style, RenderingLevel dynamicRenderingLevel, Action drawAction)
        {
            RenderingLevel oldRenderingLevel = style.Level;

            // Unlike the quality method, this checks the style's own level: a style with an
            // explicit level keeps it, and only an Inherit style takes the dynamic level for the
            // duration of the callback.
            if (style.Level == RenderingLevel.Inherit)
            {
                style.Level = dynamicRenderingLevel;
            }

            if (drawAction != null)
            {
                drawAction();
            }

            style.Level = oldRenderingLevel;
        }
    }
}
