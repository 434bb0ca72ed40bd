/*
 * Base class for iOS map overlays, built around one clipping UIView whose Hidden flag backs
 * IsVisible. Draw stores the MapInfo it is given and calls the subclass's DrawCore only while the
 * overlay is visible. Refresh replays that stored MapInfo, calling Invalidate(mapInfo) first when
 * asked to redraw. Name, MaxBound, visibility and drawing quality round-trip through XML with
 * StorageHelper. Dispose releases the container view.
 */
using System;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using UIKit;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.iOS
{
    /// <summary>
    /// 为卫片图层服务的Overlay。客户端所有的Overlay都必须继承此类。
    /// </summary>
    public abstract class Overlay : IOverlay
    {
        /// <summary>
        /// Created in the constructor and set to null only by Dispose(true); its Hidden flag is the
        /// only place visibility is stored.
        /// </summary>
        private UIView container;
        /// <summary>
        /// Stays null until Draw receives a non-null MapInfo, so Refresh does nothing before the
        /// first draw.
        /// </summary>
        private MapInfo mapInfo = null;

        /// <summary>
        /// 绘制进度改变事件
        /// </summary>
        public event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged;

        /// <summary>
        /// 构造函数
        /// </summary>
        protected Overlay()
        {
            container = new UIView();
            container.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight |
                                 UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin |
                                 UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleBottomMargin;
            // Content drawn outside the container's bounds is not shown.
            container.ClipsToBounds = true;
            // Defaults to a new GUID string, which gives each overlay a distinct IKey until a name
            // is assigned or loaded.
            Name = Guid.NewGuid().ToString();
        }

        /// <summary> 
        /// 获取或设置Overlay的的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 获取或设置Overlay可以显示的最大范围，不同的Overlay类型有不同的解释
        /// </summary>
        public GeoBound MaxBound { get; set; }

        /// <summary>
        /// 获取或设置Overlay是否可见
        /// </summary>
        public bool IsVisible
        {
            get { return !container.Hidden; }
            set
            {
                var hidden = !value;
                // Writes to the view only when the visibility actually changes.
                if (container.Hidden == hidden)
                {
                    return;
                }
                container.Hidden = hidden;
            }
        }

        /// <summary>
        /// 获取Overlay关联的MapInfo
        /// </summary>
        protected MapInfo MapInfo
        {
            get { return mapInfo; }
        }

        /// <summary>
        /// 获取或设置绘制图片的质量
        /// </summary>
        public DrawingQuality DrawingQuality { get; set; }

        /// <summary>
        /// 获取Overlay的UI容器
        /// </summary>
        public UIView Container
        {
            get { return container; }
        }

        /// <summary>
        /// 绘制出Overlay
        /// </summary>
        /// <param name="mapInfo">Overlay要绘制的区域的大小和比例等信息</param>
        protected abstract void DrawCore(MapInfo mapInfo);

        /// <summary>
        /// 获取Overlay的范围
        /// </summary>
        public virtual GeoBound GetBound()
        {
            return null;
        }

        /// <summary>
        /// 从XML中读取Overlay的状态
        /// </summary>
        public virtual void LoadFromXml(XElement state)
        {
            // Reads the same element names that SaveAsXml writes, so overrides that rename or drop
            // one of them break the round trip. Setting IsVisible here shows or hides the
            // container straight away.
            Name = StorageHelper.ReadText(state, "Name");
            MaxBound = StorageHelper.ReadStorable<GeoBound>(state, "MaxBound");
            IsVisible = StorageHelper.ReadBoolean(state, "IsVisible");
            DrawingQuality = StorageHelper.ReadEnum<DrawingQuality>(state, "DrawingQuality");
        }

        /// <summary>
        /// 将Overlay的状态保存为XML
        /// </summary>
        public virtual XElement SaveAsXml()
        {
            // Overrides can call this and append their own elements to the returned root.
            var state = StorageHelper.CreateObjectRoot(this, "Overlay");
            StorageHelper.AppendText(state, "Name", Name);
            StorageHelper.AppendStorable(state, "MaxBound", MaxBound);
            StorageHelper.AppendBoolean(state, "IsVisible", IsVisible);
            StorageHelper.AppendEnum(state, "DrawingQuality", DrawingQuality);
            return state;
        }

        /// <summary>
        /// The key is the current Name, so renaming an overlay changes its key.
        /// </summary>
        string IKey.GetKey()
        {
            return Name;
        }

        /// <summary>
        /// 使Overlay中原有的图像无效
        /// </summary>
        public void Invalidate()
        {
            // A null argument means no new view extent is supplied; the base implementation of the
            // overload ignores it.
            Invalidate(null);
        }

        /// <summary>
        /// 使Overlay中原有的图像无效
        /// </summary>
        /// <param name="mapInfo">Overlay无效时，新的视图范围</param>
        protected internal virtual void Invalidate(MapInfo mapInfo)
        {
        }

        /// <summary>
        /// 刷新Overlay
        /// 一般情况下，当Map中图层的视图范围改变则会调用此方法
        /// </summary>
        public void Refresh()
        {
            Refresh(RefreshType.Redraw);
        }

        /// <summary>
        /// 刷新Overlay
        /// 一般情况下，当Map中图层的视图范围改变则会调用此方法
        /// </summary>
        /// <param name="refreshType">重新绘制类型</param>
        public void Refresh(RefreshType refreshType)
        {
            // There is no stored view to replay until Draw has run once with a non-null MapInfo.
            if (mapInfo == null)
            {
                return;
            }
            // Only Redraw invalidates the existing image before drawing; any other refresh type
            // draws straight away.
            if (refreshType == RefreshType.Redraw)
            {
                Invalidate(mapInfo);
            }
            Draw(mapInfo);
        }

        /// <summary>
        /// 绘制Overlay
        /// </summary>
        /// <param name="mapInfo">Overlay要绘制的区域的大小和比例等信息</param>
        public void Draw(MapInfo mapInfo)
        {
            if (mapInfo == null)
            {
                return;
            }

            // The MapInfo is saved before the visibility check, so a hidden overlay still tracks
            // the latest view. If it is made visible later, Refresh draws that view.
            this.mapInfo = mapInfo;

            if (!IsVisible) return;

            DrawCore(mapInfo);
        }

        /// <summary>
        /// 绘制瓦片图进度改变时，执行此方法
        /// </summary>
        protected virtual void OnDrawingTilesProgressChanged(DrawingProgressChangedEventArgs eventArgs)
        {
            
            // With no subscribers the event field is null, so nothing is raised.
            if (DrawingProgressChanged != null)
            {
                DrawingProgressChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because cleanup has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // When called from the finalizer (disposing is false), the managed UIView is left
            // alone.
            if (disposing)
            {
                if (container != null) container.Dispose();
                container = null;
            }
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~Overlay()
        {
            Dispose(false);
        }
    }
}
