namespace NorvoTix.MapKit.Layers {
    /// <summary>
    /// The shape type codes of the .shp and .shx headers and records; NullShape is 0, so an unset
    /// ShapefileType is NullShape.
    /// </summary>
    public enum ShapefileType : int {
        NullShape = 0x0,
        Point = 0x1,
        PolyLine = 0x3,
        Polygon = 0x5,
        MultiPoint = 0x8
    }
}
