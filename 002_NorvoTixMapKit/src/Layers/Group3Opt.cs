using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// UNKNOWN is -1 with every bit set, so bit tests on it match every flag.
    /// </summary>
    [Flags]
    enum Group3Opt
    {
        UNKNOWN = (-1),	/* dynamically decide the format */
        ENCODING2D = 0x1,	/* 2d-encoded data*/
        UNCOMPRESSED = 0x2,	/* data not compressed */
        FILLBITS = 0x4,	/* fill bits before EOL code */

    }
}
