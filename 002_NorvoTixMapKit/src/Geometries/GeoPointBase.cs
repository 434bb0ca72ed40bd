/*
 * Point-type base whose simplification returns the same instance, whatever the tolerance or
 * simplification type.
 */
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    public abstract class GeoPointBase : Geometry
    {
        protected override Geometry SimplifyCore(double tolerance, SimplificationType simplificationType)
        {
            return this;
        }
    }
}
