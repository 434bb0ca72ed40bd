/*
 * Projects latitude/longitude to x/y on a sphere with the general sinusoidal series and back, for
 * the parameters m and n. Proj must run first: it reads m and n from the parameter list and
 * derives the scale factors C_x and C_y that Fwd and Inv share. Fwd finds an auxiliary angle θ
 * satisfying m·θ + sin θ = n·sin φ, then scales θ and longitude. Inv divides y by C_y to recover θ
 * and inverts that same equation.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    /// <remarks>
    ///    FACH 4.  +proj=gn_sinu  (General Sinusoidal Series)
    ///    USGS Professional Paper 1395, pg. 303
    ///    USGS Professional Paper 1453, pp 14, 236-241.
    /// </remarks>
    class Pj_Gn_sinu : ProjType
    {
        internal double[] en;
        internal double m;
        internal double n;
        internal double C_x;
        internal double C_y;

        internal Pj_Gn_sinu(string id, string desc)
        {
            en = null;
            // Minimum-value sentinels stay until Proj assigns real values; Fwd and Inv called
            // before Proj would compute with them.
            m = Double.MinValue;
            n = Double.MinValue;
            C_x = Double.MinValue;
            C_y = Double.MinValue;

            this.id = id;
            this.desc = desc;

            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (pjConsts == null)
            {
                pjConsts = new PJconsts();
            }

            // m and n are taken only when both "tn" and "tm" are present; otherwise Proj fails
            // with error -99 and returns null.
            if (0 != ComFunc.GetParam(pjConsts.paras, "tn", ref pj_Error).i
                && 0 != ComFunc.GetParam(pjConsts.paras, "tm", ref pj_Error).i)
            {
                n = ComFunc.GetParam(pjConsts.paras, "dn", ref pj_Error).f;
                m = ComFunc.GetParam(pjConsts.paras, "dm", ref pj_Error).f;
            }
            else
            {
                pj_Error = -99;
                return null;
            }
            // Zero eccentricity makes the projection purely spherical.
            pjConsts.es = 0d;
            // With m = 0 and n = 1: C_y = √(1/1) = 1 and C_x = 1/1 = 1, so Fwd gives x = λ·cos φ
            // and y = φ.
            C_y = MyMath.Sqrt((m + 1d) / n, ref pj_Error);
            C_x = C_y / (m + 1d);

            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();
            // Recovers the auxiliary angle θ, which Fwd multiplied by C_y.
            xy.y /= C_y;
            if (0d != m)
            {
                // Solves m·θ + sin θ = n·sin φ for φ.
                lp.phi = ComFunc.aasin((m * xy.y + MyMath.Sin(xy.y, ref pj_Error)) / n, ref pj_Error);
            }
            else
            {
                if (1d != n)
                {
                    lp.phi = ComFunc.aasin(MyMath.Sin(xy.y, ref pj_Error) / n, ref pj_Error);
                }
                else
                {
                    // With m = 0 and n = 1, Fwd left φ unchanged, so θ is φ.
                    lp.phi = xy.y;
                }
            }
            
            // Uses θ, not φ, matching the m + cos θ factor Fwd applied to longitude.
            lp.lam = xy.x / (C_x * (m + MyMath.Cos(xy.y, ref pj_Error)));
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            if (0d == m)
            {
                if (1d != n)
                {
                    // With m = 0 the equation reduces to sin θ = n·sin φ, which is solved directly
                    // with no iteration.
                    lp.phi = ComFunc.aasin(n * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
                }
            }
            else
            {
                // k is the fixed right-hand side n·sin φ; the loop refines lp.phi from φ toward θ.
                double k = n * MyMath.Sin(lp.phi, ref pj_Error);
                double V;

                int i = DataConst.MAX_ITER_Gn_sinu;
                for (; i > 0; --i)
                {
                    // Newton step: V is f(θ)/f′(θ) for f(θ) = m·θ + sin θ − k.
                    lp.phi -= V =(m * lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) / (m + MyMath.Cos(lp.phi, ref pj_Error));
                    if (MyMath.Abs(V, ref pj_Error) < DataConst.LOOP_TOL)
                    {
                        break;
                    }
                }
                // A converged loop breaks while i is still positive, so i reaching 0 means no
                // convergence; error -20 and a zero point are returned.
                if (0 == i)
                {
                    pj_Error = -20;
                    return xy;
                }
            }
            xy.x = C_x * lp.lam * (m + MyMath.Cos(lp.phi, ref pj_Error));
            xy.y = C_y * lp.phi;

            return xy;
        }
    }
}
