/*
 * Event arguments that carry a byte array of status data, set by the constructor and read or
 * replaced through one property.
 */
using System;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Utilities
{
    public class CaughtStatusEventArgs : EventArgs
    {
        private byte[] statusData;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaughtStatusEventArgs(byte[] statusData)
        {
            // The array is stored by reference, not copied, so later changes to the caller's array
            // show through StatusData.
            this.statusData = statusData;
        }

        public byte[] StatusData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.statusData; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.statusData = value; }
        }
    }
}
