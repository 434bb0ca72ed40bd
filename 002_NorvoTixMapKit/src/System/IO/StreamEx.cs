/*
 * Supplies a Close extension for Stream that simply disposes the stream.
 */
using System.Runtime.CompilerServices;

namespace System.IO
{
    internal static class StreamEx
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Close(this Stream stream)
        {
            stream.Dispose();
        }
    }
}
