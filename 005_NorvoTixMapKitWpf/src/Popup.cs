using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Point = System.Windows.Point;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Represent popup placement.
    /// </summary>
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    public class Popup : Placement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(Popup), new PropertyMetadata(null));

        /// <summary>
        /// Default of 20 is overridden only by LoadFromXml; the arrow tip sits 3 units further
        /// right, matching the converter's rounded-corner inset.
        /// </summary>
        public static readonly DependencyProperty ArrowHorizontalOffsetProperty =
            DependencyProperty.Register("ArrowHorizontalOffset", typeof(double), typeof(Popup), new PropertyMetadata(20d));

        public static readonly DependencyProperty ShowCloseButtonProperty =
            DependencyProperty.Register("ShowCloseButton", typeof(bool), typeof(Popup), new PropertyMetadata(true));

        private Func<object, XElement> saveFunc;

        private Func<XElement, object> loadFunc;

        /// <summary>
        /// Constructs a new instance of <see cref="Popup"/>.
        /// </summary>
        public Popup()
        {
            this.DefaultStyleKey = typeof(Popup);
            this.BorderThickness = new Thickness(1);
            this.BorderBrush = Brushes.DarkGray;
            this.Background = Brushes.White;
            // The property metadata default is true, so every new popup still starts with the
            // close button hidden unless set afterwards.
            this.ShowCloseButton = false;
            // Default saver wraps IStorable content in its own XML, anything else as its ToString
            // text; null content would throw here, which SaveAsXml avoids by checking first.
            this.SaveContentFunc = e =>
            {
                XElement element = null;
                if (e is IStorable)
                {
                    element = new XElement("Content", ((IStorable)e).SaveAsXml());
                }
                else
                {
                    element = new XElement("Content", e.ToString());
                }

                return element;
            };

            // Tries the IStorable form of "Content" first and falls back to the plain attribute,
            // so content saved as ToString text comes back as a string, not its original type.
            this.LoadContentFunc = element =>
            {
                object content = element.ReadStorable<IStorable>("Content");
                if (content == null) content = element.ReadText("Content");
                return content;
            };
        }

        /// <summary>
        /// Gets or sets the function that saves the content into xml format.
        /// </summary>
        public Func<object, XElement> SaveContentFunc
        {
            get { return this.saveFunc; }
            set { this.saveFunc = value; }
        }

        /// <summary>
        /// Gets or sets the function that loads the content from xml format.
        /// </summary>
        public Func<XElement, object> LoadContentFunc
        {
            get { return this.loadFunc; }
            set { this.loadFunc = value; }
        }

        /// <summary>
        /// Content of the popup window.
        /// </summary>
        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Determines whether to show close button.
        /// </summary>
        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        /// <summary>
        /// Arrow horizontal offset value.
        /// </summary>
        public double ArrowHorizontalOffset
        {
            get { return (double)GetValue(ArrowHorizontalOffsetProperty); }
            set { SetValue(ArrowHorizontalOffsetProperty, value); }
        }

        /// <summary>
        /// Invoked in the time a new style is applied into <see cref="ContentControl"/>.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template may omit the close button, so a missing part is simply ignored.
            Button closeButton = this.GetTemplateChild("closeButton") as Button;
            if (closeButton != null)
            {
                // Each template application adds another handler; Close tolerates repeated calls
                // since it does nothing once the popup has no Panel parent.
                closeButton.Click += (s, e) =>
                {
                    this.Close();
                };
            }
        }

        /// <summary>
        /// Closes the popup window.
        /// </summary>
        public void Close()
        {
            // Only a Panel parent can remove the popup; with any other parent or none, Close
            // leaves it in place.
            Panel panel = this.Parent as Panel;
            if (panel != null)
            {
                panel.Children.Remove(this);
            }
        }

        /// <summary>
        /// Loads popup's state from xml element.
        /// </summary>
        /// <param name="state">xml element</param>
        public override void LoadFromXml(XElement state)
        {
            // Base state is restored first so the popup-specific values below override anything
            // the base sets for the same properties.
            base.LoadFromXml(state);
            double top = state.ReadDouble($"{nameof(this.BorderThickness)}.Top");
            double bottom = state.ReadDouble($"{nameof(this.BorderThickness)}.Bottom");
            double left = state.ReadDouble($"{nameof(this.BorderThickness)}.Left");
            double right = state.ReadDouble($"{nameof(this.BorderThickness)}.Right");
            // Thickness takes left, top, right, bottom in that order, unlike the order the
            // attributes are read.
            this.BorderThickness = new Thickness(left, top, right, bottom);
            this.ArrowHorizontalOffset = state.ReadDouble(nameof(this.ArrowHorizontalOffset));
            this.ShowCloseButton = state.ReadBoolean(nameof(this.ShowCloseButton));
            // Content is replaced only when a "Content" element exists; otherwise the current
            // Content is kept.
            if (state.Element("Content") != null)
            {
                this.Content = LoadContentFunc(state);
            }
        }

        /// <summary>
        /// Saves popup's state into xml element and returns that xml element.
        /// </summary>
        /// <returns>xml element with state</returns>
        public override XElement SaveAsXml()
        {
            XElement element = base.SaveAsXml();
            element.AppendDouble($"{nameof(this.BorderThickness)}.Top", this.BorderThickness.Top);
            element.AppendDouble($"{nameof(this.BorderThickness)}.Bottom", this.BorderThickness.Bottom);
            element.AppendDouble($"{nameof(this.BorderThickness)}.Left", this.BorderThickness.Left);
            element.AppendDouble($"{nameof(this.BorderThickness)}.Right", this.BorderThickness.Right);
            element.AppendDouble(nameof(this.ArrowHorizontalOffset), this.ArrowHorizontalOffset);
            element.AppendBoolean(nameof(this.ShowCloseButton), this.ShowCloseButton);
            // Null content writes no "Content" element, which makes LoadFromXml keep whatever
            // content the popup already has.
            if (Content != null)
            {
                element.Add(SaveContentFunc(this.Content));
            }

            return element;
        }

        /// <summary>
        /// Gets anchor point using the specified alignment option.
        /// </summary>
        /// <param name="anchorAlignment">anchor alignment</param>
        /// <returns>anchor point</returns>
        protected override Point GetAnchor(GeoAlignment anchorAlignment)
        {
            if (anchorAlignment == GeoAlignment.LowerLeft)
            {
                // LowerLeft alignment anchors at the arrow tip: offset plus the 3-unit corner inset,
                // at the bottom edge of the box. With offset 20 the anchor is (23, ActualHeight).
                return new Point(this.ArrowHorizontalOffset + 3, this.ActualHeight);
            }
            else
            {
                return base.GetAnchor(anchorAlignment);
            }
        }
    }
}
