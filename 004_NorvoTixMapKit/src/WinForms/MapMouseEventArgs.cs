using System;
using System.Windows.Forms;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// 地图鼠标事件参数
    /// </summary>
    public class MapMouseEventArgs : EventArgs
    {
        /// <summary>
        /// Wheel delta for this event; stays 0 when built through the constructor that takes no
        /// delta.
        /// </summary>
        private int _delta;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MapMouseEventArgs(ScreenCoordinateF screenCoordinate, GeoCoordinate worldCoordinate, MouseButtons mouseButtons)
            : this(screenCoordinate, worldCoordinate, mouseButtons, 0)
        {            
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MapMouseEventArgs(ScreenCoordinateF screenCoordinate, GeoCoordinate worldCoordinate, MouseButtons mouseButtons, int delta)
        {
            // Only the backing field is set here; the other three values go straight into
            // auto-properties.
            this._delta = delta;
            MouseButtons = mouseButtons;
            // The modifier keys held when the event is raised, e.g. Shift for a zoom box.
            Modifiers = Control.ModifierKeys;
            WorldCoordinate = worldCoordinate;
            this.ScreenCoordinate = screenCoordinate;
        }

        /// <summary>
        /// 世界坐标
        /// </summary>
        public GeoCoordinate WorldCoordinate { get; set; }

        /// <summary>
        /// 屏幕坐标
        /// </summary>
        public ScreenCoordinateF ScreenCoordinate { get; set; }

        /// <summary>
        /// Delta
        /// </summary>
        public int Delta
        {
            get { return this._delta; }
            set { this._delta = value; }
        }


        /// <summary>
        /// 鼠标按钮
        /// </summary>
        public MouseButtons MouseButtons { get; set; }

        /// <summary>
        /// 修饰键
        /// </summary>
        public Keys Modifiers { get; set; }
    }
}
