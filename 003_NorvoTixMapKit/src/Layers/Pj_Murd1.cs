/*
 * Projects spherical coordinates onto a cone whose constants come from two latitudes in
 * pjConsts.paras. Proj calls phi12 for del[1], half their difference, and sig, their mean, then
 * derives rho_c, rho_0 and n. Fwd and Inv read only these fields, so Proj must succeed first. A
 * non-zero phi12 result goes into pj_Error and Proj returns null.
 */
using NorvoTix.MapKit.Layers;
using System;

namespace NorvoTix.MapKit.Layers
{
    class Pj_Murd1 : ProjType
    {
        /// <summary>
        /// All constants keep Double.MinValue until Proj sets them.
        /// </summary>
        internal double n = Double.MinValue;
        internal double rho_c = Double.MinValue;
        internal double rho_0 = Double.MinValue;
        internal double sig = Double.MinValue;
        internal double c1 = Double.MinValue;
        internal double c2 = Double.MinValue;

        internal Pj_Murd1(string id, string desc)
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
            double[] del = new double[2];
            int error;
            if ((error = phi12(pjConsts, del, ref pj_Error)) != 0)
            {
                pj_Error = error;
                return null;
            }
            // Example: rlat_1 = 0.4 and rlat_2 = 0.8 give del[1] = 0.2 and sig = 0.6, so rho_c ≈
            // 0.9934/0.6841 + 0.6 ≈ 2.052 and n ≈ 0.5646.
            rho_c = MyMath.Sin(del[1], ref pj_Error) / (del[1] * MyMath.Tan(sig, ref pj_Error)) + sig;
            // Fwd then maps (λ 0, phi0) to the origin: the radius equals rho_0, so y = 0.
            rho_0 = rho_c - pjConsts.phi0;
            n = MyMath.Sin(sig, ref pj_Error);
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
            // xy is overwritten, and y is measured from the cone apex before the radius is taken.
            xy.y = rho_0 - xy.y;
            double rho = MyMath.Sqrt(xy.x * xy.x + xy.y * xy.y, ref pj_Error);
            // For negative n, the radius and both components are negated so Atan2 measures the
            // angle on the matching side.
            if (n < 0.0)
            {
                rho = -rho;
                xy.x = - xy.x;
                xy.y = - xy.y;
            }
            lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
            lp.phi = rho_c - rho;
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rho = rho_c - lp.phi;
            // The compound assignment stores n·λ back in lp.lam, so Cos on the next line uses the
            // same scaled angle.
            xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
            xy.y = rho_0 - rho * MyMath.Cos(lp.lam, ref pj_Error);
            return xy;
        }
        #endregion override

        private int phi12(PJconsts pjConsts, double[] del, ref int pj_Error)
        {
            int err = 0;

            // Returns -41 if either tlat lookup yields i == 0, and -42 if del[1] or sig is below
            // EPS10, either of which would make Proj divide by zero.
            if ((ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).i == 0) ||
                    (ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).i == 0))
            {
                err = -41;
            }
            else
            {
                var p1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
                var p2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
                del[1] = 0.5 * (p2 - p1);
                sig = 0.5 * (p2 + p1);
                if ((MyMath.Abs(del[1], ref pj_Error) < DataConst.EPS10) || (MyMath.Abs(sig, ref pj_Error) < DataConst.EPS10))
                {
                    err = -42;
                }
                else
                {
                    err = 0;
                }
                del[1] = del[1];
            }
            return err;
        }
    }
}
