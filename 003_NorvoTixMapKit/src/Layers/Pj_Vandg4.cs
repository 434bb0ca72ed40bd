/*
 * Forward-only van der Grinten IV on the sphere: Fwd settles the equator, the central meridian and
 * the poles directly, solves other points in the first quadrant and then restores the signs of lam
 * and phi; Proj only sets es to 0.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// van der Grinten IV; spherical, forward only.
	/// </summary>
	class Pj_Vandg4 : ProjType
	{
		private const double TOL = 1e-10;
		/* 2 / pi */
		private const double TWORPI = 0.63661977236758134308;

		internal Pj_Vandg4(string id, string desc)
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
			double x1, t, bt, ct, ft, bt2, ct2, dt, dt2;

			// These cases come first because the general formulas divide by bt, by bt - 1 and by 2
			// lam / pi, which vanish at phi 0, at the poles and at lam 0; the equator maps to x =
			// lam.
			if (MyMath.Abs(lp.phi, ref pj_Error) < TOL) {
				xy.x = lp.lam;
				xy.y = 0.0;
			} else if (MyMath.Abs(lp.lam, ref pj_Error) < TOL || MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < TOL) {
				xy.x = 0.0;
				xy.y = lp.phi;
			} else {
				// Meridians and parallels are circular arcs; x1 is where they meet, in units of
				// pi/2.
				bt = MyMath.Abs(TWORPI * lp.phi, ref pj_Error);
				bt2 = bt * bt;
				// Inside the poles and off the equator bt lies strictly between 0 and 1, so this
				// denominator is nonzero.
				ct = 0.5 * (bt * (8.0 - bt * (2.0 + bt2)) - 5.0)
					/ (bt2 * (bt - 1.0));
				ct2 = ct * ct;
				dt = TWORPI * lp.lam;
				dt = dt + 1.0 / dt;
				// With d = 2 lam / pi this root is |d - 1/d|; after the sign flip below dt is |d|
				// - 1/|d|, e.g. lam pi gives 1.5 and lam pi/4 gives -1.5.
				dt = MyMath.Sqrt(dt * dt - 4.0, ref pj_Error);
				if ((MyMath.Abs(lp.lam, ref pj_Error) - DataConst.HALFPI) < 0.0)
					dt = -dt;
				dt2 = dt * dt;
				x1 = bt + ct;
				x1 *= x1;
				t = bt + 3.0 * ct;
				ft = x1 * (bt2 + ct2 * dt2 - 1.0) + (1.0 - bt2) * (
					bt2 * (t * t + 4.0 * ct2) +
					ct2 * (12.0 * bt * ct + 4.0 * ct2));
				x1 = (dt * (x1 + ct2 - 1.0) + 2.0 * MyMath.Sqrt(ft, ref pj_Error)) /
					(4.0 * x1 + dt2);
				xy.x = DataConst.HALFPI * x1;
				xy.y = DataConst.HALFPI * MyMath.Sqrt(1.0 + dt * MyMath.Abs(x1, ref pj_Error) - x1 * x1, ref pj_Error);
				if (lp.lam < 0.0)
					xy.x = -xy.x;
				if (lp.phi < 0.0)
					xy.y = -xy.y;
			}
			return xy;
		}
	}
}
