/*
 * Supplies a Close extension for BinaryWriter that simply disposes the writer.
 */
using System.Runtime.CompilerServices;

namespace System.IO
{
    internal static class BinaryWriterEx
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Close(this BinaryWriter writer)
        {
            writer.Dispose();
        }
    }
}
