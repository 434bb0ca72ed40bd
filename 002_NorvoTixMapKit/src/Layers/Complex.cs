/*
 * A value struct, so assignment copies both double fields x and y.
 */
namespace NorvoTix.MapKit.Layers
{
    struct Complex
    {	/*****	RECTANGULAR REPRESENTATION  ****/
        internal double x, y;
    };
}
