using System;
using System.Windows.Forms;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// Contains states for the KeyDown event.
    /// </summary>
    public class MapKeyDownEventArgs : EventArgs
    {
        private Keys _Key;

        /// <summary>
        /// Carries the pressed key; the property can be changed by handlers.
        /// </summary>
        public MapKeyDownEventArgs(Keys key) { _Key = key; }

        /// <summary>
        /// Returns key data.
        /// </summary>
        public Keys Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
    }
}
