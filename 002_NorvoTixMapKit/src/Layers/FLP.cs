namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Floats keep about seven significant digits, which limits coordinate precision.
    /// </summary>
    struct FLP
    {	/*****	FLOATING POINT FORWARD	******/
        internal float u;            /* Longitude */
        internal float v;            /* Latitude */
    };
}
