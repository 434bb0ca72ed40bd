namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 表示WMTS瓦块矩阵的行列范围
    /// </summary>
    public class WmtsTileMatrixLimitsInfo
    {
        /// <summary>
        /// 初始化<see cref="WmtsTileMatrixLimitsInfo"/>类的新实例
        /// </summary>
        /// <param name="id">瓦块矩阵标识</param>
        /// <param name="minTileRow">最小行号</param>
        /// <param name="maxTileRow">最大行号</param>
        /// <param name="minTileCol">最小列号</param>
        /// <param name="maxTileCol">最大列号</param>
        public WmtsTileMatrixLimitsInfo(string id, int minTileRow, int maxTileRow, int minTileCol, int maxTileCol)
        {
            // Values are stored as given with no checks, so callers must keep each minimum at or
            // below its maximum.
            Id = id;
            // Arguments go rows then columns; swapping them still compiles because all four are
            // int.
            MinTileRow = minTileRow;
            MaxTileRow = maxTileRow;
            MinTileCol = minTileCol;
            MaxTileCol = maxTileCol;
        }

        /// <summary>
        /// 获取或设置瓦块矩阵标识
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 获取或设置这些范围所属链接的瓦块矩阵集标识
        /// </summary>
        public string TileMatrixSet { get; set; }

        /// <summary>
        /// 获取或设置最小行号
        /// </summary>
        public int MinTileRow { get; set; }

        /// <summary>
        /// 获取或设置最大行号
        /// </summary>
        public int MaxTileRow { get; set; }

        /// <summary>
        /// 获取或设置最小列号
        /// </summary>
        public int MinTileCol { get; set; }

        /// <summary>
        /// 获取或设置最大列号
        /// </summary>
        public int MaxTileCol { get; set; }
    }
}
