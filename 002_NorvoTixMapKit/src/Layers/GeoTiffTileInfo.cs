namespace NorvoTix.MapKit.Layers
{
    using Symbologies;

    /// <summary>
    /// The state of one drawing task of a tiled GeoTIFF: the tile position it reads, where the
    /// tiles end, and where its part goes on the whole image.
    /// </summary>
    internal class GeoTiffTileInfo
    {
        public GeoTiffTileInfo(int screenX, int screenY, int screenStartX, int screenStartY, int screenEndX, int screenEndY, float screenStartPositionX, float screenStartPositionY, float mainImageWidth, float mainImageHeight, Renderer mainRenderer)
        {
            this.ScreenX = screenX;
            this.ScreenY = screenY;
            this.ScreenEndX = screenEndX;
            this.ScreenEndY = screenEndY;
            this.ScreenStartPositionX = screenStartPositionX;
            this.ScreenStartPositionY = screenStartPositionY;
            this.MainImageWidth = mainImageWidth;
            this.MainImageHeight = mainImageHeight;
            this.MainRenderer = mainRenderer;
        }

        public int ScreenX { get; set; }

        public int ScreenY { get; set; }

        public int ScreenEndX { get; }

        public int ScreenEndY { get; }

        public float ScreenStartPositionX { get; }

        public float ScreenStartPositionY { get; }

        public float MainImageWidth { get; }

        public float MainImageHeight { get; }

        public Renderer MainRenderer { get; }
    }
}
