/*
 * Converts between sphere longitude/latitude and plane coordinates for a blend set by n. Proj
 * reads and range-checks n and stores n and n1 = 1 - n in fields that Fwd and Inv both read, so
 * Proj must run first. Fwd is closed form. Inv solves for latitude by Newton iteration unless n is
 * zero.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Foucaut Sinusoidal, spherical form only; n (0 to 1) blends the sinusoidal and the equal-area
	/// cylindrical.
	/// </summary>
	class Pj_Fouc_s : ProjType
	{
		const int MAX_ITER = 10;
		/// <summary>
		/// LOOP_TOL bounds the size of the last Newton step in Inv, and MAX_ITER caps the iteration
		/// at ten steps.
		/// </summary>
		const double LOOP_TOL = 1e-7;

		double n;
		double n1;

		internal Pj_Fouc_s(string id, string desc)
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
			n = 0.0;
			// When the parameter is absent or empty, n stays 0 and n1 becomes 1. A value outside
			// 0..1 fails with -99 and a null result.
			if (pjConsts.paras.ContainsKey("n") && !string.IsNullOrEmpty(pjConsts.paras["n"]))
				n = ComFunc.GetParam(pjConsts.paras, "dn", ref pj_Error).f;
			if (n < 0.0 || n > 1.0) {
				pj_Error = -99;
				return null;
			}
			n1 = 1.0 - n;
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
			double V;
			int i;

			if (n != 0.0) {
				// Newton solve of n phi + n1 sin(phi) = y; without convergence the pole is taken.
				lp.phi = xy.y;
				for (i = MAX_ITER; i > 0; --i) {
					lp.phi -= V = (n * lp.phi + n1 * MyMath.Sin(lp.phi, ref pj_Error) - xy.y) / (n + n1 * MyMath.Cos(lp.phi, ref pj_Error));
					if (MyMath.Abs(V, ref pj_Error) < LOOP_TOL)
						break;
				}
				// i reaches 0 only when none of the ten steps fell below LOOP_TOL.
				if (i == 0)
					lp.phi = xy.y < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
			} else {
				// With n = 0 the forward y is sin(phi) alone, so an arcsine inverts it directly.
				lp.phi = ComFunc.aasin(xy.y, ref pj_Error);
			}
			V = MyMath.Cos(lp.phi, ref pj_Error);
			// Inverts Fwd's x = lam cos(phi) / (n + n1 cos(phi)). For example, n = 0 gives lam = x
			// / cos(phi).
			lp.lam = xy.x * (n + n1 * V) / V;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double t;

			t = MyMath.Cos(lp.phi, ref pj_Error);
			xy.x = lp.lam * t / (n + n1 * t);
			xy.y = n * lp.phi + n1 * MyMath.Sin(lp.phi, ref pj_Error);

			return xy;
		}
	}
}
