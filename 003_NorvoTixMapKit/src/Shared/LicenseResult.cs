using System;

namespace NorvoTix.MapKit.Shared
{
    /// <summary>
    /// Provides information about license checking result.
    /// </summary>
    internal class LicenseResult
    {
        private readonly LicenseStatus status;
        private readonly bool isHandled;
        private readonly Exception exception;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseResult"/> class.
        /// </summary>
        public LicenseResult()
            : this(false, LicenseStatus.Unknown, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseResult"/> class.
        /// </summary>
        /// <param name="isHandled">Is handled the exception.</param>
        public LicenseResult(bool isHandled)
            : this(isHandled, LicenseStatus.Unknown, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseResult"/> class.
        /// </summary>
        /// <param name="isHandled">If true, then the exception has been handled.</param>
        /// <param name="status">The license status.</param>
        /// <param name="exception">The exception.</param>
        public LicenseResult(bool isHandled, LicenseStatus status, Exception exception)
        {
            // All fields are readonly, so a result cannot change once it is built.
            this.status = status;
            this.exception = exception;
            this.isHandled = isHandled;
        }

        /// <summary>
        /// Gets the license status.
        /// </summary>
        public LicenseStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// If true, then the exception has been handled.
        /// </summary>
        public bool IsHandled
        {
            get { return isHandled; }
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        public Exception Exception
        {
            get { return exception; }
        }
    }
}
