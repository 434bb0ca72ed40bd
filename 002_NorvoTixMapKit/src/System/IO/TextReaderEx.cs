using System.Runtime.CompilerServices;

namespace System.IO
{
    /// <summary>
    /// Supplies Close() for text and binary readers. Both simply dispose.
    /// </summary>
    internal static class TextReaderEx
    {
        /// <summary>
        /// Closes the System.IO.TextReader and releases any system resources associated with the TextReader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Close(this TextReader textReader)
        {
            textReader.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Close(this BinaryReader binaryReader)
        {
            binaryReader.Dispose();
        }
    }
}
