namespace NorvoTix.MapKit.Layers {
    /// <summary>
    /// Double-precision x/y pair in projected units, the counterpart of LP.
    /// </summary>
    internal struct XY {
        internal double x;
        internal double y;
    }
}
