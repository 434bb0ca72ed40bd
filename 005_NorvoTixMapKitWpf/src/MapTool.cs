/*
 * Base for controls that follow a map: a Map dependency property whose change callback hands the
 * new map to ConnectTo, where subclasses subscribe to map events before this base stores the map.
 */
namespace NorvoTix.MapKit.Wpf
{
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;

    public abstract class MapTool : Control
    {
        public static readonly DependencyProperty MapProperty = DependencyProperty.Register("Map", typeof(MapControl), typeof(MapTool), new PropertyMetadata(null, new PropertyChangedCallback(MapTool.MapChangedCallBack)));

        private static void MapChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapTool view = d as MapTool;
            if (view != null)
            {
                view.ConnectTo((MapControl)e.NewValue);
            }
        }

        public MapControl Map
        {
            get
            {
                return (MapControl)base.GetValue(MapProperty);
            }
            set
            {
                if (this.Map != value)
                {
                    base.SetValue(MapProperty, value);
                }
            }
        }

        /// <summary>
        /// Storing a value that is already held raises no second change callback, so calling this
        /// from the Map callback does not recurse.
        /// </summary>
        protected virtual void ConnectTo(MapControl map)
        {
            base.SetValue(MapProperty, map);
        }
    }
}
