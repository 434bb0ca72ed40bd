using System;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Utilities
{
    /// <summary>
    /// This class provides the data of a caught status.
    /// </summary>
    public class CaughtStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CaughtStatusEventArgs"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaughtStatusEventArgs(byte[] statusData)
        {
            // The array is kept by reference, not copied, so later changes the caller makes to it
            // show through StatusData.
            this.statusData = statusData;
        }

        /// <summary>
        /// Gets or sets the data contained in the message.
        /// </summary>
        public byte[] StatusData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return statusData;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                statusData = value;
            }
        }

        /// <summary>
        /// Data contained in the message.
        /// </summary>
        private byte[] statusData;
    }
}
