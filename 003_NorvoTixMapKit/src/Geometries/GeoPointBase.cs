/*
 * Point geometries skip simplification: SimplifyCore returns this same instance.
 */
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
