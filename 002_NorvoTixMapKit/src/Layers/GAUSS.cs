namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Four doubles; passing it by value copies all of them.
    /// </summary>
    struct GAUSS
    {	/* Plane coordinate system (Gauss-Kruger) definition */
        internal double C, K, C1, C2;
    };
}
