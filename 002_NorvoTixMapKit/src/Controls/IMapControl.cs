using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using System;

namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// 地图容器接口
    /// </summary>
    /// <remarks>
    /// 各平台使用平台自身的容器控件实现该接口即可支持<see cref="MapKit"/>类库中的大多数跨平台功能。
    /// </remarks>
    public interface IMapControl
    {
        /// <summary>
        /// 当地图<see cref="Viewport"/>发生改变后触发的事件
        /// </summary>
        event EventHandler<ViewportChangeCompletedEventArgs> ViewportChangeCompleted;

        /// <summary>
        /// 当地图当前显示范围<see cref="CurrentBound"/>发生改变后触发的事件
        /// </summary>
        event EventHandler<BoundChangedEventArgs> CurrentBoundChanged;

        /// <summary>
        /// 获取或设置地图的单位
        /// </summary>
        GeoUnit MapUnit { get; set; }

        /// <summary>
        /// 获取或设置以米每像素为单位表示的地图比例的最大值
        /// </summary>
        double MaxScale { get; set; }

        /// <summary>
        /// 获取或设置以米每像素为单位表示的地图比例的最小值
        /// </summary>
        double MinScale { get; set; }

        /// <summary>
        /// 获取或设置地图的旋转角度，单位为度(0-360)
        /// </summary>
        double Rotation { get; set; }

        /// <summary>
        /// 地图视窗，获取或设置控件内部如何查看地图
        /// </summary>
        MapViewport Viewport { get; set; }

        /// <summary>
        /// 获取或设置地图当前显示的地理边界范围
        /// </summary>
        GeoBound CurrentBound { get; set; }

        /// <summary>
        /// 获取地图当前显示的比例
        /// </summary>
        double CurrentScale { get; }

        /// <summary>
        /// 获取地图当前显示的中心点坐标
        /// </summary>
        GeoPoint CurrentCenter { get; }

        /// <summary>
        /// 获取以米每像素为单位表示的地图比例集
        /// </summary>
        ScaleLevels Scales { get; set; }

        /// <summary>
        /// 获取地图允许设置的最大边界范围，拖动地图时，当前可视范围不会超出该边界范围
        /// </summary>
        GeoBound MaxBound { get; }

        /// <summary>
        /// 获取或设置地图的坐标参考系
        /// </summary>
        SpatialReference SpatialReference { get; set; }

        /// <summary>
        /// 刷新地图上的图层
        /// </summary>
        void Refresh();

        /// <summary>
        /// 根据改变的状态刷新地图上的图层
        /// </summary>
        /// <param name="refreshType">改变的状态</param>
        void Refresh(RefreshType refreshType);

        /// <summary>
        /// 刷新地图上指定的图层
        /// </summary>
        /// <param name="overlays">一组需要刷新的图层</param>
        void Refresh(params IOverlay[] overlays);

        /// <summary>
        /// 刷新地图上指定名称的图层解决方案
        /// </summary>
        /// <param name="overlayNames">一组需要刷新的图层解决方案名称</param>
        void Refresh(params string[] overlayNames);

        /// <summary>
        /// 获取地图当前的状态信息
        /// </summary>
        /// <returns>地图信息</returns>
        MapInfo GetMapInfo();

        /// <summary>
        /// 查找地图上指定名称的图层
        /// </summary>
        /// <typeparam name="T">图层类型</typeparam>
        /// <param name="layerName">图层名</param>
        /// <returns>返回符合指定类型和图层名的图层，如果没有则返回null</returns>
        T FindLayer<T>(string layerName) where T : Layer;

        /// <summary>
        /// 查找地图上指定类型的图层
        /// </summary>
        /// <typeparam name="T">图层类型</typeparam>
        /// <returns>返回所有符合指定类型的图层，如果没有则返回空数组</returns>
        T[] FindLayers<T>() where T : Layer;

        /// <summary>
        /// 根据指定的中心点位置和比例缩放地图
        /// </summary>
        /// <param name="worldScale">需要为<see cref="MapInfo.CurrentWorldScale"/>设置的比例值</param>
        void ZoomToScaleByOrigin(double worldScale);

        /// <summary>
        /// 根据指定的比例和中心点坐标缩放地图
        /// </summary>
        /// <param name="worldScale">需要为<see cref="MapInfo.CurrentWorldScale"/>设置的比例值</param>
        /// <param name="worldOrigin">需要为<see cref="MapInfo.CurrentWorldLocation"/>设置的中心点坐标</param>
        void ZoomToScaleByOrigin(double worldScale, GeoPoint worldOrigin);

        /// <summary>
        /// 缩放地图以显示所有图层
        /// </summary>
        void ZoomToFullBound();

        /// <summary>
        /// 缩放地图以显示指定的地理要素
        /// </summary>
        /// <param name="feature">要显示的地理要素</param>
        void ZoomTo(Feature feature);

        /// <summary>
        /// 缩放地图以显示指定的对象
        /// </summary>
        /// <param name="geometry">要显示的对象</param>
        void ZoomTo(Geometry geometry);

        /// <summary>
        /// 缩放到指定的地理边界范围
        /// </summary>
        /// <param name="bound">地理边界范围</param>
        void ZoomTo(GeoBound bound);

        /// <summary>
        /// 根据指定的中心点位置和比例缩放地图
        /// </summary>
        /// <param name="worldCenter">地图要定位到的世界中心坐标</param>
        /// <param name="worldScale">地图要定位到的世界比例</param>
        void ZoomTo(GeoPoint worldCenter, double worldScale);

        /// <summary>
        /// 放大地图
        /// </summary>
        void ZoomIn();

        /// <summary>
        /// 缩小地图
        /// </summary>
        void ZoomOut();

        /// <summary>
        /// 使用开源的OpenStreetMap作为底图
        /// </summary>
        void UseOpenStreetMapAsBaseMap();

        /// <summary>
        /// 使用谷歌地图作为底图
        /// </summary>
        /// <param name="mapsType">谷歌地图类型</param>
        /// <param name="apiKey">appKey</param>
        /// <param name="clientId">用户标识</param>
        void UseGoogleMapsAsBaseMap(GoogleMapsType mapsType, string apiKey, string clientId);

        /// <summary>
        /// 使用微软Bing地图作为底图
        /// </summary>
        /// <param name="mapsType">在线地图类型</param>
        /// <param name="mapsKey">Bing地图key</param>
        void UseBingMapsAsBaseMap(BingMapsType mapsType, string mapsKey);

        /// <summary>
        /// 使用Stamen地图作为底图
        /// </summary>
        void UseStamenMapAsBaseMap();

        /// <summary>
        /// 使用Stamen地图作为底图
        /// </summary>
        /// <param name="mapType">Stamen地图类型</param>
        void UseStamenMapAsBaseMap(StamenMapType mapType);

        /// <summary>
        /// 添加动态图层到地图上
        /// </summary>
        /// <param name="layerOverlayName">图层解决方案名称</param>
        /// <param name="layers">图层</param>
        /// <remarks>
        /// 所有动态图层统一使用一个图层解决方案<see cref="IOverlay"/>来管理，该方法会自动查找解决方案名称相同的图层解决方案，
        /// 如果没有查找到，会创建一个新的，然后将图层存储到指定的图层解决方案中。
        /// </remarks>
        void AddDynamicLayers(string layerOverlayName, params Layer[] layers);

        /// <summary>
        /// 添加静态图层到地图上
        /// </summary>
        /// <param name="layerOverlayName">图层解决方案名称</param>
        /// <param name="layers">图层</param>
        /// <remarks>
        /// 所有静态图层统一使用一个图层解决方案<see cref="IOverlay"/>来管理，该方法会自动查找解决方案名称相同的图层解决方案，
        /// 如果没有查找到，会创建一个新的，然后将图层存储到指定的图层解决方案中。
        /// </remarks>
        void AddStaticLayers(string layerOverlayName, params Layer[] layers);

        /// <summary>
        /// 添加动态图层到地图上
        /// </summary>
        /// <param name="layers">图层</param>
        void AddDynamicLayers(params Layer[] layers);

        /// <summary>
        /// 添加静态图层到地图上
        /// </summary>
        /// <param name="layers">图层</param>
        void AddStaticLayers(params Layer[] layers);
    } 
}
