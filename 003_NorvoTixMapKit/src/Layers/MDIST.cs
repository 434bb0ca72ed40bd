namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Coefficients of the meridian distance series: nb is the index of the last term in b, E the
    /// factor of phi. A null b is allocated for the longest series.
    /// </summary>
    internal class MDIST
    {
        private const int MAX_ITER = 20;

        internal int nb;
        internal double es;
        internal double E;
        internal double[] b;

        internal MDIST(int nb, double es, double E, double[] b)
        {
            this.nb = nb;
            this.es = es;
            this.E = E;
            this.b = b ?? new double[MAX_ITER];
        }
    }
}
