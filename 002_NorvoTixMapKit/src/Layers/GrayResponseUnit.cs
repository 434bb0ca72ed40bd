/*
 * Gray response codes one to five each mean ten to the minus code units, so 5 is 0.00001.
 */
namespace NorvoTix.MapKit.Layers
{
    enum GrayResponseUnit
    {
        GRU10S = 1,		/* 0.1 microdensitometer units*/
        GRU100S = 2,	/* 0.01 ... */
        GRU1000S = 3,	/* 0.001 ... */
        GRU10000S = 4,	/* 0.0001 ... */
        GRU100000S = 5	/* 0.00001 ... */
    }
}
