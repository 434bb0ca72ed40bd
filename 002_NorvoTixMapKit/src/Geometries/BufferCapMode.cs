using System;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示线的端点形状的样式。
    /// </summary>
    /// <remarks>
    /// 当使用 <see cref="Geometry.Buffer(double)"/> 方法缓存线、面时，可以指定该缓存的末端形状。
    /// </remarks>
    public enum BufferCapMode
    {
        /// <summary>
        /// 将BuffCap形状设置为默认值（由缓冲区操作的实现定义）
        /// </summary>
        Default,
        /// <summary>
        /// 偏移曲线方法（真实缓冲区）
        /// </summary>
        Flat,
        /// <summary>
        /// 一个外向的半圆（由采样控制的弧线段）
        /// </summary>
        Round,
        /// <summary>
        /// 连接每个可用端的端点
        /// </summary>
        Triangle,
        /// <summary>
        /// 向外延伸数距离的矩形角
        /// </summary>
        Square,
    }
}
