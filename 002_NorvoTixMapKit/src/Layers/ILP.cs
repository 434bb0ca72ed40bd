/*
 * A value struct that holds two internal integer fields, u and v.
 */
namespace NorvoTix.MapKit.Layers
{
    struct ILP
    {	/*****	INTEGER POINT	******/
        internal int u;
        internal int v;
    };
}
