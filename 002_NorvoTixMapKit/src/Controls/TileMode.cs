namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// 表示地图呈现使用的模式
    /// </summary>
    public enum TileMode
    {
        /// <summary>
        /// 以大瓦块显示整个地图，背景地图和数据图层是一体的
        /// </summary>
        MultiTile, 
        /// <summary>
        /// 每一个背景动态为一个瓦块
        /// </summary>
        SingleTile, 
    }
}
