namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 谷歌地图数据类型
    /// </summary>
    public enum GoogleMapsType
    {
        /// <summary>
        /// 路线地图
        /// </summary>
        RoadMap, 
        /// <summary>
        /// 卫星影
        /// </summary>
        Satellite, 
        /// <summary>
        /// 地理地图
        /// </summary>
        Terrain, 
        /// <summary>
        /// 混合地图，包括卫星影像和地名标注
        /// </summary>
        Hybrid
    }
}
