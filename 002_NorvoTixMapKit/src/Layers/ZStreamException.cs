/*
 * An IOException subtype that adds only two constructors: one empty, and one that passes a message
 * to IOException.
 */
namespace NorvoTix.MapKit.Layers
{
    using System.IO;
    using System.Runtime.CompilerServices;

    internal class ZStreamException : IOException
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZStreamException()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZStreamException(string s) : base(s)
        {
        }
    }
}
