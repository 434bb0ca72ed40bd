/*
 * Defines a map marker control that adds an icon, an optional content object, a drop-shadow flag
 * and a label text block to the positioning done by Placement. The constructor fills in
 * per-instance defaults and two delegates that convert the content to and from XML. SaveAsXml and
 * LoadFromXml extend the base element with the marker's own values and hand the content to those
 * delegates, so replacing either delegate changes how content is persisted without touching the
 * rest.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System.Xml.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// 表示在地图上标示某一指定地点的标记。
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Marker : Placement
    {
        /// <summary>
        /// 标识 Content 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(Marker), new PropertyMetadata(null));
        /// <summary>
        /// 标识 ImageSource 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(Marker), new PropertyMetadata(new BitmapImage(new Uri("pack://application:,,,/EvnoVik.Wpf;component/Images/marker.png"))));
        /// <summary>
        /// 标识 DropShadow 依赖属性。
        /// </summary>
        public static readonly DependencyProperty DropShadowProperty =
            DependencyProperty.Register("DropShadow", typeof(bool), typeof(Marker), new PropertyMetadata(false));
        /// <summary>
        /// 标识 Label 依赖属性。
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(TextBlock), typeof(Marker), new PropertyMetadata(null));

        /// <summary>
        /// 创建 <see cref="Marker"/> 的新实例。
        /// </summary>
        public Marker()
        {
            // Points template lookup at the default style for Marker itself rather than the base
            // type's.
            this.DefaultStyleKey = typeof(Marker);
            // The label is built per instance and stored through SetValue, so every marker owns
            // its own TextBlock instead of the property's null default; the read-only Label
            // property exposes it for callers to fill in.
            TextBlock labelBox = new TextBlock();
            labelBox.HorizontalAlignment = HorizontalAlignment.Center;
            labelBox.VerticalAlignment = VerticalAlignment.Center;
            labelBox.FontSize = 14;
            labelBox.FontWeight = FontWeights.SemiBold;
            labelBox.Foreground = Brushes.Black;
            SetValue(LabelProperty, labelBox);
            // Defaults to LowerCenter so that the bottom middle of the icon, typically the pin tip,
            // rests on the location.
            this.AnchorAlignment = GeoAlignment.LowerCenter;
            // Default content writer: IStorable content is nested as its own XML under a Content
            // element, anything else is stored as the text of its ToString, so a non-storable
            // object comes back from LoadContentFunc as a string, not its original type.
            this.SaveContentFunc = (obj) =>
            {
                XElement content = null;
                if (obj is IStorable)
                {
                    content = new XElement("Content", ((IStorable)obj).SaveAsXml());
                }
                else
                {
                    content = new XElement("Content", obj.ToString());
                }
                return content;
            };
            this.LoadContentFunc = (element) =>
            {
                // The whole state element is passed in; the Content child is first tried as a
                // stored IStorable, and text is read only when that yields null.
                object content = element.ReadStorable<IStorable>("Content");
                if (content == null)
                {
                    content = element.ReadText("Content");
                }
                return content;
            };
        }

        /// <summary>
        /// 获取或设置内容保存时的方法。
        /// </summary>
        public Func<object, XElement> SaveContentFunc { get; set; }
        /// <summary>
        /// 获取或设置内容加载时的方法。
        /// </summary>
        public Func<XElement, object> LoadContentFunc { get; set; }

        #region 公开接口

        /// <summary>
        /// 获取或设置被描述的内容。
        /// </summary>
        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
        /// <summary>
        /// 获取或设置标记图标。
        /// </summary>
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set
            {
                SetValue(ImageSourceProperty, value);
                // Sizing the control to the image makes the anchor in Placement.GetAnchor follow
                // the icon: a 32 by 48 image with the LowerCenter default anchors at (16, 48).
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        /// <summary>
        /// 获取或设置一个值，指示是否开启阴影效果。
        /// </summary>
        public bool DropShadow
        {
            get { return (bool)GetValue(DropShadowProperty); }
            set { SetValue(DropShadowProperty, value); }
        }

        /// <summary>
        /// 获取标签块。
        /// </summary>
        public TextBlock Label
        {
            get { return (TextBlock)GetValue(LabelProperty); }
        }

        #endregion

        /// <summary>
        /// 将当前元素保存为样本数据。
        /// </summary>
        /// <returns>样本数据。</returns>
        public override XElement SaveAsXml()
        {
            XElement marker = base.SaveAsXml();
            marker.AppendBoolean("DropShadow", this.DropShadow);
            // The image is stored as text and read back as a URI in LoadFromXml, so only a source
            // whose string form is a URI round-trips.
            marker.AppendText("ImageSource", this.ImageSource.ToString());
            if (this.Content != null)
            {
                // A Content element is written only when there is content, which is what
                // LoadFromXml checks before calling LoadContentFunc.
                marker.Add(SaveContentFunc(this.Content));
            }
            return marker;
        }

        /// <summary>
        /// 加载样本数据到当前元素。
        /// </summary>
        /// <param name="state">样本数据。</param>
        public override void LoadFromXml(XElement state)
        {
            // Base values load first; the image is then set through the property so Width and
            // Height follow it.
            base.LoadFromXml(state);
            this.DropShadow = state.ReadBoolean("DropShadow");
            this.ImageSource = new BitmapImage(state.ReadUri("ImageSource"));
            // Without a Content element the current Content is kept, not cleared.
            if (state.Element("Content") != null)
            {
                Content = LoadContentFunc(state);
            }
        }
    }
}
