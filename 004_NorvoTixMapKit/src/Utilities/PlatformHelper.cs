/*
 * Detects the Mono runtime by checking whether type Mono.Runtime resolves.
 */
using System;

namespace NorvoTix.MapKit.Utilities
{
    internal static class PlatformHelper
    {
        public static bool IsMono()
        {
            return (Type.GetType("Mono.Runtime") != null);
        }
    }
}
