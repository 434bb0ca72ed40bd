namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 表示要素的绘制方式
    /// </summary>
    public enum DrawingFilterResult
    {
        /// <summary>
        /// 要素将完整绘制出来
        /// </summary>
        Include, 
        /// <summary>
        /// 要素将以简化的方式绘制，例如，默认情况下可能以点的方式绘制
        /// </summary>
        IncludeSimplified, 
        /// <summary>
        /// 该要素不绘制
        /// </summary>
        Exclude
    }
}
