/*
 * Code n means ten to the minus n microdensitometer units, so 3 is 0.001.
 */
namespace NorvoTix.MapKit.Layers
{
    enum ColorResponseUnit
    {
        CRU10S = 1,		/* 0.1 microdensitometer units*/
        CRU100S = 2,	/* 0.01 ... */
        CRU1000S = 3,	/* 0.001 ... */
        CRU10000S = 4,	/* 0.0001 ... */
        CRU100000S = 5	/* 0.00001 ... */
    }
}
