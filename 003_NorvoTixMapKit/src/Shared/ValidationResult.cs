namespace NorvoTix.MapKit.Shared
{
    /// <summary>
    /// Class that contains the result of a license validation.
    /// </summary>
    public class ValidationResult
    {
        private bool isValid;

        private string error;
        
        /// <summary>
        /// Initializes a new instance of the ValidationResult class that reports a valid result.
        /// </summary>
        public ValidationResult()
            : this(true, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ValidationResult class.
        /// </summary>
        /// <param name="isValid">Whether the license is valid.</param>
        /// <param name="error">Error message.</param>
        public ValidationResult(bool isValid, string error)
        {
            // The values are stored exactly as passed. No check links a false IsValid to a
            // non-empty Error.
            IsValid = isValid;
            Error = error;
        }

        /// <summary>
        /// Gets or sets whether the license is valid.
        /// </summary>
        public bool IsValid
        {
            // Plain backing-field access with no side effects, so setting the value later replaces
            // it outright.
            get { return isValid; }
            set { isValid = value; }
        }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        public string Error
        {
            get { return error; }
            set { error = value; }
        }

    }
}
