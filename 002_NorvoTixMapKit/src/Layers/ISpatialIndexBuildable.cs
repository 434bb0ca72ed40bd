using System;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Data;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 可构建的空间索引接口
    /// </summary>
    public interface ISpatialIndexBuildable
    {
        /// <summary>
        /// 构建数据集的索引
        /// </summary>
        event EventHandler<BuildingSpatialIndexProgressChangedEventArgs> BuildingSpatialIndexProgressChanged;

        /// <summary>
        /// 构建数据集的索引
        /// </summary>
        void BuildIndex();

        /// <summary>
        /// 构建数据集的索引
        /// </summary>
        /// <param name="overwrite"> 如果索引已存在，是否覆盖，如果覆盖，则重建的是索引，否则将清空再插入</param>
        void BuildIndex(bool overwrite);
    }
}
