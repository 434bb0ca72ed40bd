using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// There is no zero member, so a value with no bits set has no name.
    /// </summary>
    [Flags]
    enum FileType
    {
        REDUCEDIMAGE = 0x1,	/* reduced resolution version */
        PAGE = 0x2,	/* one page of many */
        MASK = 0x4	/* transparency mask */
    }
}
