using System;
using NorvoTix.MapKit.Layers;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// One point through each projection class from Pj_Ortel to Pj_Wintri, forward and, where
    /// the class has an inverse, back, checked against PROJ's proj command (comment above each row).
    /// </summary>
    public class ProjectionClassesOrtelToWintriTests
    {
        [Theory]
        // echo 40 30 | proj -f '%.4f' +proj=ortel +a=6370997
        [InlineData("Ortel", "+a=6370997", 40, 30, 4028596.0217, 3335846.2285, false)]
        // echo 25 50 | proj -f '%.4f' +proj=ortho +a=6378137 +rf=298.257223563 +lat_0=40 +lon_0=10
        [InlineData("Ortho", "+a=6378137 +rf=298.257223563 +lat_0=40 +lon_0=10", 25, 50, 1063193.4615, 1195654.3320, true)]
        // echo -80 45 | proj -f '%.4f' +proj=pconic +a=6370997 +lat_1=20 +lat_2=60 +lon_0=-96
        [InlineData("Pconic", "+a=6370997 +lat_1=20 +lat_2=60 +lon_0=-96", -80, 45, 1180311.5305, 5653497.6304, true)]
        // echo -80 45 | proj -f '%.4f' +proj=poly +a=6378137 +rf=298.257223563 +lat_0=30 +lon_0=-96
        [InlineData("Poly", "+a=6378137 +rf=298.257223563 +lat_0=30 +lon_0=-96", -80, 45, 1253367.1447, 1788980.4911, true)]
        // echo -60 -40 | proj -f '%.4f' +proj=putp4p +a=6370997
        [InlineData("Putp4p", "+a=6370997", -60, -40, -4897753.8060, -4949503.4453, true)]
        // echo 100 -35 | proj -f '%.4f' +proj=putp5 +a=6370997 +lon_0=20
        [InlineData("Putp5", "+a=6370997 +lon_0=20", 100, -35, 7160905.1705, -3944204.5052, true)]
        // echo -120 60 | proj -f '%.4f' +proj=putp5p +a=6378137 +rf=298.257223563
        [InlineData("Putp5p", "+a=6378137 +rf=298.257223563", -120, 60, -9967286.3623, 6769071.0684, true)]
        // echo 150 70 | proj -f '%.4f' +proj=putp6 +a=6370997
        [InlineData("Putp6", "+a=6370997", 150, 70, 5528884.5131, 7853162.6860, true)]
        // echo -30 -50 | proj -f '%.4f' +proj=putp6p +a=6370997
        [InlineData("Putp6p", "+a=6370997", -30, -50, -2130741.9601, -6127292.6816, true)]
        // echo 100 47 | proj -f '%.4f' +proj=robin +a=6378137 +rf=298.257223563
        [InlineData("Robin", "+a=6378137 +rf=298.257223563", 100, 47, 8364059.6382, 5014810.7531, true)]
        // echo 8.5 47.3 | proj -f '%.4f' +proj=somerc +a=6377397.155 +rf=299.1528128 +lat_0=46.9524055555556 +lon_0=7.43958333333333 +k_0=1 +x_0=600000 +y_0=200000
        [InlineData("Somerc", "+a=6377397.155 +rf=299.1528128 +lat_0=46.9524055555556 +lon_0=7.43958333333333 +k_0=1 +x_0=600000 +y_0=200000", 8.5, 47.3, 680187.8055, 239181.4198, true)]
        // echo 10 48 | proj -f '%.4f' +proj=stere +a=6378137 +rf=298.257223563 +lat_0=52 +lon_0=5 +k_0=0.9999
        [InlineData("Stere", "+a=6378137 +rf=298.257223563 +lat_0=52 +lon_0=5 +k_0=0.9999", 10, 48, 373280.7935, -432543.7612, true)]
        // echo 4.9 52.37 | proj -f '%.4f' +proj=sterea +a=6377397.155 +rf=299.1528128 +lat_0=52.1561605555556 +lon_0=5.38763888888889 +k=0.9999079 +x_0=155000 +y_0=463000
        [InlineData("Sterea", "+a=6377397.155 +rf=299.1528128 +lat_0=52.1561605555556 +lon_0=5.38763888888889 +k=0.9999079 +x_0=155000 +y_0=463000", 4.9, 52.37, 121793.9194, 486901.2742, true)]
        // echo 30 40 | proj -f '%.4f' +proj=tcc +a=6370997
        [InlineData("Tcc", "+a=6370997", 30, 40, 2641691.0888, 4903172.7552, false)]
        // echo 40 30 | proj -f '%.4f' +proj=tcea +a=6370997 +lon_0=10 +k_0=0.8
        [InlineData("Tcea", "+a=6370997 +lon_0=10 +k_0=0.8", 40, 30, 3448403.2809, 2996930.2586, true)]
        // echo 10 45 | proj -f '%.4f' +proj=tissot +a=6370997 +lat_1=20 +lat_2=50 +lat_0=30
        [InlineData("Tissot", "+a=6370997 +lat_1=20 +lat_2=50 +lat_0=30", 10, 45, 950278.3909, 48566.7419, true)]
        // echo 15 35 | proj -f '%.4f' +proj=tpeqd +a=6370997 +lat_1=10 +lon_1=-20 +lat_2=40 +lon_2=30
        [InlineData("Tpeqd", "+a=6370997 +lat_1=10 +lon_1=-20 +lat_2=40 +lon_2=30", 15, 35, 1535419.0081, 45153.1358, true)]
        // echo 30 -80 | proj -f '%.4f' +proj=ups +a=6378137 +rf=298.257223563 +south
        [InlineData("Ups", "+a=6378137 +rf=298.257223563 +south", 30, -80, 2556475.5685, 2963843.9578, true)]
        // echo 40 30 | proj -f '%.4f' +proj=urm5 +a=6370997 +n=0.9 +q=0.5 +alpha=10
        [InlineData("Urm5", "+a=6370997 +n=0.9 +q=0.5 +alpha=10", 40, 30, 3960327.6617, 3434257.4994, false)]
        // echo 40 30 | proj -f '%.4f' +proj=urmfps +a=6370997 +n=0.7
        [InlineData("Urmfps", "+a=6370997 +n=0.7", 40, 30, 3655589.1251, 3709221.0938, true)]
        // echo 16 -30 | proj -f '%.4f' +proj=utm +a=6378137 +rf=298.257223563 +zone=33 +south
        [InlineData("Utm", "+a=6378137 +rf=298.257223563 +zone=33 +south", 16, -30, 596450.1526, 6680793.7772, true)]
        // echo -100 40 | proj -f '%.4f' +proj=vandg +a=6370997
        [InlineData("Vandg", "+a=6370997", -100, 40, -10582249.7209, 5004030.5047, true)]
        // echo 60 50 | proj -f '%.4f' +proj=vandg2 +a=6370997
        [InlineData("Vandg2", "+a=6370997", 60, 50, 5996501.1263, 6677634.7453, false)]
        // echo -60 50 | proj -f '%.4f' +proj=vandg3 +a=6370997
        [InlineData("Vandg3", "+a=6370997", -60, 50, -6114543.3638, 6071314.4311, false)]
        // echo 120 -20 | proj -f '%.4f' +proj=vandg4 +a=6370997
        [InlineData("Vandg4", "+a=6370997", 120, -20, 13058392.8991, -2420865.3757, false)]
        // echo 100 50 | proj -f '%.4f' +proj=vitk1 +a=6370997 +lat_1=30 +lat_2=60 +lat_0=45 +lon_0=90
        [InlineData("Vitk1", "+a=6370997 +lat_1=30 +lat_2=60 +lat_0=45 +lon_0=90", 100, 50, 714137.4735, 601136.6646, true)]
        // echo 40 30 | proj -f '%.4f' +proj=wag1 +a=6370997
        [InlineData("Wag1", "+a=6370997", 40, 30, 3517592.2757, 3754941.9055, true)]
        // echo 40 30 | proj -f '%.4f' +proj=wag2 +a=6370997
        [InlineData("Wag2", "+a=6370997", 40, 30, 3781343.2287, 3575869.4937, true)]
        // echo -140 65 | proj -f '%.4f' +proj=wag3 +a=6370997 +lat_ts=30
        [InlineData("Wag3", "+a=6370997 +lat_ts=30", -140, 65, -10435546.0344, 7227666.8285, true)]
        // echo 40 30 | proj -f '%.4f' +proj=wag4 +a=6370997
        [InlineData("Wag4", "+a=6370997", 40, 30, 3551913.0149, 3783604.1066, true)]
        // echo -40 -60 | proj -f '%.4f' +proj=wag5 +a=6370997
        [InlineData("Wag5", "+a=6370997", -40, -60, -2809794.8585, -7565254.0933, true)]
        // echo 40 30 | proj -f '%.4f' +proj=wag6 +a=6370997
        [InlineData("Wag6", "+a=6370997", 40, 30, 4034658.4809, 3160547.5092, true)]
        // echo 170 -75 | proj -f '%.4f' +proj=wag7 +a=6370997
        [InlineData("Wag7", "+a=6370997", 170, -75, 8626550.8942, -8701184.1609, false)]
        // echo 40 30 | proj -f '%.4f' +proj=wink1 +a=6370997 +lat_ts=50.4597
        [InlineData("Wink1", "+a=6370997 +lat_ts=50.4597", 40, 30, 3341731.1116, 3335846.2285, true)]
        // echo 40 30 | proj -f '%.4f' +proj=wink2 +a=6370997 +lat_1=40
        [InlineData("Wink2", "+a=6370997 +lat_1=40", 40, 30, 3737961.2769, 3689309.5926, true)]
        // echo 120 -55 | proj -f '%.4f' +proj=wintri +a=6378137 +rf=298.257223563
        [InlineData("Wintri", "+a=6378137 +rf=298.257223563", 120, -55, 8484982.4378, -6551480.9537, true)]
        public void ProjectsLikeProj(string label, string parameters, double lon, double lat, double x, double y, bool hasInverse)
        {
            ProjType projection = Create(label);
            ProjectionSetup.SetUp(projection, parameters);

            var (px, py) = ProjectionSetup.Forward(projection, lon, lat);
            Assert.True(Close(px, x) && Close(py, y), $"{label} forward: {px:F4} {py:F4}, proj: {x:F4} {y:F4}");
            if (hasInverse)
            {
                var (plon, plat) = ProjectionSetup.Inverse(projection, x, y);
                Assert.True(Math.Abs(plon - lon) <= 1e-7 && Math.Abs(plat - lat) <= 1e-7, $"{label} inverse: {plon:F9} {plat:F9}, expected {lon} {lat}");
            }
        }

        static bool Close(double actual, double expected)
        {
            return Math.Abs(actual - expected) <= Math.Max(0.01, 1e-7 * Math.Abs(expected));
        }

        static ProjType Create(string label)
        {
            return label switch
            {
            "Ortel" => new Pj_Ortel(label, "desc"),
            "Ortho" => new Pj_Ortho(label, "desc"),
            "Pconic" => new Pj_Pconic(label, "desc"),
            "Poly" => new Pj_Poly(label, "desc"),
            "Putp4p" => new Pj_Putp4p(label, "desc"),
            "Putp5" => new Pj_Putp5(label, "desc"),
            "Putp5p" => new Pj_Putp5p(label, "desc"),
            "Putp6" => new Pj_Putp6(label, "desc"),
            "Putp6p" => new Pj_Putp6p(label, "desc"),
            "Robin" => new Pj_Robin(label, "desc"),
            "Somerc" => new Pj_Somerc(label, "desc"),
            "Stere" => new Pj_Stere(label, "desc"),
            "Sterea" => new Pj_Sterea(label, "desc"),
            "Tcc" => new Pj_Tcc(label, "desc"),
            "Tcea" => new Pj_Tcea(label, "desc"),
            "Tissot" => new Pj_Tissot(label, "desc"),
            "Tpeqd" => new Pj_Tpeqd(label, "desc"),
            "Ups" => new Pj_Ups(label, "desc"),
            "Urm5" => new Pj_Urm5(label, "desc"),
            "Urmfps" => new Pj_Urmfps(label, "desc"),
            "Utm" => new Pj_Utm(label, "desc"),
            "Vandg" => new Pj_Vandg(label, "desc"),
            "Vandg2" => new Pj_Vandg2(label, "desc"),
            "Vandg3" => new Pj_Vandg3(label, "desc"),
            "Vandg4" => new Pj_Vandg4(label, "desc"),
            "Vitk1" => new Pj_Vitk1(label, "desc"),
            "Wag1" => new Pj_Wag1(label, "desc"),
            "Wag2" => new Pj_Wag2(label, "desc"),
            "Wag3" => new Pj_Wag3(label, "desc"),
            "Wag4" => new Pj_Wag4(label, "desc"),
            "Wag5" => new Pj_Wag5(label, "desc"),
            "Wag6" => new Pj_Wag6(label, "desc"),
            "Wag7" => new Pj_Wag7(label, "desc"),
            "Wink1" => new Pj_Wink1(label, "desc"),
            "Wink2" => new Pj_Wink2(label, "desc"),
            "Wintri" => new Pj_Wintri(label, "desc"),
                _ => throw new ArgumentException(label),
            };
        }
    }
}
