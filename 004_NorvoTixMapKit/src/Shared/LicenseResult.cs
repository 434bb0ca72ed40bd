using System;

// ReSharper disable CheckNamespace

namespace NorvoTix.MapKit.Shared
// ReSharper restore CheckNamespace
{
    #region LicenseResult

    /// <summary>
    /// Defines valid license check result.
    /// </summary>
    internal class LicenseResult
    {
        #region Fields

        /// <summary>
        /// The outcome of a licence check: the status, whether it was handled, and any exception
        /// raised while getting the licence.
        /// </summary>
        private readonly LicenseStatus m_Status;

        private readonly bool m_IsHandled;

        private readonly Exception m_Exception;

        #endregion

        #region Constructors

        /// <summary>
        /// The default is unhandled, with an Unknown status and no exception.
        /// </summary>
        public LicenseResult() : this(false, LicenseStatus.Unknown, null)
        {
        }

        public LicenseResult(bool isHandled) : this(isHandled, LicenseStatus.Unknown, null)
        {
        }

        /// <summary>
        /// All fields are read-only and set here once, so a result cannot change after it is
        /// created.
        /// </summary>
        public LicenseResult(bool isHandled, LicenseStatus status, Exception exp)
        {
            m_Status = status;

            m_Exception = exp;

            m_IsHandled = isHandled;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current license status.
        /// </summary>
        public LicenseStatus Status
        {
            get { return m_Status; }
        }

        /// <summary>
        /// Gets a value indicating whether this library is handled or not.
        /// </summary>
        public bool IsHandled
        {
            get { return m_IsHandled; }
        }

        /// <summary>
        /// Gets the exception thrown if the machine cannot get the license.
        /// </summary>
        public Exception Exception
        {
            get { return m_Exception; }
        }

        #endregion
    }

    #endregion
}
