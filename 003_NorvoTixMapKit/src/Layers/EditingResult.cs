/*
 * Holds the outcome of an edit: how many changes succeeded and failed, whether it was canceled,
 * and failure reasons keyed by string.
 */
using System.Collections.Generic;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Editing result.
    /// </summary>
    public class EditingResult
    {
        private int successCount;
        private int failureCount;
        private bool isCanceled;
        private Dictionary<string, string> failureReasons;

        /// <summary>
        /// Starts with zero counts and an empty reason dictionary; IsCanceled is set by neither
        /// constructor, so it starts false.
        /// </summary>
        public EditingResult()
            : this(0, 0, new Dictionary<string, string>())
        {
        }

        public EditingResult(int successCount, int failureCount, Dictionary<string, string> failureReasons)
        {
            this.successCount = successCount;
            this.failureCount = failureCount;
            // The caller's dictionary is stored, not copied, so later changes on either side are
            // shared.
            this.failureReasons = failureReasons;
        }

        public int SuccessCount
        {
            get { return successCount; }
            set { successCount = value; }
        }

        public int FailureCount
        {
            get { return failureCount; }
            set { failureCount = value; }
        }

        public bool IsCanceled
        {
            get { return isCanceled; }
            set { isCanceled = value; }
        }

        public Dictionary<string, string> FailureReasons
        {
            get { return failureReasons; }
        }
    }
}
