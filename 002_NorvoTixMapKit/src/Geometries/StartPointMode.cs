namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示创建面时，从头开始还是从尾部结束
    /// </summary>
    public enum StartPointMode
    {
        /// <summary>
        /// 从开始
        /// </summary>
        First, 
        /// <summary>
        /// 从结束
        /// </summary>
        Last
    }
}
