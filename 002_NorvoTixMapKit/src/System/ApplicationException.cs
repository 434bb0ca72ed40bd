/*
 * Defines an internal exception type in the System namespace whose three constructors pass any
 * message and inner exception straight to Exception.
 */
using System.Runtime.CompilerServices;

namespace System
{
    internal class ApplicationException : Exception
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApplicationException() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApplicationException(string message) : base(message) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApplicationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
