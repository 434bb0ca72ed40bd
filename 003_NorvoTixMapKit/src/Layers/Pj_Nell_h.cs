/*
 * Converts between spherical coordinates and x/y, forward in closed form as y = 2(φ − tan(φ/2))
 * and back by Newton iteration in Inv. Proj only clears es, so there is no setup state to prepare.
 */
using NorvoTix.MapKit.Layers;
using System;

namespace NorvoTix.MapKit.Layers
{
    class Pj_Nell_h : ProjType
    {
        internal Pj_Nell_h(string id, string desc)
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
            LP lp;
            lp = new LP();
            double V, c;
            // p is the right side of φ − tan(φ/2) = y/2.
            double p = 0.5 * xy.y;
            int i;
            // Newton steps with derivative 1 − 0.5/cos²(φ/2), starting from the phi of a fresh LP,
            // for at most NITER9 steps.
            for (i = DataConst.NITER9; i > 0; --i)
            {
                c = MyMath.Cos(0.5 * lp.phi, ref pj_Error);
                lp.phi -= V = (lp.phi - MyMath.Tan(0.5 * lp.phi, ref pj_Error) - p) /
                    (1d - 0.5 / (c * c));
                if (MyMath.Abs(V, ref pj_Error) < DataConst.EPS07)
                {
                    break;
                }
            }
            // Without convergence, φ is set to ±π/2 by the sign of p. There cos φ = 0, so λ = 2x
            // agrees with the general 2x/(1 + cos φ).
            if (i == 0)
            {
                if (p < 0d)
                {
                    lp.phi = -DataConst.HALFPI;
                }
                else
                {
                    lp.phi = DataConst.HALFPI;
                }
                lp.lam = 2d * xy.x;
            }
            else
            {
                lp.lam = 2 * xy.x / (1d + MyMath.Cos(lp.phi, ref pj_Error));
            }
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            // Example: φ = 0 gives x = λ and y = 0.
            xy.x = 0.5 * lp.lam * (1d + MyMath.Cos(lp.phi, ref pj_Error));
            xy.y = 2d * (lp.phi - MyMath.Tan(0.5 * lp.phi, ref pj_Error));
            return xy;
        }
        #endregion
    }
}
