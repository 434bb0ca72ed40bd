/*
 * Converts between spherical coordinates and x/y with no stored constants. Proj only clears es.
 * Fwd solves t + sin t = 2 sin φ by iteration and plots y = t, and Inv recovers φ and λ in closed
 * form from y.
 */
using NorvoTix.MapKit.Layers;
using System;

namespace NorvoTix.MapKit.Layers
{
    class Pj_Nell : ProjType
    {
        internal Pj_Nell(string id, string desc)
        {
            this.id = id;
            this.desc = desc;
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        /// <summary>
        /// 初始化投影参数
        /// </summary>
        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }
        #region override
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (pjConsts == null)
            {
                pjConsts = new PJconsts();
            }
            pjConsts.es = 0d;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            lp.lam = 2d * xy.x / (1d + MyMath.Cos(xy.y, ref pj_Error));
            // Since y is t, sin φ = (t + sin t)/2 follows directly from the equation Fwd solves.
            lp.phi = ComFunc.aasin(0.5 * (xy.y + MyMath.Sin(xy.y, ref pj_Error)), ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double k = 2d * MyMath.Sin(lp.phi, ref pj_Error);
            double V = lp.phi * lp.phi;
            // A polynomial in φ² gives Newton's method its starting t.
            lp.phi *= 1.00371 + V * (-0.0935382 + V * -0.011412);
            int i;
            // Newton steps with derivative 1 + cos t. If MAX_ITER10 steps pass without
            // convergence, the last t is used as it is. At φ = 0, the guess is 0 and the first
            // step is 0.
            for (i =DataConst.MAX_ITER10; i > 0; --i)
            {
                lp.phi -= V = (lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) /
                   (1 + MyMath.Cos(lp.phi, ref pj_Error));
                if (MyMath.Abs(V, ref pj_Error) < DataConst.EPS07)
                {
                    break;
                }
            }
            xy.x = 0.5 * lp.lam * (1 + MyMath.Cos(lp.phi, ref pj_Error));
            xy.y = lp.phi;
            return xy;
        }
        #endregion override
    }
}
