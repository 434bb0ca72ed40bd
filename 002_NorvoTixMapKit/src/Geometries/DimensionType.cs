namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示空间维度的类型
    /// </summary>
    public enum DimensionType
    {
        /// <summary>
        /// 不明维度
        /// </summary>
        Unknown, 
        /// <summary>
        /// 点
        /// </summary>
        Point,
        /// <summary>
        /// 线
        /// </summary>
        Linear,
        /// <summary>
        /// 面
        /// </summary>
        Area,
        /// <summary>
        /// 混合
        /// </summary>
        Hybrid
    }
}
