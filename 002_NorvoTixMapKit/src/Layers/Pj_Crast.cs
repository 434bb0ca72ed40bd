/*
 * Converts between longitude/latitude and planar x/y. Fwd scales latitude by
 * DataConst.THIRD_Crast, then takes easting from a cosine width factor and northing from Sin. Inv
 * reverses this: latitude is three times Asin of the scaled northing, and the easting is divided
 * by the same width factor. Proj only zeroes es on the consts it gets, and creates one when passed
 * null. The constructor sets id, desc and a fresh pjConsts with an unknown datum, and Fact always
 * throws.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Craster Parabolic (Putnins P4').
    /// </summary>
    internal class Pj_Crast : ProjType
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Pj_Crast(string deffv, string libfv)
        {
            id = deffv;
            desc = libfv;

            pjConsts = new PJconsts();

            InitDatum();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitDatum()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override PJconsts Proj(PJconsts consts, ref int err)
        {
            // A null consts is replaced by a new instance, so the caller should keep the return
            // value rather than the argument.
            if (consts == null)
                consts = new PJconsts();

            consts.es = 0.0;

            return consts;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override void Fact(LP lpInput, PJconsts consts, Factors factors, ref int err)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override LP Inv(XY xyInput, PJconsts consts, ref int err)
        {
            LP lp = new LP();

            // Latitude is taken as three times Asin of the scaled northing, so this line
            // reverses the last step of the forward pass.
            lp.phi = 3.0 * MyMath.Asin(xyInput.y * DataConst.RYM_Crast, ref err);
            // THIRD_Crast times twice the latitude is the same double angle that Fwd feeds to Cos,
            // so dividing by 2cos minus 1 cancels the width factor that Fwd multiplied in.
            lp.lam = xyInput.x * DataConst.RXM_Crast / (2.0 * MyMath.Cos((lp.phi + lp.phi) * DataConst.THIRD_Crast, ref err) - 1.0);

            return lp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY Fwd(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            // The scaled latitude is written back into lpInput.phi, so both following lines read
            // the scaled value and not the original one.
            lpInput.phi *= DataConst.THIRD_Crast;

            // Adding the scaled latitude to itself gives the double angle that the easting formula
            // feeds to Cos.
            xy.x = DataConst.XM_Crast * lpInput.lam * (2.0 * MyMath.Cos(lpInput.phi + lpInput.phi, ref err) - 1.0);

            xy.y = DataConst.YM_Crast * MyMath.Sin(lpInput.phi, ref err);

            return xy;
        }
    }
}
