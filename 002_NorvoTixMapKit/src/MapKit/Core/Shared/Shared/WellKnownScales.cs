/*
 * Named map scales run from World down to Streets, with Maximum and Minimum as outer bounds, and
 * each named level is roughly a half or a quarter of the one before it.
 */
namespace MapKit.Core.Shared.Shared
{
    /// <summary>
    /// 表示常用的地图比例
    /// </summary>
    public static class WellKnownScales
    {
        /// <summary>
        /// These are const fields, so callers compile the values in and must be rebuilt whenever
        /// one changes.
        /// </summary>
        public const double Maximum = double.MaxValue;
        public const double Minimum = 1d;
        public const double World = 2.95295894e+08;
        public const double Continent = 1.476479465e+08;
        public const double Countries = 3.6911985875e+07;
        public const double Country = 1.84559924375e+07;
        public const double States = 9.22799571875e+06;
        public const double State = 4.613997359375e+06;
        public const double Counties = 2.3069981796875e+06;
        public const double County = 576748.794921875;
        public const double MetropolitanArea = 144186.44873046875;
        public const double Cities = 72092.72436523438;
        public const double City = 36045.86218261719;
        public const double Town = 9010.715545654297;
        public const double Neighborhood = 4504.857772827148;
        public const double Streets = 2251.92888641;
    }
}
