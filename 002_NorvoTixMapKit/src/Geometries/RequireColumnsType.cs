namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示是否需要属性
    /// </summary>
    public enum RequireColumnsType
    {
        /// <summary>
        /// 不需要属性
        /// </summary>
        None, 
        /// <summary>
        /// 需要所有属性
        /// </summary>
        All
    }
}
