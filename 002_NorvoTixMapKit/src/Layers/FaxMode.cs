using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// CLASSIC is zero, so it only means no flags set; CLASSF equals NORTC.
    /// </summary>
    [Flags]
    enum FaxMode
    {
        CLASSIC = 0x0,	/* Classic TIFF with requant uncompressed	*/
        NORTC = 0x1,	/* Ignore RTC at EOL				*/
        NOEOL = 0x2,	/* No EOL code at end of row			*/
        BYTEALIGN = 0x4,	/* Byte align row				*/
        WORDALIGN = 0x8,	/* Word align row				*/
        CLASSF = NORTC	/* TIFF Class F					*/
    }
}
