/*
 * Passes a pressed keyboard key from the map control to subscribers.
 */
using System;
using System.Windows.Input;

namespace NorvoTix.MapKit.Wpf
{
    public class MapKeyDownEventArgs : EventArgs
    {
        public MapKeyDownEventArgs(Key key)
        {
            this.Key = key;
        }

        public Key Key { get; set; }
    }
}
