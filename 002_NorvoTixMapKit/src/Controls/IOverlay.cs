using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using System;

namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// 地图解决方案接口
    /// </summary>
    public interface IOverlay : IStorable, IKey
    {
        /// <summary>
        /// 刷新该图层解决方案
        /// </summary>
        void Refresh();

        /// <summary>
        /// 使图层状态失效，重绘时将会重新绘制
        /// </summary>
        /// <param name="refreshType">刷新类型</param>
        void Refresh(RefreshType refreshType);

        /// <summary>
        /// 根据地图信息绘制该图层解决方案
        /// </summary>
        /// <param name="mapInfo">地图信息</param>
        void Draw(MapInfo mapInfo);

        /// <summary>
        /// 获取该图层解决方案的边界范围
        /// </summary>
        /// <returns>边界范围</returns>
        GeoBound GetBound();

        /// <summary>
        /// 使图层状态失效，重绘时将会重新绘制
        /// </summary>
        void Invalidate();

        /// <summary>
        /// 获取和设置该图层解决方案的名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 显示地图的最大范围, 默认为<see cref="GeoBound.Maximum"/>。如果视窗范围超过该值则不显示地图
        /// </summary>
        GeoBound MaxBound { get; set; }
        /// <summary>
        /// 获取或设置地图是否显示
        /// </summary>
        /// <remarks>
        /// true表示显示，false表示隐藏
        /// </remarks>
        bool IsVisible { get; set; }

        /// <summary>
        /// 获取或设置地图的绘制质量设置
        /// </summary>
        DrawingQuality DrawingQuality { get; set; }

        /// <summary>
        /// 绘图进度改变事件
        /// </summary>
        event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged;
    }
}
