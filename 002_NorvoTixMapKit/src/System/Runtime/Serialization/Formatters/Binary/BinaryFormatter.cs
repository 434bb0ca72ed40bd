/*
 * Keeps the Deserialize and Serialize signatures available, but both throw NotSupportedException
 * on every call, so nothing is ever read from or written to the stream.
 */
using System.Runtime.CompilerServices;
using System.IO;

namespace System.Runtime.Serialization.Formatters.Binary
{
    public class BinaryFormatter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Deserialize(Stream serializationStream)
        {
            // notice: BinaryFormatter not supported by dotnetcore.
            throw new NotSupportedException("BinaryFormatter doesn't support in DotNetCore yet.");
        }


        /// <summary>
        /// Serialize fails the same way whatever graph is passed, including null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(Stream serializationStream, object graph)
        {
            // notice: BinaryFormatter not supported by dotnetcore.
            throw new NotSupportedException("BinaryFormatter doesn't support in DotNetCore yet.");
        }
    }
}
