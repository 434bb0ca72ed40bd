namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// 表示地图在拖动时瓦块的动态图版获取策略。
    /// </summary>
    public enum PanningTilesStrategy
    {
        /// <summary>
        /// 不断增加新的瓦块。
        /// </summary>
        /// <remarks>
        ///  当平移瓦片模式时，请求新的瓦块并累加现有的瓦片。
        ///  当平移瓦片模式结束时，没有画的瓦片被删除。
        /// </remarks>
        KeepAddingNewTiles,
        /// <summary>
        /// 保留现有瓦块
        /// </summary>
        /// <remarks>
        /// 当平移瓦片模式时，只画内存中已有的瓦片。
        /// </remarks>
        KeepExistingTiles,
    }
}
