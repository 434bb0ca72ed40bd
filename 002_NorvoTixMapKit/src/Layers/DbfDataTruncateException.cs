/*
 * Internal exception that passes a message, and optionally an inner exception, straight to the
 * base Exception constructors.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    internal class DbfDataTruncateException : Exception
    {
        public DbfDataTruncateException(string message)
            : base(message)
        {
        }
        
        public DbfDataTruncateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
