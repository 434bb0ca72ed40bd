/*
 * An exception that carries a LicenseStatus alongside its message, so code that catches it can
 * tell which license state caused the failure; LicenseHelper creates it for unexpected statuses
 * and for status data that fails its freshness check.
 */
using System;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Shared
{
    internal class InvalidLicenseException : Exception
    {
        private LicenseStatus _status;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InvalidLicenseException(string message, LicenseStatus status) : this(message, status, null) { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InvalidLicenseException(string message, LicenseStatus status, Exception inner) : base(message, inner)
        {
            _status = status;
        }

        public LicenseStatus Status
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _status; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _status = value; }
        }
    }
}
