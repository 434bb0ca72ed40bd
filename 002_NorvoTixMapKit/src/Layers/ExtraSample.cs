namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// UNSPECIFIED is zero and is what an unset value reads as.
    /// </summary>
    enum ExtraSample
    {
        UNSPECIFIED = 0,  /* unspecified data */
        ASSOCALPHA = 1,   /* associated alpha data */
        UNASSALPHA = 2    /* unassociated alpha data */
    };
}
