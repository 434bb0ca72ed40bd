/*
 * Forward and inverse American Polyconic projection, using the ellipsoidal formulas when
 * pjConsts.es is nonzero and the spherical ones otherwise. Proj must run before Fwd or Inv. For an
 * ellipsoid it fills en with coefficients from ComFunc.pj_enfn and sets ml0 to the meridian
 * distance of phi0; for a sphere it stores -phi0 in ml0. The forward and inverse routines read
 * these fields, so one instance holds state for one parameter set. Each inverse is a bounded
 * Newton loop that sets pj_Error to -20 when it gives up.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// American Polyconic; spherical and ellipsoidal.
	/// </summary>
	class Pj_Poly : ProjType
	{
		/// <summary>
		/// Below this, a latitude (forward) or shifted y (inverse) counts as the equator, and in
		/// e_forward a |cos phi| counts as zero.
		/// </summary>
		private const double TOL = 1e-10;
		private const double CONV = 1e-10;
		/// <summary>
		/// N_ITER bounds the spherical inverse loop and I_ITER the ellipsoidal one. ITOL is both
		/// the ellipsoidal stopping step and the smallest |cos phi| that loop accepts.
		/// </summary>
		private const int N_ITER = 10;
		private const int I_ITER = 20;
		private const double ITOL = 1e-12;

		/// <summary>
		/// Set by Proj. On the sphere it holds -phi0, so s_forward can put it straight into y on
		/// the equator.
		/// </summary>
		internal double ml0;
		internal double[] en;

		internal Pj_Poly(string id, string desc)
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
			// If pj_enfn returns null, Proj returns null and leaves ml0 unchanged.
			if (0 != pjConsts.es) {
				if ((en = ComFunc.pj_enfn(pjConsts.es)) == null)
					return null;
				ml0 = ComFunc.pj_mlfn(pjConsts.phi0, MyMath.Sin(pjConsts.phi0, ref pj_Error), MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
			} else {
				ml0 = -pjConsts.phi0;
			}
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			if (0 != pjConsts.es)
				return e_inverse(xy, pjConsts, ref pj_Error);
			return s_inverse(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			if (0 != pjConsts.es)
				return e_forward(lp, pjConsts, ref pj_Error);
			return s_forward(lp, pjConsts, ref pj_Error);
		}


		XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double ms, sp, cp;

			// On the equator the parallel is a straight line.
			if (MyMath.Abs(lp.phi, ref pj_Error) <= TOL) {
				xy.x = lp.lam;
				xy.y = -ml0;
			} else {
				sp = MyMath.Sin(lp.phi, ref pj_Error);
				cp = MyMath.Cos(lp.phi, ref pj_Error);
				// ms is N cos phi / sin phi, the radius of the parallel's circle. Near a pole cos
				// phi is zero and ms becomes 0, so x is 0 and y is just the meridian distance.
				ms = MyMath.Abs(cp, ref pj_Error) > TOL ? pj_msfn(sp, cp, pjConsts.es, ref pj_Error) / sp : 0.0;
				// lp.lam is overwritten with E = lam·sin phi, which the next line reuses in the
				// cosine.
				xy.x = ms * MyMath.Sin(lp.lam *= sp, ref pj_Error);
				xy.y = (ComFunc.pj_mlfn(lp.phi, sp, cp, en) - ml0) + ms * (1.0 - MyMath.Cos(lp.lam, ref pj_Error));
			}
			return xy;
		}


		XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double cot, E;

			if (MyMath.Abs(lp.phi, ref pj_Error) <= TOL) {
				xy.x = lp.lam;
				xy.y = ml0;
			} else {
				// This is the same construction on the unit sphere, with cot phi in place of ms
				// and phi - phi0 in place of the meridian distance.
				cot = 1.0 / MyMath.Tan(lp.phi, ref pj_Error);
				xy.x = MyMath.Sin(E = lp.lam * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error) * cot;
				xy.y = lp.phi - pjConsts.phi0 + cot * (1.0 - MyMath.Cos(E, ref pj_Error));
			}
			return xy;
		}


		LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			// Adding ml0 turns y into a meridian distance from the equator. Within TOL of zero the
			// point lies on the equator, and x equals the longitude.
			xy.y += ml0;
			if (MyMath.Abs(xy.y, ref pj_Error) <= TOL) {
				lp.lam = xy.x;
				lp.phi = 0.0;
			} else {
				double r, c, sp, cp, s2ph, ml, mlb, mlp, dPhi;
				int i;

				// Newton iteration for the latitude whose parallel passes through the point.
				r = xy.y * xy.y + xy.x * xy.x;
				// The loop starts from phi = y. It leaves i above zero when it breaks on a small
				// step.
				for (lp.phi = xy.y, i = I_ITER; i > 0; --i) {
					sp = MyMath.Sin(lp.phi, ref pj_Error);
					s2ph = sp * (cp = MyMath.Cos(lp.phi, ref pj_Error));
					// A cosine below ITOL would blow up c and 1/s2ph, so the code reports -20 and
					// returns the latitude reached so far.
					if (MyMath.Abs(cp, ref pj_Error) < ITOL) {
						pj_Error = -20;
						return lp;
					}
					c = sp * (mlp = MyMath.Sqrt(1.0 - pjConsts.es * sp * sp, ref pj_Error)) / cp;
					ml = ComFunc.pj_mlfn(lp.phi, sp, cp, en);
					mlb = ml * ml + r;
					mlp = pjConsts.one_es / (mlp * mlp * mlp);
					lp.phi += (dPhi =
						(ml + ml + c * mlb - 2.0 * xy.y * (c * ml + 1.0)) / (
						pjConsts.es * s2ph * (mlb - 2.0 * xy.y * ml) / c +
						2.0 * (xy.y - ml) * (c * mlp - 1.0 / s2ph) - mlp - mlp));
					if (MyMath.Abs(dPhi, ref pj_Error) <= ITOL)
						break;
				}
				// i reaches 0 only when all I_ITER steps ran without a step at or below ITOL.
				if (i == 0) {
					pj_Error = -20;
					return lp;
				}
				c = MyMath.Sin(lp.phi, ref pj_Error);
				// This inverts x = ms·sin(lam sin phi): asin(x·tan phi·sqrt(1 - es sin²phi))
				// equals lam·sin phi, which is then divided by sin phi.
				lp.lam = MyMath.Asin(xy.x * MyMath.Tan(lp.phi, ref pj_Error) * MyMath.Sqrt(1.0 - pjConsts.es * c * c, ref pj_Error), ref pj_Error) / c;
			}
			return lp;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double B, dphi, tp;
			int i;

			// The assignment shifts xy.y by phi0 before the equator test. This is the spherical
			// counterpart of adding ml0.
			if (MyMath.Abs(xy.y = pjConsts.phi0 + xy.y, ref pj_Error) <= TOL) {
				lp.lam = xy.x;
				lp.phi = 0.0;
			} else {
				lp.phi = xy.y;
				B = xy.x * xy.x + xy.y * xy.y;
				// The do-while runs at least once. After N_ITER steps, --i leaves i at 0. A
				// convergence on the last step short-circuits the --i, so i stays 1 and is not
				// counted as a failure.
				i = N_ITER;
				do {
					tp = MyMath.Tan(lp.phi, ref pj_Error);
					lp.phi -= (dphi = (xy.y * (lp.phi * tp + 1.0) - lp.phi -
						.5 * (lp.phi * lp.phi + B) * tp) /
						((lp.phi - xy.y) / tp - 1.0));
				} while (MyMath.Abs(dphi, ref pj_Error) > CONV && --i > 0);
				if (i == 0) {
					pj_Error = -20;
					return lp;
				}
				// This recovers longitude the same way as e_inverse, with es = 0.
				lp.lam = MyMath.Asin(xy.x * MyMath.Tan(lp.phi, ref pj_Error), ref pj_Error) / MyMath.Sin(lp.phi, ref pj_Error);
			}
			return lp;
		}


		/// <summary>
		/// Returns cos phi / sqrt(1 - es sin²phi); with es = 0 this is just cos phi.
		/// </summary>
		double pj_msfn(double sinphi, double cosphi, double es, ref int pj_Error)
		{
			return (cosphi / MyMath.Sqrt(1.0 - es * sinphi * sinphi, ref pj_Error));
		}
	}
}
