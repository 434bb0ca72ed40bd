namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// A layer that draws the OpenStreetMap tiles of its <see cref="OpenStreetMapSource"/>.
    /// </summary>
    public class OpenStreetMapLayer : ServiceLayer
    {
        public OpenStreetMapLayer()
            : base(new OpenStreetMapSource())
        { }
    }
}
