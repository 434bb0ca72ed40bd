using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using System.Collections.ObjectModel;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 表示WMTS瓦块矩阵集
    /// </summary>
    public class WmtsTileMatrixSetInfo : IKey
    {
        /// <summary>
        /// 初始化<see cref="WmtsTileMatrixSetInfo"/>类的新实例
        /// </summary>
        /// <param name="id">瓦块矩阵集标识</param>
        /// <param name="srid">坐标参考系编号</param>
        /// <param name="unit">坐标单位</param>
        public WmtsTileMatrixSetInfo(string id, int srid, GeoUnit unit)
        {
            Id = id;
            Srid = srid;
            this.Unit = unit;
            // The collection starts empty and its setter is private, so callers add matrices to it
            // rather than replace it.
            TileMatrixes = new Collection<TileMatrix>();
        }

        /// <summary>
        /// 获取或设置瓦块矩阵集标识
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 获取或设置坐标参考系编号
        /// </summary>
        public int Srid { get; set; }

        /// <summary>
        /// 获取或设置坐标单位
        /// </summary>
        public GeoUnit Unit { get; set; }

        /// <summary>
        /// 获取瓦块矩阵集合
        /// </summary>
        public Collection<TileMatrix> TileMatrixes { get; private set; }

        /// <summary>
        /// 获取该瓦块矩阵集的键值
        /// </summary>
        /// <returns>瓦块矩阵集标识</returns>
        public string GetKey()
        {
            // The key is Id as read at call time, so changing Id later changes the key.
            return Id;
        }
    }
}
