using System.Drawing;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// The Graphics a <see cref="GraphicsRenderer"/> draws into, with the pixel size of the area
    /// drawn.
    /// </summary>
    internal class GraphicsRenderTarget
    {
        public GraphicsRenderTarget(Graphics graphics, int width, int height)
        {
            Graphics = graphics;
            Width = width;
            Height = height;
        }

        public Graphics Graphics { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }
}
