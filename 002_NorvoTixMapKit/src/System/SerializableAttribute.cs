/*
 * Declares an internal, empty attribute in the System namespace that holds no data.
 */
using System.Runtime.CompilerServices;

namespace System
{
    internal class SerializableAttribute : Attribute
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SerializableAttribute()
        {
        }
    }
}
