using System;

namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// Provides data for the rotation changed event.
    /// </summary>
    public class RotationChangedEventArgs : EventArgs
    {
        private double oldRotation;
        private double newRotation;

        /// <summary>
        /// Initializes a new instance of the <see cref="RotationChangedEventArgs" /> class.
        /// </summary>
        /// <param name="oldRotation">The old rotation.</param>
        /// <param name="newRotation">The new rotation.</param>
        public RotationChangedEventArgs(double oldRotation, double newRotation)
        {
            this.oldRotation = oldRotation;
            this.newRotation = newRotation;
        }

        /// <summary>
        /// Gets or sets the new rotation.
        /// </summary>
        /// <value>The new rotation.</value>
        public double NewRotation
        {
            // This setter is public, so a handler can overwrite the value that later handlers will
            // see.
            get { return newRotation; }
            set { newRotation = value; }
        }

        /// <summary>
        /// Gets or sets the old rotation.
        /// </summary>
        /// <value>The old rotation.</value>
        public double OldRotation
        {
            get { return oldRotation; }
            set { oldRotation = value; }
        }
    }
}
