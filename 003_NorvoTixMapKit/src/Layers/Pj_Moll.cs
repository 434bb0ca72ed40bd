/*
 * Converts between spherical longitude/latitude and planar x/y through an auxiliary angle θ. Proj
 * runs setup with p = HALFPI to fill C_x, C_y and C_p, which hold Double.MinValue until then, so
 * Proj must come before Fwd and Inv. Fwd finds θ by iteration, and Inv recovers latitude in closed
 * form.
 */
using NorvoTix.MapKit.Layers;
using System;

namespace NorvoTix.MapKit.Layers
{
    class Pj_Moll : ProjType
    {
        /// <summary>
        /// Constants set by setup: x = C_x·λ·cos θ and y = C_y·sin θ, while C_p scales sin φ in the
        /// equation Fwd solves.
        /// </summary>
        internal double C_x = Double.MinValue;
        internal double C_y = Double.MinValue;
        internal double C_p = Double.MinValue;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">映射ID</param>
        /// <param name="desc">映射说明</param>
        internal Pj_Moll(string id, string desc)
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
            // With p = π/2, setup gives C_x = 2√2/π ≈ 0.9003, C_y = √2 ≈ 1.4142 and C_p = π.
            return setup(pjConsts, DataConst.HALFPI, ref pj_Error);
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp;
            lp = new LP();
            lp.phi = ComFunc.aasin(xy.y / C_y, ref pj_Error);
            // Longitude needs cos θ, so it is computed before phi is doubled on the next line.
            lp.lam = xy.x / (C_x * MyMath.Cos(lp.phi, ref pj_Error));
            lp.phi += lp.phi;
            // Doubling gives 2θ, and asin((2θ + sin 2θ)/C_p) undoes the equation Fwd solves.
            lp.phi = ComFunc.aasin((lp.phi + MyMath.Sin(lp.phi, ref pj_Error)) / C_p, ref pj_Error);
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double k = C_p * MyMath.Sin(lp.phi, ref pj_Error);
            double V;
            int i;
            // Newton steps on t + sin t − k with derivative 1 + cos t, starting from t = φ. At φ =
            // 0, k is 0 and the first step is 0, so the loop stops at once.
            for (i = DataConst.MAX_ITER10; i > 0; --i)
            {
                lp.phi -= V = (lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) /
                   (1d + MyMath.Cos(lp.phi, ref pj_Error));
                if (MyMath.Abs(V, ref pj_Error) < DataConst.EPS07) break;
            }
            // Running out of steps is treated as a pole, where 1 + cos t nears zero, so θ is set
            // to ±π/2 by sign. A converged t is 2θ and is halved.
            if (i == 0)
            {
                if (lp.phi < 0d)
                    lp.phi = -DataConst.HALFPI;
                else
                    lp.phi = DataConst.HALFPI;
            }
            else
            {
                lp.phi *= 0.5;
            }
            xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
            xy.y = C_y * MyMath.Sin(lp.phi, ref pj_Error);
            return xy;
        }
        #endregion override

        internal PJconsts setup(PJconsts pjConsts, double p, ref int pj_Error)
        {
            double r, sp;
            double p2 = p + p;

            pjConsts.es = 0d;
            sp = MyMath.Sin(p, ref pj_Error);
            // With p = π/2 this is √(2π/π) = √2.
            r = MyMath.Sqrt(DataConst.TWOPI * sp / (p2 + MyMath.Sin(p2, ref pj_Error)), ref pj_Error);
            C_x = 2d * r / DataConst.PI;
            C_y = r / sp;
            C_p = p2 + MyMath.Sin(p2, ref pj_Error);
            return pjConsts;
        }
    }
}
