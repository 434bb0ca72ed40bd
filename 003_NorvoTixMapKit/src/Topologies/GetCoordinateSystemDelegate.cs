/*
 * Internal generic delegate marked Obsolete with error set to true, so any use of it fails to
 * compile.
 */
using System;
using System.Diagnostics.CodeAnalysis;


namespace NorvoTix.MapKit.Topologies {
    [Obsolete("Not used", true)]
    internal delegate TCoordinateSystem GetCoordinateSystemDelegate<TCoordinateSystem>(string init);
}
