using System.Windows;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Layout helpers for the map's template parts.
    /// </summary>
    internal static class LayoutExtensions
    {
        /// <summary>
        /// An element read before its first layout pass (for example a map zoomed right after it is
        /// created) has no actual size yet; a layout pass gives it one.
        /// </summary>
        public static void ValidateHasActualSize(this FrameworkElement element)
        {
            if (element.ActualWidth == 0 || element.ActualHeight == 0)
            {
                element.UpdateLayout();
            }
        }
    }
}
