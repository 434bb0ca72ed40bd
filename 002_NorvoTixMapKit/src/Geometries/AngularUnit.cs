namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示以弧度或度为单位的角度单位。
    /// </summary>
   public enum AngularUnit
    {
        /// <summary>
        /// 以度为单位。
        /// </summary>
        Degree,
        /// <summary>
        /// 以弧度为单位。
        /// </summary>
        Radian
    }
}
