/*
 * Forward-only Wagner VII on the sphere: Fwd scales sin(phi) to an auxiliary value, thirds the
 * longitude and divides both coordinates by a Hammer-style root; Proj only sets es to 0, Inv and
 * Fact throw.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Wagner VII (Hammer-Wagner); spherical, forward only.
	/// </summary>
	class Pj_Wag7 : ProjType
	{
		internal Pj_Wag7(string id, string desc)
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
			double theta, ct, D;

			theta = MyMath.Asin(xy.y = 0.90630778703664996 * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
			// lam is divided by 3 in place here, so the cosine on the next line uses the divided
			// value.
			xy.x = 2.66723 * (ct = MyMath.Cos(theta, ref pj_Error)) * MyMath.Sin(lp.lam /= 3.0, ref pj_Error);
			// At phi 0, lam 0: theta 0, ct 1 and D 1, giving x = y = 0.
			xy.y *= 1.24104 * (D = 1 / (MyMath.Sqrt(0.5 * (1 + ct * MyMath.Cos(lp.lam, ref pj_Error)), ref pj_Error)));
			xy.x *= D;
			return xy;
		}
	}
}
