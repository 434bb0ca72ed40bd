namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示地理要素的具体类型
    /// </summary>
    public enum WellKnownType
    {
        /// <summary>
        /// 未知类型
        /// </summary>
        Unknown, 
        /// <summary>
        /// 点类型
        /// </summary>
        Point,
        /// <summary>
        /// 线类型
        /// </summary>
        LineString,
        /// <summary>
        /// 面类型
        /// </summary>
        Polygon,
        /// <summary>
        /// 多点类型
        /// </summary>
        MultiPoint,
        /// <summary>
        /// 多线类型
        /// </summary>
        MultiLineString,
        /// <summary>
        /// 多面类型
        /// </summary>
        MultiPolygon,
        /// <summary>
        /// 集合类型
        /// </summary>
        GeometryCollection
    };
}
