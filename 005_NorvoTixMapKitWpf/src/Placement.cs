/*
 * Provides the base for controls pinned to a geographic coordinate on a canvas: Draw converts the
 * location to screen space through the map context, rotates it about the screen centre, then
 * subtracts the anchor point within the control and adds a pixel offset to set Canvas.Left and
 * Canvas.Top. The last non-null map context is cached so that a change of Location or of the
 * rendered size can redraw without a caller supplying it; until Draw first receives a context,
 * those redraws do nothing. SaveAsXml and LoadFromXml persist the offsets, anchor and location for
 * subclasses to extend.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Controls;

namespace NorvoTix.MapKit.Wpf
{
    public abstract class Placement : Control, IKey, IStorable
    {
        /// <summary>
        /// 标识 Location 依赖属性。
        /// </summary>
        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register("Location", typeof(GeoCoordinate), typeof(Placement), new PropertyMetadata(new GeoCoordinate(), OnDependencyPropertyChanged));
        /// <summary>
        /// 标识 AnchorAlignment 依赖属性。
        /// </summary>
        public static readonly DependencyProperty AnchorAlignmentProperty =
            DependencyProperty.Register("AnchorAlignment", typeof(GeoAlignment), typeof(Placement), new PropertyMetadata(GeoAlignment.Center));
        /// <summary>
        /// 标识 OffsetX 依赖属性。
        /// </summary>
        public static readonly DependencyProperty OffsetXProperty =
            DependencyProperty.Register("OffsetX", typeof(double), typeof(Placement), new PropertyMetadata(0d));
        /// <summary>
        /// 标识 OffsetY 依赖属性。
        /// </summary>
        public static readonly DependencyProperty OffsetYProperty =
            DependencyProperty.Register("OffsetY", typeof(double), typeof(Placement), new PropertyMetadata(0d));

        /// <summary>
        /// Shared by Draw and the two redraw hooks; it is only ever replaced by a non-null value.
        /// </summary>
        private MapInfo _mapInfo;

        /// <summary>
        /// 创建 <see cref="Placement"/> 的新实例。
        /// </summary>
        protected Placement()
        {
            // Every instance starts with this same Name, which is also what IKey.GetKey returns.
            this.Name = "Placement";
        }

        #region 暴露接口

        /// <summary>
        /// 获取或设置 X 坐标偏移值。
        /// </summary>
        public double OffsetX
        {
            get { return (double)GetValue(OffsetXProperty); }
            set { SetValue(OffsetXProperty, value); }
        }
        /// <summary>
        /// 获取或设置 Y 坐标偏移值。
        /// </summary>
        public double OffsetY
        {
            get { return (double)GetValue(OffsetYProperty); }
            set { SetValue(OffsetYProperty, value); }
        }
        /// <summary>
        /// 获取或设置当前元素的锚点位置。
        /// </summary>
        public GeoAlignment AnchorAlignment
        {
            get { return (GeoAlignment)GetValue(AnchorAlignmentProperty); }
            set { SetValue(AnchorAlignmentProperty, value); }
        }

        /// <summary>
        /// 获取或设置当前元素的位置（经纬度）。
        /// </summary>
        public GeoCoordinate Location
        {
            get { return (GeoCoordinate)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        #endregion

        string IKey.GetKey()
        {
            return this.Name;
        }

        /// <summary>
        /// Registered only for Location; changes to the offsets or the anchor take effect at the
        /// next Draw or resize.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arguments)
        {
            Placement placement = (Placement)sender;
            placement.Draw(placement._mapInfo);
        }

        /// <summary>
        /// 当呈现大小更改时被调用，并重新绘制当前元素。
        /// </summary>
        /// <param name="sizeInfo"><see cref="System.Windows.SizeChangedInfo"/> ，包含旧的和新的大小。</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Redraws on resize because the anchor offset depends on the control's size.
            this.Draw(_mapInfo);
        }

        /// <summary>
        /// 绘制当前元素。
        /// </summary>
        /// <param name="mapInfo">地图上下文。</param>
        public void Draw(MapInfo mapInfo)
        {
            if (mapInfo != null)
            {
                _mapInfo = mapInfo;
                var screenCoordinate = GeoConversion.ConvertToScreenCoordinate(this.Location, mapInfo.CurrentBound, mapInfo.ScreenWidth, mapInfo.ScreenHeight);
                GeoCoordinate point = new GeoCoordinate(screenCoordinate.X, screenCoordinate.Y);
                // Rotation is about the screen centre, e.g. an 800 by 600 pixel screen rotates
                // about (400, 300).
                point.Rotate(mapInfo.Rotation, new GeoCoordinate(mapInfo.ScreenWidth / 2d, mapInfo.ScreenHeight / 2d));
                Point anchor = this.GetAnchor(AnchorAlignment);
                // Example: a point at (200, 100) with a LowerCenter anchor of (16, 48) and zero
                // offsets gives Left 184 and Top 52, putting the control's bottom middle on the
                // point.
                Canvas.SetLeft(this, point.X - anchor.X + OffsetX);
                Canvas.SetTop(this, point.Y - anchor.Y + OffsetY);
            }
        }

        /// <summary>
        /// 获取当前元素锚点的相对偏移距离。
        /// </summary>
        /// <param name="anchorAlignment">锚点位置。</param>
        /// <returns>相对偏移距离。</returns>
        protected virtual Point GetAnchor(GeoAlignment anchorAlignment)
        {
            Point anchor = new Point();

            double width = this.ActualWidth;
            double height = this.ActualHeight;
            // Before the first layout pass ActualWidth or ActualHeight is zero, so the control is
            // measured with unbounded space and its desired size is used instead.
            if (this.ActualWidth == 0 || this.ActualHeight == 0)
            {
                this.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                width = this.DesiredSize.Width;
                height = this.DesiredSize.Height;
            }
            // The anchor is the point inside the control, measured from its top-left, that should
            // sit on the location; values not listed fall back to the centre.
            switch (anchorAlignment)
            {
                case GeoAlignment.UpperCenter:
                    anchor = new Point(width / 2, 0);
                    break;
                case GeoAlignment.LowerCenter:
                    anchor = new Point(width / 2, height);
                    break;
                case GeoAlignment.UpperLeft:
                    anchor = new Point(0, 0);
                    break;
                case GeoAlignment.CenterLeft:
                    anchor = new Point(0, height / 2);
                    break;
                case GeoAlignment.LowerLeft:
                    anchor = new Point(0, height);
                    break;
                case GeoAlignment.UpperRight:
                    anchor = new Point(width, 0);
                    break;
                case GeoAlignment.CenterRight:
                    anchor = new Point(width, height / 2);
                    break;
                case GeoAlignment.LowerRight:
                    anchor = new Point(width, height);
                    break;
                case GeoAlignment.Center:
                default:
                    anchor = new Point(width / 2, height / 2);
                    break;
            }
            return anchor;
        }

        /// <summary>
        /// 加载样本数据到当前元素。
        /// </summary>
        /// <param name="state">样本数据。</param>
        public virtual void LoadFromXml(XElement state)
        {
            // Read order mirrors SaveAsXml; Location is set last, so if its value changes, its
            // change callback redraws with the offsets and anchor already in place.
            this.OffsetX = state.ReadDouble("OffsetX");
            this.OffsetY = state.ReadDouble("OffsetY");
            this.AnchorAlignment = state.ReadEnum<GeoAlignment>("AnchorAlignment");
            this.Location = state.ReadStorable<GeoCoordinate>("Location");
        }

        /// <summary>
        /// 将当前元素保存为样本数据。
        /// </summary>
        /// <returns>样本数据。</returns>
        public virtual XElement SaveAsXml()
        {
            // Subclasses call this first and append their own elements to the returned root, as
            // Marker does.
            XElement placement = StorageHelper.CreateObjectRoot(this, "Placement");
            placement.AppendDouble("OffsetX", this.OffsetX);
            placement.AppendDouble("OffsetY", this.OffsetY);
            placement.AppendEnum("AnchorAlignment", this.AnchorAlignment);
            placement.AppendStorable("Location", this.Location);
            return placement;
        }
    }
}
