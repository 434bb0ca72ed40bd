namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// CLEAN is zero, so a default-initialised value reads as clean.
    /// </summary>
    enum CleanFaxData
    {
        CLEAN = 0x0, 	/* no errors detected */
        REGENERATED = 0x1, 	/* receiver regenerated lines */
        UNCLEAN = 0x2,  /* uncorrected errors exist */
    };
}
