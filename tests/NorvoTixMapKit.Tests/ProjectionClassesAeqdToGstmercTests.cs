using System;
using NorvoTix.MapKit.Layers;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// Projects one point with each class from Pj_Aea to Pj_Gstmerc and compares it with the
    /// output of the proj program, then projects it back where the class has an inverse.
    /// </summary>
    public class ProjectionClassesAeqdToGstmercTests
    {
        [Theory]
        // echo -80 45 | proj -f '%.6f' +proj=aea +lat_1=30 +lon_0=-96 +a=6370997
        [InlineData("Aea", "+lat_1=30 +lon_0=-96 +a=6370997", -80, 45, 1429283.043267, 5044288.211867, true)]
        // echo -90 45 | proj -f '%.6f' +proj=aeqd +lat_0=40 +lon_0=-100 +a=6378137 +rf=298.257223563
        [InlineData("Aeqd", "+lat_0=40 +lon_0=-100 +a=6378137 +rf=298.257223563", -90, 45, 787629.893198, 601246.602479, true)]
        // echo 10 50 | proj -f '%.6f' +proj=airy +lat_0=45 +a=6370997
        [InlineData("Airy", "+lat_0=45 +a=6370997", 10, 50, 604300.920156, 509242.600810, false)]
        // echo 100 40 | proj -f '%.6f' +proj=aitoff +a=6370997
        [InlineData("Aitoff", "+a=6370997", 100, 40, 9071623.982524, 4968377.752942, true)]
        // echo -150 60 | proj -f '%.6f' +proj=alsk +a=6378137 +rf=298.257223563
        [InlineData("Alsk", "+a=6378137 +rf=298.257223563", -150, 60, 111208.675197, -443009.469057, true)]
        // echo 60 40 | proj -f '%.6f' +proj=apian +a=6370997
        [InlineData("Apian", "+a=6370997", 60, 40, 5717317.550143, 4447794.971387, false)]
        // echo 60 40 | proj -f '%.6f' +proj=august +a=6370997
        [InlineData("August", "+a=6370997", 60, 40, 6448045.854676, 5405804.219370, false)]
        // echo 60 40 | proj -f '%.6f' +proj=bacon +a=6370997
        [InlineData("Bacon", "+a=6370997", 60, 40, 4557059.742224, 6432721.870576, false)]
        // echo -100 30 | proj -f '%.6f' +proj=bipc +ns +a=6370997
        [InlineData("Bipc", "+ns +a=6370997", -100, 30, -2499411.443123, 1641565.309059, true)]
        // echo 60 40 | proj -f '%.6f' +proj=boggs +a=6370997
        [InlineData("Boggs", "+a=6370997", 60, 40, 5107402.723258, 4609546.351738, false)]
        // echo 20 50 | proj -f '%.6f' +proj=bonne +lat_1=45 +lon_0=10 +a=6378137 +rf=298.257223563
        [InlineData("Bonne", "+lat_1=45 +lon_0=10 +a=6378137 +rf=298.257223563", 20, 50, 715153.577384, 599909.772455, true)]
        // echo 12 52 | proj -f '%.6f' +proj=cass +lat_0=50 +lon_0=10 +x_0=500000 +a=6377397.155 +rf=299.1528128
        [InlineData("Cass", "+lat_0=50 +lon_0=10 +x_0=500000 +a=6377397.155 +rf=299.1528128", 12, 52, 637321.921017, 224360.256428, true)]
        // echo 30 40 | proj -f '%.6f' +proj=cc +a=6370997
        [InlineData("Cc", "+a=6370997", 30, 40, 3335846.228540, 5345901.232932, true)]
        // echo 10 50 | proj -f '%.6f' +proj=cea +lat_ts=30 +a=6378137 +rf=298.257223563
        [InlineData("Cea", "+lat_ts=30 +a=6378137 +rf=298.257223563", 10, 50, 964862.802509, 5614050.103061, true)]
        // echo 100 40 | proj -f '%.6f' +proj=eck4 +a=6370997
        [InlineData("Eck4", "+a=6370997", 100, 40, 8478426.628247, 5004496.901742, true)]
        // echo 100 40 | proj -f '%.6f' +proj=eck5 +a=6370997
        [InlineData("Eck5", "+a=6370997", 100, 40, 8660392.266525, 3923068.776788, true)]
        // echo 100 40 | proj -f '%.6f' +proj=eck6 +a=6370997
        [InlineData("Eck6", "+a=6370997", 100, 40, 8024307.478851, 4951020.340074, true)]
        // echo 10 50 | proj -f '%.6f' +proj=eqc +lat_ts=30 +lat_0=10 +a=6378137
        [InlineData("Eqc", "+lat_ts=30 +lat_0=10 +a=6378137", 10, 50, 964055.069633, 4452779.631731, true)]
        // echo 10 50 | proj -f '%.6f' +proj=eqdc +lat_1=30 +lat_2=60 +lat_0=20 +a=6378137 +rf=298.257223563
        [InlineData("Eqdc", "+lat_1=30 +lat_2=60 +lat_0=20 +a=6378137 +rf=298.257223563", 10, 50, 692132.590617, 3370765.795745, true)]
        // echo 10 50 | proj -f '%.6f' +proj=euler +lat_1=30 +lat_2=60 +a=6370997
        [InlineData("Euler", "+lat_1=30 +lat_2=60 +a=6370997", 10, 50, 703289.320883, 5602700.642041, true)]
        // echo 100 40 | proj -f '%.6f' +proj=fahey +a=6370997
        [InlineData("Fahey", "+a=6370997", 100, 40, 8483800.179517, 4218346.564917, true)]
        // echo 100 40 | proj -f '%.6f' +proj=fouc +a=6370997
        [InlineData("Fouc", "+a=6370997", 100, 40, 7521602.316708, 4637706.541199, true)]
        // echo 100 40 | proj -f '%.6f' +proj=fouc_s +n=0.5 +a=6370997
        [InlineData("Fouc_s", "+n=0.5 +a=6370997", 100, 40, 9646440.765518, 4271496.452169, true)]
        // echo 100 40 | proj -f '%.6f' +proj=gall +a=6370997
        [InlineData("Gall", "+a=6370997", 100, 40, 7862664.963988, 3958530.142817, true)]
        // echo 10 50 | proj -f '%.10f' +proj=geocent +a=1
        [InlineData("Geocent", "+a=1", 10, 50, 0.1745329252, 0.8726646260, true)]
        // echo -60 30 | proj -f '%.6f' +proj=geos +h=35785831 +sweep=x +lon_0=-75 +a=6378137 +rf=298.257223563
        [InlineData("Geos", "+h=35785831 +sweep=x +lon_0=-75 +a=6378137 +rf=298.257223563", -60, 30, 1384660.022136, 3073406.590330, true)]
        // echo 100 40 | proj -f '%.6f' +proj=gins8 +a=6370997
        [InlineData("Gins8", "+a=6370997", 100, 40, 8817806.587296, 4628445.081777, false)]
        // echo 20 50 | proj -f '%.6f' +proj=gnom +lat_0=40 +lon_0=10 +a=6370997
        [InlineData("Gnom", "+lat_0=40 +lon_0=10 +a=6370997", 20, 50, 727620.985785, 1172896.255869, true)]
        // echo -100 40 | proj -f '%.6f' +proj=gs48 +a=6370997
        [InlineData("Gs48", "+a=6370997", -100, 40, -336866.161539, 117385.244891, true)]
        // echo -110 40 | proj -f '%.6f' +proj=gs50 +a=6378137 +rf=298.257223563
        [InlineData("Gs50", "+a=6378137 +rf=298.257223563", -110, 40, 842189.950377, -497269.379611, true)]
        // echo 55.5 -21 | proj -f '%.6f' +proj=gstmerc +lat_0=-21.116666667 +lon_0=55.533333333 +k_0=1 +x_0=160000 +y_0=50000 +a=6378388 +rf=297
        [InlineData("Gstmerc", "+lat_0=-21.116666667 +lon_0=55.533333333 +k_0=1 +x_0=160000 +y_0=50000 +a=6378388 +rf=297", 55.5, -21, 156534.177161, 62916.925106, true)]
        public void ForwardMatchesProjAndInverseReturns(string label, string parameters, double lon, double lat, double x, double y, bool inverse)
        {
            ProjType projection = Create(label);
            ProjectionSetup.SetUp(projection, parameters);

            (double X, double Y) xy = ProjectionSetup.Forward(projection, lon, lat);
            Assert.True(Math.Abs(xy.X - x) <= Math.Max(0.01, 1e-7 * Math.Abs(x)), label + " x " + xy.X + " expected " + x);
            Assert.True(Math.Abs(xy.Y - y) <= Math.Max(0.01, 1e-7 * Math.Abs(y)), label + " y " + xy.Y + " expected " + y);
            if (inverse)
            {
                (double Lon, double Lat) lp = ProjectionSetup.Inverse(projection, xy.X, xy.Y);
                Assert.True(Math.Abs(lp.Lon - lon) <= 1e-7, label + " lon " + lp.Lon + " expected " + lon);
                Assert.True(Math.Abs(lp.Lat - lat) <= 1e-7, label + " lat " + lp.Lat + " expected " + lat);
            }
        }

        static ProjType Create(string label)
        {
            return label switch
            {
                "Aea" => new Pj_Aea("Aea", "desc"),
                "Aeqd" => new Pj_Aeqd("Aeqd", "desc"),
                "Airy" => new Pj_Airy("Airy", "desc"),
                "Aitoff" => new Pj_Aitoff("Aitoff", "desc"),
                "Alsk" => new Pj_Alsk("Alsk", "desc"),
                "Apian" => new Pj_Apian("Apian", "desc"),
                "August" => new Pj_August("August", "desc"),
                "Bacon" => new Pj_Bacon("Bacon", "desc"),
                "Bipc" => new Pj_Bipc("Bipc", "desc"),
                "Boggs" => new Pj_Boggs("Boggs", "desc"),
                "Bonne" => new Pj_Bonne("Bonne", "desc"),
                "Cass" => new Pj_Cass("Cass", "desc"),
                "Cc" => new Pj_Cc("Cc", "desc"),
                "Cea" => new Pj_Cea("Cea", "desc"),
                "Eck4" => new Pj_Eck4("Eck4", "desc"),
                "Eck5" => new Pj_Eck5("Eck5", "desc"),
                "Eck6" => new Pj_Eck6("Eck6", "desc"),
                "Eqc" => new Pj_Eqc("Eqc", "desc"),
                "Eqdc" => new Pj_Eqdc("Eqdc", "desc"),
                "Euler" => new Pj_Euler("Euler", "desc"),
                "Fahey" => new Pj_Fahey("Fahey", "desc"),
                "Fouc" => new Pj_Fouc("Fouc", "desc"),
                "Fouc_s" => new Pj_Fouc_s("Fouc_s", "desc"),
                "Gall" => new Pj_Gall("Gall", "desc"),
                "Geocent" => new Pj_Geocent("Geocent", "desc"),
                "Geos" => new Pj_Geos("Geos", "desc"),
                "Gins8" => new Pj_Gins8("Gins8", "desc"),
                "Gnom" => new Pj_Gnom("Gnom", "desc"),
                "Gs48" => new Pj_Gs48("Gs48", "desc"),
                "Gs50" => new Pj_Gs50("Gs50", "desc"),
                "Gstmerc" => new Pj_Gstmerc("Gstmerc", "desc"),
                _ => throw new ArgumentException(label),
            };
        }
    }
}
