namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示简化算法类型
    /// </summary>
    public enum SimplificationType
    {
        /// <summary>
        /// 拓扑结构维护类型
        /// </summary>
        TopologyPreserving,
        /// <summary>
        /// Douglas-Peucker算法
        /// </summary>
        DouglasPeucker,
        /// <summary>
        /// Visvalingam-Whyatt算法
        /// </summary>
        VisvalingamWhyatt
    }
}
