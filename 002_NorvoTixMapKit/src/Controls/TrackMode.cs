namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// 表示地图要素识别模式
    /// </summary>
    public enum TrackMode
    {
        /// <summary>
        /// 识别以单击为基础，当此模式处于活动状态时，单击标识要素，双击不执行任何操作
        /// </summary>
        None, 
        /// <summary>
        /// 点模式
        /// </summary>
        Point, 
        /// <summary>
        /// 线模式
        /// </summary>
        Line, 
        /// <summary>
        /// 面模式
        /// </summary>
        Polygon, 
    }
}
