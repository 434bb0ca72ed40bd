namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Constants of the projection engine, with the values PROJ.4 gives them. A suffix names the
    /// projection a constant belongs to.
    /// </summary>
    internal static class DataConst
    {
        #region Angles

        internal const double HALFPI = 1.5707963267948966;
        internal const double FORTPI = 0.78539816339744833;
        internal const double PI = 3.14159265358979323846;
        internal const double TWOPI = 6.2831853071795864769;
        internal const double PI_DIV_3 = 1.0471975511965977;
        internal const double DEG_TO_RAD = .0174532925199432958;
        internal const double SEC_TO_RAD = 4.84813681109535993589914102357e-6;

        #endregion

        #region Tolerances and iteration limits

        internal const double EPS07 = 1e-7;
        internal const double EPS09 = 1e-9;
        internal const double EPS10 = 1e-10;
        internal const double EPS14 = 1e-14;
        internal const double EPSILON = 1.0e-7;
        internal const double TOL = 1.0e-10;
        internal const double TOL7 = 1.0e-7;
        internal const double LOOP_TOL = 1e-7;

        internal const int N_ITER = 15;
        internal const int NITER8 = 8;
        internal const int NITER9 = 9;
        internal const int NITER10 = 10;
        internal const int NITER20 = 20;
        internal const int MAX_ITER10 = 10;
        internal const int MAX_ITER_Gn_sinu = 8;

        #endregion

        #region Ellipsoid to sphere

        internal const double SIXTH = .1666666666666666667;
        internal const double RA4 = .04722222222222222222;
        internal const double RA6 = .02215608465608465608;
        internal const double RV4 = .06944444444444444444;
        internal const double RV6 = .04243827160493827160;

        #endregion

        #region Transverse Mercator series

        internal const double FC1 = 1.0;
        internal const double FC2 = .5;
        internal const double FC3 = .16666666666666666666;
        internal const double FC4 = .08333333333333333333;
        internal const double FC5 = .05;
        internal const double FC6 = .03333333333333333333;
        internal const double FC7 = .02380952380952380952;
        internal const double FC8 = .01785714285714285714;

        #endregion

        #region Projection constants

        // Goode Homolosine
        internal const double Y_COR = 0.05280;
        internal const double PHI_LIM = .71093078197902358062;

        // Putnins P3 and P3'
        internal const double C = 4.0;
        internal const double RPISQ = 0.1013211836;

        // Putnins P2
        internal const double C_x_Putp2 = 1.89490;
        internal const double C_y_Putp2 = 1.71848;
        internal const double C_p_Putp2 = 0.6141848493043784;

        // McBryde-Thomas Flat-Polar Sinusoidal
        internal const double C1_Mbt_fps = 0.45503;
        internal const double C2_Mbt_fps = 1.36509;
        internal const double C3_Mbt_fps = 1.41546;
        internal const double C_x_Mbt_fps = 0.22248;
        internal const double C_y_Mbt_fps = 1.44492;
        internal const double C1_2_Mbt_fps = 0.33333333333333333333;

        // McBryde-Thomas Flat-Polar Parabolic
        internal const double CS_Mbtfpp = .95257934441568037152;
        internal const double FXC_Mbtfpp = .92582009977255146156;
        internal const double FYC_Mbtfpp = 3.40168025708304504493;
        internal const double C23_Mbtfpp = .66666666666666666666;
        internal const double C13_Mbtfpp = .33333333333333333333;
        internal const double ONEEPS_Mbtfpp = 1.0000001;

        // McBryde-Thomas Flat-Polar Quartic
        internal const double ONETOL_Mbtfpq = 1.000001;
        internal const double C_Mbtfpq = 1.70710678118654752440;
        internal const double RC_Mbtfpq = 0.58578643762690495119;
        internal const double FYC_Mbtfpq = 1.87475828462269495505;
        internal const double RYC_Mbtfpq = 0.53340209679417701685;
        internal const double FXC_Mbtfpq = 0.31245971410378249250;
        internal const double RXC_Mbtfpq = 3.20041258076506210122;

        // Collignon
        internal const double FXC_Collg = 1.12837916709551257390;
        internal const double FYC_Collg = 1.77245385090551602729;
        internal const double ONEEPS_Collg = 1.0000001;

        // Craster Parabolic
        internal const double XM_Crast = 0.97720502380583984317;
        internal const double RXM_Crast = 1.02332670794648848847;
        internal const double YM_Crast = 3.06998012383946546542;
        internal const double RYM_Crast = 0.32573500793527994772;
        internal const double THIRD_Crast = 0.333333333333333333;

        // Denoyer Semi-Elliptical
        internal const double C0_Denoy = 0.95;
        internal const double C1_Denoy = -.08333333333333333333;
        internal const double C3_Denoy = .00166666666666666666;
        internal const double D1_Denoy = 0.9;
        internal const double D5_Denoy = 0.03;

        // Eckert I
        internal const double FC_Eck1 = .92131773192356127802;
        internal const double RP_Eck1 = .31830988618379067154;

        // Eckert II
        internal const double FXC_Eck2 = 0.46065886596178063902;
        internal const double FYC_Eck2 = 1.44720250911653531871;
        internal const double C13_Eck2 = 0.33333333333333333333;
        internal const double ONEEPS_Eck2 = 1.0000001;

        #endregion
    }
}
