namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示度分格式
    /// </summary>
    /// <remarks>
    /// 度分格式分为多种格式，例如：
    /// DDD D：度用小数形式表示 
    /// DDD MM.MMM M：度分用小数形式表示 
    /// DDD MM SS.SS S：度分秒用小数形式表示
    /// </remarks>
    public enum DecimalDegreeFormat
    {
        /// <summary>
        /// 度 度分 度分秒
        /// </summary>
        DegreesMinutesSeconds, 
        /// <summary>
        /// 度 度分
        /// </summary>
        DegreesMinutes
    }
}
