using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Collignon.
    /// </summary>
    internal class Pj_Collg : ProjType
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Pj_Collg(string deffv, string libfv)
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

            // Inverse starts by turning the northing back into a ratio: a northing of zero gives
            // -1 here, the value reached at the bottom of the map.
            lp.phi = (xyInput.y / DataConst.FYC_Collg) - 1.0;

            double t;
            t = 1.0 - lp.phi * lp.phi;
            lp.phi = t;

            // Only a squared value below 1 in magnitude goes to Asin; anything larger is
            // handled by the clamp branch below.
            if (MyMath.Abs(t, ref err) < 1)
            {
                lp.phi = MyMath.Asin(lp.phi, ref err);
            }
            else
            {
                // A value past DataConst.ONEEPS_Collg is treated as off the map, so the method sets
                // err to -20 and hands back the partly filled lp.
                if (MyMath.Abs(lp.phi, ref err) > DataConst.ONEEPS_Collg)
                {
                    err = -20;
                    return lp;
                }

                // Within the tolerance the latitude is pinned to plus or minus
                // DataConst.HALFPI, and the sign of the out-of-range value is kept.
                if (lp.phi < 0.0)
                    lp.phi = -DataConst.HALFPI;
                else
                    lp.phi = DataConst.HALFPI;
            }

            t = 1.0 - MyMath.Sin(lp.phi, ref err);
            // When t is zero or below, the easting cannot be divided back out, so longitude is set
            // to 0 rather than dividing by zero.
            if (t <= 0.0)
                lp.lam = 0;
            else
                lp.lam = xyInput.x / (DataConst.FXC_Collg * MyMath.Sqrt(t, ref err));

            return lp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY Fwd(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            // The forward pass shares its first step with the inverse, and a non-positive result
            // is clamped to 0 before Sqrt is applied.
            xy.y = 1.0 - MyMath.Sin(lpInput.phi, ref err);
            if (xy.y <= 0.0)
                xy.y = 0.0;
            else
                xy.y = MyMath.Sqrt(xy.y, ref err);

            xy.x = DataConst.FXC_Collg * lpInput.lam * xy.y;
            // The northing is worked out last because the easting on the line above still needs
            // the intermediate value held in this field.
            xy.y = DataConst.FYC_Collg * (1.0 - xy.y);

            return xy;
        }
    }
}
