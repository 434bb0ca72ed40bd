using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Utilities
{
    internal static partial class ValidationHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckIsRendererInDrawing(Renderer renderer)
        {
            if (renderer.ResolutionX <= 0 && renderer.ResolutionY <= 0)
            {
                throw new InvalidOperationException("The DrawingContext is currently not drawing.  Please call the BeginDraw method before calling this method.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckClassBreaksAreValid(Collection<ClassBreak> classBreaks)
        {
            double previousValue = double.MinValue;

            for (int i = 1; i < classBreaks.Count - 1; ++i)
            {
                if (classBreaks[i].Value <= previousValue)
                {
                    throw new ArgumentException("The class breaks you have provided are invalid");
                }

                previousValue = classBreaks[i].Value;
            }
        }
    }
}
