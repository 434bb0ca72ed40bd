/*
 * Immutable carrier for the outcome of a license check: a status, whether the outcome was handled,
 * and any exception raised during the check. All three values are set once through the
 * three-argument constructor, which the other two chain to.
 */
using System;
using System.Diagnostics;

namespace NorvoTix.MapKit.Shared
{
    /// <summary>
    /// 产品授权结果。
    /// </summary>
    internal class LicenseResult
    {
        #region 成员变量

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool isHandled;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly LicenseStatus status;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Exception exception;

        #endregion

        #region 构造函数

        /// <summary>
        /// 初始化 <see cref="LicenseResult"/> 的新实例。
        /// </summary>
        public LicenseResult() : this(false, LicenseStatus.Unknown, null) { }

        /// <summary>
        /// The status defaults to Unknown and the exception to null, as in the parameterless form.
        /// </summary>
        public LicenseResult(bool isHandled) : this(isHandled, LicenseStatus.Unknown, null) { }

        /// <summary>
        /// 初始化 <see cref="LicenseResult"/> 的新实例。
        /// </summary>
        public LicenseResult(bool isHandled, LicenseStatus status, Exception exception)
        {
            // The fields are readonly, so a different outcome needs a new instance.
            this.status = status;
            this.exception = exception;
            this.isHandled = isHandled;
        }

        #endregion

        #region 公共属性

        /// <summary>
        /// 产品授权状态。
        /// </summary>
        public LicenseStatus Status { get { return status; } }

        /// <summary>
        /// 获取一个值，指示授权结果是否已被处理。
        /// </summary>
        public bool IsHandled { get { return isHandled; } }

        /// <summary>
        /// 获取执行过程的异常。
        /// </summary>
        public Exception Exception { get { return exception; } }

        #endregion
    }
}
