using System;

namespace NorvoTix.MapKit.Shared
{
    /// <summary>
    /// The exception thrown when the license is invalid.
    /// </summary>
    internal class InvalidLicenseException : Exception
    {
        /// <summary>
        /// This holds the status that explains the failure, so callers can react to the reason and
        /// not only to the message text.
        /// </summary>
        private LicenseStatus status;

        /// <summary>
        /// Initializes a new instance of the InvalidLicenseException class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception. </param>
        /// <param name="status">The license status. </param>
        public InvalidLicenseException(string message, LicenseStatus status)
            : this(message, status, null)
        { }

        /// <summary>
        /// Initializes a new instance of the InvalidLicenseException class with a specified error message
        /// and a reference to the inner exception that is the caused.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="status">The license status. </param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public InvalidLicenseException(string message, LicenseStatus status, Exception innerException)
            : base(message, innerException)
        {
            // The status is stored apart from the message, so it stays available even when the
            // message is reworded.
            this.status = status;
        }

        /// <summary>
        /// Gets the license status.
        /// </summary>
        public LicenseStatus Status
        {
            get { return status; }
            // The status can be replaced after construction, for example before the exception is
            // thrown again with a different status.
            set { status = value; }
        }
    }
}
