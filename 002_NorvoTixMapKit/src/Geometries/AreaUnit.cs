namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示面积的单位。
    /// </summary>
    public enum AreaUnit
    {
        /// <summary>
        /// 以英亩为单位。
        /// </summary>
        Acres,
        /// <summary>
        /// 以平方米为单位。
        /// </summary>
        SquareMeters,
        /// <summary>
        /// 以公顷为单位。
        /// </summary>
        Hectares,
        /// <summary>
        /// 以平方英尺为单位。
        /// </summary>
        SquareFeet,
        /// <summary>
        /// 以平方公里为单位。
        /// </summary>
        SquareKilometers,
        /// <summary>
        /// 以平方英里为单位。
        /// </summary>
        SquareMiles, 
        /// <summary>
        /// 以平方美国测量英尺为单位。
        /// </summary>
        SquareUsSurveyFeet,
        /// <summary>
        /// 以平方码为单位。
        /// </summary>
        SquareYards,
    }
}
