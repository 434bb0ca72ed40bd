/*
 * Projects spherical latitude/longitude to a transverse equal-area cylinder and back. Proj stores
 * rk0 as 1/k0 and forces es to 0; Fwd scales x by rk0 and y by k0, and Inv applies the reverse
 * scalings before its trigonometry, so Proj must run first.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Transverse Cylindrical Equal Area; spherical.
	/// </summary>
	class Pj_Tcea : ProjType
	{
		internal double rk0;

		internal Pj_Tcea(string id, string desc)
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
			rk0 = 1.0 / pjConsts.k0;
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
			double t;

			// Example with k0 1 and phi0 0: x 1 and y 0 give t 0, phi asin(0) = 0 and lam atan2(1,
			// 0) = half pi, the point Fwd sends to x 1.
			xy.y = xy.y * rk0 + pjConsts.phi0;
			xy.x *= pjConsts.k0;
			t = MyMath.Sqrt(1.0 - xy.x * xy.x, ref pj_Error);
			lp.phi = MyMath.Asin(t * MyMath.Sin(xy.y, ref pj_Error), ref pj_Error);
			lp.lam = MyMath.Atan2(xy.x, t * MyMath.Cos(xy.y, ref pj_Error), ref pj_Error);
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			xy.x = rk0 * MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Sin(lp.lam, ref pj_Error);
			xy.y = pjConsts.k0 * (MyMath.Atan2(MyMath.Tan(lp.phi, ref pj_Error), MyMath.Cos(lp.lam, ref pj_Error), ref pj_Error) - pjConsts.phi0);
			return xy;
		}
	}
}
