/*
 * Maps spherical coordinates by solving for an auxiliary angle theta, then scales x by m +
 * cos(theta) and makes y linear in theta. Proj must run first: it sets m, n, C_x and C_y, which
 * both Fwd and Inv read.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Eckert VI, the general sinusoidal series with m = 1 and n = 1 + pi/2; spherical form only.
	/// </summary>
	class Pj_Eck6 : ProjType
	{
		const int MAX_ITER = 8;
		const double LOOP_TOL = 1e-7;

		double m;
		double n;
		double C_x;
		double C_y;

		internal Pj_Eck6(string id, string desc)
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
			m = 1.0;
			n = 2.570796326794896619231321691;
			pjConsts.es = 0.0;
			// C_x is C_y/(m + 1), so with m = 1 it is half of C_y.
			C_y = MyMath.Sqrt((m + 1.0) / n, ref pj_Error);
			C_x = C_y / (m + 1.0);
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			// Dividing y by C_y recovers theta, from which phi and lam follow without iteration.
			xy.y /= C_y;
			lp.phi = ComFunc.aasin((m * xy.y + MyMath.Sin(xy.y, ref pj_Error)) / n, ref pj_Error);
			lp.lam = xy.x / (C_x * (m + MyMath.Cos(xy.y, ref pj_Error)));

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double k, V;
			int i;

			// Newton solve of m theta + sin(theta) = n sin(phi); no convergence gives -20.
			k = n * MyMath.Sin(lp.phi, ref pj_Error);
			for (i = MAX_ITER; i > 0; --i) {
				// lp.phi is seeded with phi and becomes theta; at phi = 0, k and the first step
				// are 0, giving x = C_y*lam and y = 0.
				lp.phi -= V = (m * lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) / (m + MyMath.Cos(lp.phi, ref pj_Error));
				if (MyMath.Abs(V, ref pj_Error) < LOOP_TOL)
					break;
			}
			if (i == 0) {
				pj_Error = -20;
				return xy;
			}
			xy.x = C_x * lp.lam * (m + MyMath.Cos(lp.phi, ref pj_Error));
			xy.y = C_y * lp.phi;

			return xy;
		}
	}
}
