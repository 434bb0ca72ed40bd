/*
 * Groups h, k, conv and an int code as mutable fields.
 */
namespace NorvoTix.MapKit.Layers
{
    internal class Factors
    {
        internal double h;
        internal double k;
        internal double conv;
        internal int code;
    }
}
