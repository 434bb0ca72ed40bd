namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示多边形定向顺序的顺时针和逆时针指定。
    /// </summary>
    public enum CircularDirection
    {
        /// <summary>
        /// 默认方向，通常由相应的格式定义。要素类将默认方向代码存储在其格式中。
        /// 通常，默认方向与部分类型相关。格式的外部边界和内部边界通常以相反方向进行定义。
        /// </summary>
        Default,
        /// <summary>
        /// 顺时针方向。指定方位顺序是否按顺时针方向移动存储多边形的形状。
        /// </summary>
        Clockwise,
        /// <summary>
        /// 逆时针方向。指定方位顺序是否按逆时针方向移动存储多边形的形状。
        /// </summary>
        Counterclockwise, 
    }
}
