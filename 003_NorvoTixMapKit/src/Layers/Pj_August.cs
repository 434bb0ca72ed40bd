/*
 * Maps spherical geographic coordinates to the plane with a fixed closed formula, forward only;
 * Proj only forces es to 0.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// August Epicycloidal, spherical form only; no inverse.
	/// </summary>
	class Pj_August : ProjType
	{
		const double M = 1.333333333333333;

		internal Pj_August(string id, string desc)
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
			double t, c1, c, x1, x2, y1, y2;

			// Halving lam and using t = tan(phi/2) gives the point (x1, y1), which the cubic terms
			// then scale by M. Example: phi = 0 and lam = pi give t = 0, c1 = 1, c = 1, x1 = 1 and
			// y1 = 0, so x = 4M ≈ 5.333 and y = 0.
			t = MyMath.Tan(0.5 * lp.phi, ref pj_Error);
			c1 = MyMath.Sqrt(1.0 - t * t, ref pj_Error);
			c = 1.0 + c1 * MyMath.Cos(lp.lam *= 0.5, ref pj_Error);
			x1 = MyMath.Sin(lp.lam, ref pj_Error) * c1 / c;
			y1 = t / c;
			x2 = x1 * x1;
			y2 = y1 * y1;
			xy.x = M * x1 * (3.0 + x2 - 3.0 * y2);
			xy.y = M * y1 * (3.0 + 3.0 * x2 - y2);

			return xy;
		}
	}
}
