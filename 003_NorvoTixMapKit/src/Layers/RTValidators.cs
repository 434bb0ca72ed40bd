using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// RTValidators
    /// </summary>
    static class RTValidators
    {
        /// <summary>
        /// Page pageNumber validation
        /// </summary>
        /// <param name="pageNumber">The page pageNumber.</param>
        public static void CheckPageNumberIsValid(uint pageNumber)
        {
            // Page number 0 is rejected and never accepted as a data page.
            if (pageNumber == 0)
            {
                throw new InvalidOperationException("DataPage's pageNo can't be zero!");
            }
        }
    }
}
