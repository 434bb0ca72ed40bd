namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// 表示地图上的刷新类型
    /// </summary>
    public enum RefreshType
    {
        /// <summary>
        /// 表示刷新所有的图层之前进行几何坐标重定级
        /// </summary>
        Reposition,
        /// <summary>
        /// 表示重新绘制图层，不重定位
        /// </summary>
        Redraw,
        /// <summary>
        /// 重定位完成后进行刷新
        /// </summary>
        RepositeCompleted,
    }
}
