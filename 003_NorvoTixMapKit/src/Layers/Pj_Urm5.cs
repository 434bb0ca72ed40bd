/*
 * Projects spherical latitude/longitude forward only. Proj requires n with 0 < n ≤ 1, setting
 * pj_Error to -40 and returning null when it is missing or out of range, then derives m from alpha
 * and n, rmn as 1/(m·n) and q3 as q/3; Fwd compresses latitude by n and applies those constants,
 * so Proj must run first.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Urmaev V; spherical, forward only. Parameters n (0 &lt; n &lt;= 1), q and alpha.
	/// </summary>
	class Pj_Urm5 : ProjType
	{
		internal double m;
		internal double rmn;
		internal double q3;
		internal double n;

		internal Pj_Urm5(string id, string desc)
		{
			this.id = id;
			this.desc = desc;
			pjConsts = new PJconsts();

			_InitPJconsts();
		}

		void _InitPJconsts()
		{
			pjConsts.datum_type = DatumType.PJD_UNKNOWN;
		}


		internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
		{
			if (pjConsts == null) {
				pjConsts = new PJconsts();
			}
			double alpha, t;

			if (ComFunc.GetParam(pjConsts.paras, "tn", ref pj_Error).t) {
				n = ComFunc.GetParam(pjConsts.paras, "dn", ref pj_Error).f;
				if (n <= 0.0 || n > 1.0) {
					pj_Error = -40;
					return null;
				}
			} else {
				pj_Error = -40;
				return null;
			}
			q3 = ComFunc.GetParam(pjConsts.paras, "dq", ref pj_Error).f / 3.0;
			alpha = ComFunc.GetParam(pjConsts.paras, "ralpha", ref pj_Error).f;
			t = n * MyMath.Sin(alpha, ref pj_Error);
			m = MyMath.Cos(alpha, ref pj_Error) / MyMath.Sqrt(1.0 - t * t, ref pj_Error);
			rmn = 1.0 / (m * n);
			pjConsts.es = 0.0;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double t;

			// With n 1 and alpha 0, m and rmn are 1 and the latitude is unchanged, so x = lam·cos
			// phi and y = phi·(1 + q·phi²/3).
			t = lp.phi = ComFunc.aasin(n * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
			xy.x = m * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
			t *= t;
			xy.y = lp.phi * (1.0 + t * q3) * rmn;
			return xy;
		}
	}
}
