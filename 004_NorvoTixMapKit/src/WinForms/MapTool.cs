/*
 * Base control for tools that attach to a MapControl: assigning Map calls the virtual ConnectTo
 * only when the value differs, and subclasses override ConnectTo to subscribe to map events.
 */
using System.Windows.Forms;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.WinForms
{
    public class MapTool : UserControl
    {
        private MapControl map;

        protected MapTool()
        {
        }

        public MapControl Map
        {
            get { return map; }
            set
            {
                if (map != value)
                    ConnectTo(value);
            }
        }

        public virtual void ConnectTo(MapControl map)
        {
            // A null map is ignored, so the previously stored map stays in place.
            if (map != null)
            {
                this.map = map;
            }
        }
    }
}
