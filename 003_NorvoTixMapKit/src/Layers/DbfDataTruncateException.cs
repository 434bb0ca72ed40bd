/*
 * An exception that adds no data of its own, only a message and an optional inner exception.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    class DbfDataTruncateException : Exception
    {
        public DbfDataTruncateException(string smessage) : base(smessage) { }
        public DbfDataTruncateException(string smessage, Exception innerException) : base (smessage,innerException) { }
    }
}
