namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    ///  表示表示空间坐标系统测量单位
    /// </summary>
    /// <remarks>
    /// 该类的主要用途是区分由度测量的角度坐标系统和由米 测量的线性坐标系统
    /// </remarks>
    public enum GeoUnit
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown,
        /// <summary>
        /// 度
        /// </summary>
        Degree,
        /// <summary>
        /// 米
        /// </summary>
        Meter,
        /// <summary>
        /// 英尺
        /// </summary>
        Feet
    }
}
