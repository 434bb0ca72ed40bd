/*
 * Projects spherical latitude/longitude to a flat-polar sinusoidal and back. Proj requires n with
 * 0 < n ≤ 1 (else pj_Error -40 and null) and sets C_y to Cy/n; Fwd maps latitude to asin(n·sin
 * phi) before scaling, and Inv divides y by C_y and undoes that step.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Urmaev Flat-Polar Sinusoidal; spherical. Parameter n (0 &lt; n &lt;= 1).
	/// </summary>
	class Pj_Urmfps : ProjType
	{
		private const double C_x = 0.8773826753;
		private const double Cy = 1.139753528477;

		internal double n;
		internal double C_y;

		internal Pj_Urmfps(string id, string desc)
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
			C_y = Cy / n;
			pjConsts.es = 0.0;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			xy.y /= C_y;
			lp.phi = ComFunc.aasin(MyMath.Sin(xy.y, ref pj_Error) / n, ref pj_Error);
			lp.lam = xy.x / (C_x * MyMath.Cos(xy.y, ref pj_Error));
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// With n 0.5 the pole maps to asin(0.5) = 30 degrees, so it becomes a line of
			// half-width C_x·lam·cos 30° at y = C_y·pi/6 rather than a point; with n 1 latitude is
			// unchanged.
			lp.phi = ComFunc.aasin(n * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
			xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
			xy.y = C_y * lp.phi;
			return xy;
		}
	}
}
