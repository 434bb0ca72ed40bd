namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Values start at 1, so the default 0 matches neither order.
    /// </summary>
    enum FillOrder
    {
        MSB2LSB = 1,	/* most significant -> least */
        LSB2MSB = 2	/* least significant -> most */
    }
}
