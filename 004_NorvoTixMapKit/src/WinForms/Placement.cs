/*
 * Base for objects pinned to a geographic location and drawn over the map. GetDrawingBound
 * converts Location to screen space, rotates it about the screen centre, then shifts it by the
 * offsets and an anchor taken from the subclass's Measure. Draw passes that bound to DrawCore
 * unless it lies fully off screen. Mouse events are kept in private delegates so the control can
 * ask through the Has*Handler properties whether anyone listens and raise them through the On*
 * methods. A lazily created WinForms timer turns an enter followed by stillness into one
 * MouseHover.
 */
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorvoTix.MapKit.WinForms
{

    /// <summary>
    /// 地图装饰
    /// </summary>
    public abstract class Placement : IDisposable, IKey
    {

        #region 字段

        private event EventHandler<EventArgs> click;

        private event EventHandler<EventArgs> mouseEnter;

        private event EventHandler<EventArgs> mouseLeave;

        private event EventHandler<EventArgs> mouseDown;

        private event EventHandler<EventArgs> mouseUp;

        private event EventHandler<EventArgs> mouseHover;

        /// <summary>
        /// Created on the first mouse enter and null until then, so each use outside SetTimer
        /// checks for null.
        /// </summary>
        private Timer mouseHoverTimer;

        private GeoCoordinate location = new GeoCoordinate();

        #endregion

        #region 属性

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// X 偏移
        /// </summary>
        public double OffsetX { get; set; }

        /// <summary>
        /// Y 偏移
        /// </summary>
        public double OffsetY { get; set; }

        /// <summary>
        /// 锚点位置
        /// </summary>
        public GeoAlignment AnchorAlignment { get; set; }

        internal bool IsMouseIn { get; set; }

        /// <summary>
        /// With no subscribers the delegate field is null, so the lifted comparison null &gt; 0
        /// evaluates to false; the same holds for the five properties below.
        /// </summary>
        internal bool HasClickHandler => click?.GetInvocationList().Length > 0;

        internal bool HasMouseEnterHandler => mouseEnter?.GetInvocationList().Length > 0;

        internal bool HasMouseLeaveHandler => mouseLeave?.GetInvocationList().Length > 0;

        internal bool HasMouseDownHandler => mouseDown?.GetInvocationList().Length > 0;

        internal bool HasMouseUpHandler => mouseUp?.GetInvocationList().Length > 0;

        internal bool HasMouseHoverHandler => mouseHover?.GetInvocationList().Length > 0;
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        protected Placement()
        {
            // A fresh GUID string gives each placement a distinct default key for IKey, so
            // placements created without a name still differ; assigning Name replaces it.
            Name = Guid.NewGuid().ToString("D", System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

        #region 公共方法

        string IKey.GetKey()
        {
            return Name;
        }

        /// <summary>
        /// 绘制地图装饰对象
        /// </summary>
        public void Draw(Graphics g, MapInfo mapInfo)
        {
            // Example: on an 800 by 600 screen a bound from 790 to 822 in X still overlaps and is
            // drawn, while one starting at MinX 800 or ending at MaxX 0 is skipped, since touching
            // an edge counts as outside.
            var drawingBound = this.GetDrawingBound(mapInfo.CurrentBound, mapInfo.ScreenWidth, mapInfo.ScreenHeight, mapInfo.Rotation);
            if (drawingBound.MaxX <= 0 || drawingBound.MaxY <= 0 || drawingBound.MinX >= mapInfo.ScreenWidth || drawingBound.MinY >= mapInfo.ScreenHeight)
            {
                return;
            }
            DrawCore(g, drawingBound);
        }
        #endregion

        #region 内部代码

        /// <summary>
        ///  用指定位置的经纬度坐标表示。
        /// </summary>
        public GeoCoordinate Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// 获取绘制边界
        /// </summary>
        public ScreenBoundF GetDrawingBound(GeoBound worldBound, double screenWidth, double screenHeight, double rotation)
        {
            // Example: a 32 by 32 measure with LowerCenter gives anchor (16, 32); with the
            // location at screen point (100, 200) after rotation and zero offsets, the bound
            // becomes (84, 168) to (116, 200), so the image's bottom middle sits on the location.
            var screenCoordinate = GeoConversion.ConvertToScreenCoordinate(location, worldBound, screenWidth, screenHeight);
            // Rotate is called for its effect on screenCoordinate about the screen centre and its
            // return value is not used; because the offsets and size are applied afterwards, they
            // stay aligned with the screen axes whatever the map rotation.
            screenCoordinate.Rotate(rotation, new ScreenCoordinateF((float)screenWidth / 2, (float)screenHeight / 2));
            var size = Measure();
            var anchor = GetAnchor(AnchorAlignment, size);
            screenCoordinate.X += (float)OffsetX - anchor.X;
            screenCoordinate.Y += (float)OffsetY - anchor.Y;
            return new ScreenBoundF(screenCoordinate.X, screenCoordinate.Y, screenCoordinate.X + (float)size.Width, screenCoordinate.Y + (float)size.Height);
        }

        /// <summary>
        /// Returns the point inside a box of the given size that should land on the location,
        /// measured from the box's top-left corner; Center and any value not listed fall to the box
        /// centre.
        /// </summary>
        ScreenCoordinateF GetAnchor(GeoAlignment aligment, GeoSize size)
        {
            var anchor = new ScreenCoordinateF();
            switch (aligment)
            {
                case GeoAlignment.UpperCenter:
                    anchor = new ScreenCoordinateF((float)size.Width / 2, 0);
                    break;
                case GeoAlignment.LowerCenter:
                    anchor = new ScreenCoordinateF((float)size.Width / 2, (float)size.Height);
                    break;
                case GeoAlignment.UpperLeft:
                    anchor = new ScreenCoordinateF(0, 0);
                    break;
                case GeoAlignment.CenterLeft:
                    anchor = new ScreenCoordinateF(0, (float)size.Height / 2);
                    break;
                case GeoAlignment.LowerLeft:
                    anchor = new ScreenCoordinateF(0, (float)size.Height);
                    break;
                case GeoAlignment.UpperRight:
                    anchor = new ScreenCoordinateF((float)size.Width, 0);
                    break;
                case GeoAlignment.CenterRight:
                    anchor = new ScreenCoordinateF((float)size.Width, (float)size.Height / 2);
                    break;
                case GeoAlignment.LowerRight:
                    anchor = new ScreenCoordinateF((float)size.Width, (float)size.Height);
                    break;
                case GeoAlignment.Center:
                default:
                    anchor = new ScreenCoordinateF((float)size.Width / 2, (float)size.Height / 2);
                    break;
            }
            return anchor;
        }

        /// <summary>
        /// 在指定的屏幕边界内绘制对象
        /// </summary>
        protected abstract void DrawCore(Graphics g, ScreenBoundF coordinateF);

        /// <summary>
        /// 测量对象尺寸
        /// </summary>
        protected abstract GeoSize Measure();

        #endregion

        #region 装饰事件

        /// <summary>
        /// 单击事件
        /// </summary>
        public event EventHandler<EventArgs> Click
        {
            // Handlers are stored in the private delegate fields so the Has*Handler properties can
            // inspect them.
            add { click += value; }
            remove { click -= value; }
        }

        /// <summary>
        /// 鼠标进入(滑过)事件
        /// </summary>
        public event EventHandler<EventArgs> MouseEnter
        {
            add { mouseEnter += value; }
            remove { mouseEnter -= value; }
        }

        /// <summary>
        /// 鼠标离开事件
        /// </summary>
        public event EventHandler<EventArgs> MouseLeave
        {
            add { mouseLeave += value; }
            remove { mouseLeave -= value; }
        }

        /// <summary>
        /// 鼠标按下事件
        /// </summary>
        public event EventHandler<EventArgs> MouseDown
        {
            add { mouseDown += value; }
            remove { mouseDown -= value; }
        }

        /// <summary>
        /// 鼠标释放按键事件
        /// </summary>
        public event EventHandler<EventArgs> MouseUp
        {
            add { mouseUp += value; }
            remove { mouseUp -= value; }
        }

        /// <summary>
        /// 鼠标停留事件。鼠标光标在控件上停止移动一段时间之后触发
        /// </summary>
        public event EventHandler<EventArgs> MouseHover
        {
            add { mouseHover += value; }
            remove { mouseHover -= value; }
        }

        /// <summary>
        /// 单击
        /// </summary>
        protected internal virtual void OnClick()
        {
            // A new EventArgs is passed on each raise; overrides of the On* methods should call
            // the base to keep the events and, for enter and leave, the hover timer working.
            click?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// 鼠标移入
        /// </summary>
        protected internal virtual void OnMouseEnter()
        {
            mouseEnter?.Invoke(this, new EventArgs());
            // Starting the hover countdown here means MouseHover can only follow an enter.
            SetTimer();
        }

        /// <summary>
        /// 鼠标移出
        /// </summary>
        protected internal virtual void OnMouseLeave()
        {
            mouseLeave?.Invoke(this, new EventArgs());
            // Stopping the timer cancels a pending hover when the pointer leaves before the hover
            // time elapses.
            mouseHoverTimer?.Stop();
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        protected internal virtual void OnMouseDown()
        {
            mouseDown?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// 鼠标弹起
        /// </summary>
        protected internal virtual void OnMouseUp()
        {
            mouseUp?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// 鼠标停留
        /// </summary>
        protected internal virtual void OnMouseHover()
        {
            mouseHover?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Restarts the countdown only while it is running, so pointer movement inside the
        /// placement postpones the hover; once hover has fired the timer is stopped and this does
        /// nothing until the next enter.
        /// </summary>
        internal void ReSetTimer()
        {
            if (mouseHoverTimer != null && mouseHoverTimer.Enabled)
            {
                mouseHoverTimer.Stop();
                mouseHoverTimer.Start();
            }
        }

        /// <summary>
        /// Creates the timer once with the system mouse hover time, then restarts it from zero; the
        /// Tick handler stops the timer before raising OnMouseHover, so hover fires once per
        /// countdown rather than repeatedly.
        /// </summary>
        private void SetTimer()
        {
            if (mouseHoverTimer == null)
            {
                mouseHoverTimer = new Timer();
                mouseHoverTimer.Interval = SystemInformation.MouseHoverTime;
                mouseHoverTimer.Tick += (a, b) =>
                {
                    mouseHoverTimer.Stop();
                    OnMouseHover();
                };
            }
            if (mouseHoverTimer.Enabled)
            {
                mouseHoverTimer.Stop();
            }
            mouseHoverTimer.Start();
        }
        #endregion

        #region IDispose interface

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the hover timer if one was created; overrides such as Marker's call this
            // first and then release their own resources.
            mouseHoverTimer?.Dispose();
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose() suppresses finalization.
        /// </summary>
        ~Placement()
        {
            Dispose(false);
        }
        #endregion

    }
}
