/*
 * Holds one looked-up parameter as a flag, double, integer or string.
 */
namespace NorvoTix.MapKit.Layers
{
    class ParaValue
    {
        internal bool t;
        internal double f;
        internal int i;
        internal string s;
    }
}
