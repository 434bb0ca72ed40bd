using System;
using NorvoTix.MapKit.Layers;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// Pj_Hammer to Pj_Omerc against Debian's proj: one point forward, and back where PROJ has an
    /// inverse.
    /// </summary>
    public class ProjectionClassesHammerToOmercTests
    {
        [Theory]
        // echo 30 45 | proj -f '%.6f' +proj=hammer +a=6370997
        [InlineData("Hammer", "+a=6370997", 30, 45, 2542084.192038, 4910929.547382, true)]
        // echo 30 -45 | proj -f '%.6f' +proj=hatano +a=6370997
        [InlineData("Hatano", "+a=6370997", 30, -45, 2537557.050747, -5487953.441422, true)]
        // echo 8 46.5 | proj -f '%.6f' +proj=imw_p +a=6378137 +rf=298.257222101 +lat_1=44 +lat_2=48 +lon_0=6
        [InlineData("Imw_p", "+a=6378137 +rf=298.257222101 +lat_1=44 +lat_2=48 +lon_0=6", 8, 46.5, 153420.899745, 279698.830121, true)]
        // echo 30 45 | proj -f '%.6f' +proj=kav5 +a=6370997
        [InlineData("Kav5", "+a=6370997", 30, 45, 2537787.437982, 5253350.014598, true)]
        // echo 30 45 | proj -f '%.6f' +proj=kav7 +a=6370997
        [InlineData("Kav7", "+a=6370997", 30, 45, 2604044.127525, 5003769.342811, true)]
        // echo 14.42 50.08 | proj -f '%.6f' +proj=krovak +a=6377397.155 +rf=299.1528128
        [InlineData("Krovak", "+a=6377397.155 +rf=299.1528128", 14.42, 50.08, -743101.013895, -1043898.660356, true)]
        // echo 47.5 -20 | proj -f '%.6f' +proj=labrd +a=6378388 +rf=297 +lat_0=-18.9 +lon_0=46.43722916666667 +azi=18.9 +k_0=0.9995 +x_0=400000 +y_0=800000
        [InlineData("Labrd", "+a=6378388 +rf=297 +lat_0=-18.9 +lon_0=46.43722916666667 +azi=18.9 +k_0=0.9995 +x_0=400000 +y_0=800000", 47.5, -20, 511174.713729, 677935.669621, true)]
        // echo 5 48 | proj -f '%.6f' +proj=laea +a=6378137 +rf=298.257222101 +lat_0=52 +lon_0=10 +x_0=4321000 +y_0=3210000
        [InlineData("Laea", "+a=6378137 +rf=298.257222101 +lat_0=52 +lon_0=10 +x_0=4321000 +y_0=3210000", 5, 48, 3948000.657653, 2777782.360175, true)]
        // echo 30 45 | proj -f '%.6f' +proj=lagrng +a=6370997 +lat_1=30
        [InlineData("Lagrng", "+a=6370997 +lat_1=30", 30, 45, 1665809.074370, 1073541.517563, true)]
        // echo 30 45 | proj -f '%.6f' +proj=larr +a=6370997
        [InlineData("Larr", "+a=6370997", 30, 45, 3070473.681979, 5436729.305120, false)]
        // echo 30 45 | proj -f '%.6f' +proj=lask +a=6370997
        [InlineData("Lask", "+a=6370997", 30, 45, 2931529.206434, 5323872.125620, false)]
        // echo 10 50 0 0 | cct -d 10 +proj=latlon +a=6378137 +rf=298.257223563   (10 50 degrees; Fwd leaves radians)
        [InlineData("Latlon", "+a=6378137 +rf=298.257223563", 10, 50, 0.17453292519943295, 0.8726646259971648, true)]
        // echo 10 50 0 0 | cct -d 10 +proj=latlong +a=6378137 +rf=298.257223563   (10 50 degrees; Fwd leaves radians)
        [InlineData("Latlong", "+a=6378137 +rf=298.257223563", 10, 50, 0.17453292519943295, 0.8726646259971648, true)]
        // echo 2.35 48.85 | proj -f '%.6f' +proj=lcc +a=6378137 +rf=298.257222101 +lat_1=49 +lat_2=44 +lat_0=46.5 +lon_0=3 +x_0=700000 +y_0=6600000
        [InlineData("Lcc", "+a=6378137 +rf=298.257222101 +lat_1=49 +lat_2=44 +lat_0=46.5 +lon_0=3 +x_0=700000 +y_0=6600000", 2.35, 48.85, 652301.564831, 6861302.725900, true)]
        // echo -95 40 | proj -f '%.6f' +proj=lcca +a=6378137 +rf=298.257223563 +lat_0=35 +lon_0=-100
        [InlineData("Lcca", "+a=6378137 +rf=298.257223563 +lat_0=35 +lon_0=-100", -95, 40, 428449.997641, 566362.948821, true)]
        // echo 20 50 | proj -f '%.6f' +proj=leac +a=6378137 +rf=298.257223563 +lat_1=40 +lon_0=10
        [InlineData("Leac", "+a=6378137 +rf=298.257223563 +lat_1=40 +lon_0=10", 20, 50, 689174.650567, 5167045.403709, true)]
        // echo -160 20 | proj -f '%.6f' +proj=lee_os +a=6378137 +rf=298.257223563
        [InlineData("Lee_os", "+a=6378137 +rf=298.257223563", -160, 20, 403377.569735, 2467241.055596, true)]
        // echo 10 50 0 0 | cct -d 10 +proj=longlat +a=6378137 +rf=298.257223563   (10 50 degrees; Fwd leaves radians)
        [InlineData("Longlat", "+a=6378137 +rf=298.257223563", 10, 50, 0.17453292519943295, 0.8726646259971648, true)]
        // echo 10 50 0 0 | cct -d 10 +proj=lonlat +a=6378137 +rf=298.257223563   (10 50 degrees; Fwd leaves radians)
        [InlineData("Lonlat", "+a=6378137 +rf=298.257223563", 10, 50, 0.17453292519943295, 0.8726646259971648, true)]
        // echo 30 45 | proj -f '%.6f' +proj=loxim +a=6370997 +lat_1=40
        [InlineData("Loxim", "+a=6370997 +lat_1=40", 30, 45, 2457351.262703, 555974.371423, true)]
        // echo -24 10 | proj -f '%.6f' +proj=lsat +a=6378137 +rf=298.257222101 +lsat=5 +path=100
        [InlineData("Lsat", "+a=6378137 +rf=298.257222101 +lsat=5 +path=100", -24, 10, 41256316.801654, -3042736.260755, true)]
        // echo 30 45 | proj -f '%.6f' +proj=mbt_fps +a=6370997
        [InlineData("Mbt_fps", "+a=6370997", 30, 45, 2569433.755165, 5276238.314665, true)]
        // echo 25 40 | proj -f '%.6f' +proj=mil_os +a=6378137 +rf=298.257223563
        [InlineData("Mil_os", "+a=6378137 +rf=298.257223563", 25, 40, 406194.591922, 2274483.777227, true)]
        // echo 30 45 | proj -f '%.6f' +proj=nicol +a=6370997
        [InlineData("Nicol", "+a=6370997", 30, 45, 2490567.291063, 5242395.356548, false)]
        // echo -95 45 | proj -f '%.6f' +proj=nsper +a=6370997 +h=3000000 +lat_0=40 +lon_0=-100
        [InlineData("Nsper", "+a=6370997 +h=3000000 +lat_0=40 +lon_0=-100", -95, 45, 387802.987789, 559319.824462, true)]
        // echo 174.76 -36.85 | proj -f '%.6f' +proj=nzmg +a=6378388 +rf=297
        [InlineData("Nzmg", "+a=6378388 +rf=297", 174.76, -36.85, 2667368.262927, 6482219.908298, true)]
        // echo -90 40 | proj -f '%.6f' +proj=ocea +a=6370997 +lat_1=30 +lon_1=-100 +lat_2=45 +lon_2=-80
        [InlineData("Ocea", "+a=6370997 +lat_1=30 +lon_1=-100 +lat_2=45 +lon_2=-80", -90, 40, 14432232.458551, -105667.312232, true)]
        // echo 30 45 | proj -f '%.6f' +proj=oea +a=6370997 +m=1 +n=2 +theta=10 +lat_0=30 +lon_0=20
        [InlineData("Oea", "+a=6370997 +m=1 +n=2 +theta=10 +lat_0=30 +lon_0=20", 30, 45, 1070561.913991, 1555153.137713, true)]
        // echo 101.7 3.15 | proj -f '%.6f' +proj=omerc +a=6377295.664 +rf=300.8017 +lat_0=4 +lonc=102.25 +alpha=323.0257905 +k=0.99984 +x_0=804670.24 +y_0=0 +no_uoff +gamma=323.1301023611111
        [InlineData("Omerc", "+a=6377295.664 +rf=300.8017 +lat_0=4 +lonc=102.25 +alpha=323.0257905 +k=0.99984 +x_0=804670.24 +y_0=0 +no_uoff +gamma=323.1301023611111", 101.7, 3.15, 411564.319869, 348576.124602, true)]
        public void ProjectsLikeProj(string label, string parameters, double lon, double lat, double x, double y, bool inverse)
        {
            ProjType projection = label switch
            {
                "Hammer" => new Pj_Hammer(label, "desc"),
                "Hatano" => new Pj_Hatano(label, "desc"),
                "Imw_p" => new Pj_Imw_p(label, "desc"),
                "Kav5" => new Pj_Kav5(label, "desc"),
                "Kav7" => new Pj_Kav7(label, "desc"),
                "Krovak" => new Pj_Krovak(label, "desc"),
                "Labrd" => new Pj_Labrd(label, "desc"),
                "Laea" => new Pj_Laea(label, "desc"),
                "Lagrng" => new Pj_Lagrng(label, "desc"),
                "Larr" => new Pj_Larr(label, "desc"),
                "Lask" => new Pj_Lask(label, "desc"),
                "Latlon" => new Pj_Latlon(label, "desc"),
                "Latlong" => new Pj_Latlong(label, "desc"),
                "Lcc" => new Pj_Lcc(label, "desc"),
                "Lcca" => new Pj_Lcca(label, "desc"),
                "Leac" => new Pj_Leac(label, "desc"),
                "Lee_os" => new Pj_Lee_os(label, "desc"),
                "Longlat" => new Pj_Longlat(label, "desc"),
                "Lonlat" => new Pj_Lonlat(label, "desc"),
                "Loxim" => new Pj_Loxim(label, "desc"),
                "Lsat" => new Pj_Lsat(label, "desc"),
                "Mbt_fps" => new Pj_Mbt_fps(label, "desc"),
                "Mil_os" => new Pj_Mil_os(label, "desc"),
                "Nicol" => new Pj_Nicol(label, "desc"),
                "Nsper" => new Pj_Nsper(label, "desc"),
                "Nzmg" => new Pj_Nzmg(label, "desc"),
                "Ocea" => new Pj_Ocea(label, "desc"),
                "Oea" => new Pj_Oea(label, "desc"),
                "Omerc" => new Pj_Omerc(label, "desc"),
                _ => throw new ArgumentException(label),
            };
            ProjectionSetup.SetUp(projection, parameters);

            var (px, py) = ProjectionSetup.Forward(projection, lon, lat);
            Assert.True(Near(px, x) && Near(py, y), $"{label}: forward gave {px:F6} {py:F6}, proj {x:F6} {y:F6}");
            if (inverse)
            {
                var (plon, plat) = ProjectionSetup.Inverse(projection, x, y);
                Assert.True(Math.Abs(plon - lon) <= 1e-7 && Math.Abs(plat - lat) <= 1e-7, $"{label}: inverse gave {plon:F9} {plat:F9}");
            }
        }

        static bool Near(double actual, double expected)
        {
            double d = Math.Abs(actual - expected);
            return d <= 0.01 || d <= 1e-7 * Math.Abs(expected);
        }
    }
}
