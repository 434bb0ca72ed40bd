/*
 * Publishes named map scales as const doubles: Maximum is double.MaxValue, Minimum is 1.0, and
 * World through Streets descend from 295,295,894 to about 2,252. Because they are const, the
 * compiler copies each value into calling code, so changing one here takes effect only after
 * callers are recompiled.
 */
namespace MapKit.Core.Shared.Shared
{
    public static class WellKnownScales
    {
        public const double Maximum = double.MaxValue;
        public const double Minimum = 1.0;
        public const double World = 2.95295894E+008;
        public const double Continent = 1.476479465E+008;
        public const double Countries = 3.6911985875E+007;
        public const double Country = 1.84559924375E+007;
        public const double States = 9.22799571875E+006;
        public const double State = 4.613997359375E+006;
        public const double Counties = 2.3069981796875E+006;
        public const double County = 576748.794921875;
        public const double MetropolitanArea = 144186.44873046875;
        public const double Cities = 72092.72436523438;
        public const double City = 36045.86218261719;
        public const double Town = 9010.715545654297;
        public const double Neighborhood = 4504.857772827148;
        public const double Streets = 2251.92888641;
    }
}
