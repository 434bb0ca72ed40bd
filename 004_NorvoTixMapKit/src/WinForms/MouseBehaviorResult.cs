using System;
using NorvoTix.MapKit.Controls;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// MouseBehavior的处理结果
    /// </summary>
    public class MouseBehaviorResult
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MouseBehaviorResult()
        {
            // Defaults mean "not handled, no redraw, view unchanged"; a hook that does nothing can
            // return this object as is.
            this.Handled = false;
            this.NeedToRefresh = false;
            // Null means the view is left unchanged; a value asks the caller to move the map to
            // this range.
            this.Viewport = null;
        }

        /// <summary>
        /// 获取或设置是否已经处理了事件
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// 获取或设置是否需要重绘地图
        /// </summary>
        public bool NeedToRefresh { get; set; }

        /// <summary>
        /// 获取或设置是否本次操作之后需要设置客户区的图像失效
        /// </summary>
        public bool IsInvalidate { get; set; }

        /// <summary>
        /// 获取或设置本次操作之后地图的新的视野范围
        /// </summary>
        public MapViewport? Viewport { get; set; }

        /// <summary>
        /// 获取或设置延迟重绘的时间间隔
        /// </summary>
        public TimeSpan? RefreshDelay { get; set; }
    }
}
