using System;
using System.Windows.Forms;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System.Drawing;
using NorvoTix.MapKit.Controls;
using System.Xml.Linq;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// 鼠标按键事件处理器的基类
    /// </summary>
    public abstract class MouseBehavior : IKey, IStorable, IDisposable
    {
        #region Constructors

        /// <summary>
        /// 构造函数
        /// </summary>
        protected MouseBehavior()
        {
            // New modes start enabled; LoadFromXml may later overwrite this.
            this.IsEnabled = true;
        }


        #endregion Constructors

        #region Properties

        /// <summary>
        /// 获取MouseBehavior关联的MapInfo
        /// </summary>
        protected MapInfo MapInfo { get; private set; }

        /// <summary>
        /// 获取或设置MouseBehavior是否可用
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 获取或设置MouseBehavior的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 刷新地图
        /// </summary>
        internal Action RequestRefreshAction { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// 当有按键按下的时候
        /// </summary>
        /// <param name="e">Mouse事件</param>
        /// <returns>MouseBehavior的处理结果</returns>
        public virtual MouseBehaviorResult OnMapKeyDown(MapKeyDownEventArgs e)
        {
            // The base hooks do nothing and return a default result, so a derived mode overrides
            // only the events it needs.
            return new MouseBehaviorResult();
        }

        /// <summary>
        /// 在按下鼠标键并释放它时发生双击
        /// </summary>
        /// <param name="e">鼠标事件信息</param>
        /// <returns>MouseBehavior的处理结果</returns>
        public virtual MouseBehaviorResult OnMapDoubleClick(MapMouseEventArgs e)
        {
            return new MouseBehaviorResult();
        }

        /// <summary>
        /// 当鼠标按钮被按下并释放时发生单击
        /// </summary>
        /// <param name="e">鼠标事件信息</param>
        /// <returns>MouseBehavior的处理结果</returns>
        public virtual MouseBehaviorResult OnMapClick(MapMouseEventArgs e)
        {
            return new MouseBehaviorResult();
        }

        /// <summary>
        /// 鼠标指针在进入控件时移动时发生
        /// </summary>
        ///  <param name="e">鼠标事件信息</param>
        /// <returns>MouseBehavior的处理结果</returns>
        public virtual MouseBehaviorResult OnMapMouseMove(MapMouseEventArgs e)
        {
            return new MouseBehaviorResult();
        }

        /// <summary>
        /// 当鼠标按钮被按下时发生
        /// </summary>
        /// <param name="e">鼠标事件信息</param>
        /// <returns>MouseBehavior的处理结果</returns>
        public virtual MouseBehaviorResult OnMapMouseDown(MapMouseEventArgs e)
        {
            return new MouseBehaviorResult();
        }

        /// <summary>
        /// 当鼠标按钮被释放时发生
        /// </summary>
        /// <param name="e">鼠标事件信息</param>
        /// <returns>MouseBehavior的处理结果</returns>
        public virtual MouseBehaviorResult OnMapMouseUp(MapMouseEventArgs e)
        {
            return new MouseBehaviorResult();
        }

        /// <summary>
        /// 获取键
        /// </summary>
        /// <returns>键</returns>
        public string GetKey()
        {
            // The collection keys each mode by Name, so Name should be set before the mode is
            // added and stay fixed afterwards.
            return this.Name;
        }

        /// <summary>
        /// 刷新MouseBehavior
        /// </summary>
        public virtual void Refresh()
        {
            // Local mouse state is cleared first, then the owner is asked to redraw, so the redraw
            // does not paint stale state.
            this.Invalidate();

            // The redraw callback may be unset, in which case only the local state is cleared.
            if (RequestRefreshAction != null) RequestRefreshAction.Invoke();
        }

        /// <summary>
        /// 鼠标滚轮滚动
        /// </summary>
        /// <param name="e">鼠标事件信息</param>
        public virtual MouseBehaviorResult OnMapMouseWheel(MapMouseEventArgs e)
        {
            return new MouseBehaviorResult();
        }

        /// <summary>
        /// 从XML加载状态
        /// </summary>
        /// <param name="state">状态</param>
        public virtual void LoadFromXml(XElement state)
        {
            // Name is read back from XML, which changes the key of this mode; reload it only while
            // the mode is outside a keyed collection, or keep the same name.
            this.Name = state.ReadText("Name");
            this.IsEnabled = state.ReadBoolean("IsEnabled");
        }

        /// <summary>
        /// 将可序列化对象的数据转换为XML数据
        /// </summary>
        /// <returns>XML数据</returns>
        public virtual XElement SaveAsXml()
        {
            // The element written here holds the same two values LoadFromXml reads, so save and
            // load stay symmetric.
            XElement xe = StorageHelper.CreateObjectRoot(this, "MouseBehavior");
            xe.AppendText("Name", this.Name);
            xe.AppendBoolean("IsEnabled", this.IsEnabled);

            return xe;
        }

        /// <summary>
        /// 将Mouse相关的内容清除
        /// </summary>
        public virtual void Invalidate()
        {
        }

        /// <summary>
        /// 绘制数据
        /// </summary>
        /// <param name="g">绘图接口</param>
        /// <param name="mapInfo">地图信息</param>
        public void Draw(Graphics g, MapInfo mapInfo)
        {
            // The last non-null map info is kept for derived modes, so a null argument never
            // clears what was stored before.
            if (mapInfo != null) this.MapInfo = mapInfo;
            // Nothing is drawn without map info or when the screen has zero width or height.
            if (mapInfo == null || mapInfo.ScreenWidth == 0 || mapInfo.ScreenHeight == 0) return;

            //检查许可证
            var result = ValidatorHelper.Validate();
            // DrawCore runs only for the Full, Trial, RunTime and Temporary licence states; any
            // other state skips drawing without an error.
            if (result.Status == LicenseStatus.Full || result.Status == LicenseStatus.Trial ||
                result.Status == LicenseStatus.RunTime || result.Status == LicenseStatus.Temporary)
                this.DrawCore(g, mapInfo);
        }

        /// <summary>
        /// 绘制数据
        /// </summary>
        /// <param name="g">绘图接口</param>
        /// <param name="mapInfo">地图信息</param>
        protected virtual void DrawCore(Graphics g, MapInfo mapInfo) { }

        /// <summary>
        /// Finalizes an instance of the <see cref="MouseBehavior"/> class.
        /// </summary>
        ~MouseBehavior()
        {
            //Do not re-create Dispose clean-up code here.
            //Calling Dispose(false) is optimal in terms of
            //readability and maintainability.
            Dispose(false);
        }

        #endregion Methods

        #region IDisposable Members

        /// <summary>
        /// 处理对象关联的非托管组件
        /// </summary>
        public void Dispose()
        {
            // The base Dispose(bool) does nothing; derived modes override it and free managed
            // objects only when disposing is true.
            Dispose(true);
            // After an explicit Dispose the finalizer is skipped, so cleanup does not run twice.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        #region Virtual Methods

        /// <summary>
        /// 处理对象关联的非托管组件
        /// </summary>
        ///<param name="disposing">是否正在被Dispose()调用</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion Virtual Methods
    }
}
