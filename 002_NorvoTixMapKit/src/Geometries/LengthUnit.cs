namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示长度、半径以及距离的测量单位。
    /// </summary>
    public enum LengthUnit
    {
        /// <summary>
        /// 以米为单位。
        /// </summary>
        Meter, 
        /// <summary>
        /// 以英尺为单位。
        /// </summary>
        Feet, 
        /// <summary>
        /// 以公里为单位。
        /// </summary>
        Kilometer, 
        /// <summary>
        /// 以英里为单位。
        /// </summary>
        Mile, 
        /// <summary>
        /// 以美国测量英尺为单位。
        /// </summary>
        UsSurveyFeet,
        /// <summary>
        /// 以码为单位。
        /// </summary>
        Yard,
    }
}
