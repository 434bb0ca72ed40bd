namespace NorvoTix.MapKit.Resources
{
    /// <summary>
    /// Message texts of the core's exceptions.
    /// </summary>
    internal static class Strings
    {
        internal const string NotSupportedBasedOnEditableTypes = "The source does not support editing of type {0}.";
    }
}
