namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 枚举 Bing地图服务类型。
    /// </summary>
    public enum BingMapsType
    {
        /// <summary>
        /// 获取社会镜像路线地图图像。
        /// </summary>
        Road, 
        /// <summary>
        /// 使用标签覆盖来获取航空影像。
        /// </summary>
        AerialWithLabels, 
        /// <summary>
        /// 获取卫星影像。
        /// </summary>
        Aerial
    }
}
