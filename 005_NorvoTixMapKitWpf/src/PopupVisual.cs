/*
 * Draws with aliased edges, so outlines render without antialiasing.
 */
using System.Windows.Media;

namespace NorvoTix.MapKit.Wpf
{
    internal class PopupVisual : DrawingVisual
    {
        public PopupVisual()
        {
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }
    }
}
