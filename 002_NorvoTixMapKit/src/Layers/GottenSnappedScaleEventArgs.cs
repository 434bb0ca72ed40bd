namespace NorvoTix.MapKit.Layers
{
    using System;

    /// <summary>
    /// The gotten snapped scale event arguments class.
    /// </summary>
    public class GottenSnappedScaleEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GottenSnappedScaleEventArgs"/> class.
        /// </summary>
        /// <param name="snappedScale">
        /// The snapped scale.
        /// </param>
        /// <param name="snappedScaleIndex">
        /// The snapped scale index.
        /// </param>
        public GottenSnappedScaleEventArgs(double snappedScale, int snappedScaleIndex)
        {
            // Both values start as the nearest listed scale and its index; Query reads them back
            // after the event, so a handler may replace either one.
            this.SnappedScale = snappedScale;
            this.SnappedScaleIndex = snappedScaleIndex;
        }

        /// <summary>
        /// Gets or sets the snapped scale.
        /// </summary>
        public double SnappedScale { get; set; }

        /// <summary>
        /// Gets or sets the snapped scale index.
        /// </summary>
        public int SnappedScaleIndex { get; set; }
    }
}
