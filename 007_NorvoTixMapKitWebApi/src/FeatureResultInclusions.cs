namespace NorvoTix.MapKit.WebApi
{
    /// <summary>
    /// Comprises the options to exclude/include output fields in feature results.
    /// </summary>
    [System.Flags]
    public enum FeatureResultInclusions
    {
        /// <summary>
        /// No fieldValues attribute included in the results.
        /// </summary>
        None = 0,

        /// <summary>
        /// Vertices will be returned with results.
        /// </summary>
        Vertices = 1, 

        /// <summary>
        /// Wkt will be returned with results.
        /// </summary>
        Wkt = 2,

        /// <summary>
        /// Attributes will be returned with results.
        /// </summary>
        FieldValues = 4,

        /// <summary>
        /// Wkt and Attributes will be returned with results.
        /// </summary>
        Default = 6, 

        /// <summary>
        /// Id, Vertices, Wkt and Attributes will be returned with results.
        /// </summary>
        All = 7, 

    }
}
