/*
 * Projects longitude and latitude in radians on the unit sphere to plane x, y for the Nicolosi
 * globular projection. Proj clears es and returns the constants; Fwd keeps no state between calls
 * and works out each point on its own, using short closed forms where the arcs degenerate and the
 * circle construction everywhere else.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Nicolosi globular (sphere): a hemisphere in a circle, meridians and parallels as circular
	/// arcs; forward only.
	/// </summary>
	class Pj_Nicol : ProjType
	{
		/// <summary>
		/// Tolerance in radians for the degenerate cases in Fwd.
		/// </summary>
		private const double EPS = 1.0e-10;

		internal Pj_Nicol(string id, string desc)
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

			// The central meridian, the equator, the bounding meridians and the poles are the
			// cases where the arcs degenerate.
			if (MyMath.Abs(lp.lam, ref pj_Error) < EPS) {
				xy.x = 0;
				xy.y = lp.phi;
			} else if (MyMath.Abs(lp.phi, ref pj_Error) < EPS) {
				xy.x = lp.lam;
				xy.y = 0.0;
			} else if (MyMath.Abs(MyMath.Abs(lp.lam, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < EPS) {
				// On the bounding meridians the arc is the circle of radius pi/2: for lam = pi/2
				// and phi = pi/6, x = 1.571 * 0.866 = 1.360 and y = 1.571 * 0.5 = 0.785.
				xy.x = lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
				xy.y = DataConst.HALFPI * MyMath.Sin(lp.phi, ref pj_Error);
			} else if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < EPS) {
				xy.x = 0;
				xy.y = lp.phi;
			} else {
				double tb, c, d, m, n, r2, sp;

				// The earlier branches keep the divisions here finite. lam = 0 would divide by
				// zero in tb, and |lam| = pi/2 makes tb and r2 zero for the 1/r2 below. phi = 0 or
				// |phi| = pi/2 makes sin(phi) - c zero in d.
				tb = DataConst.HALFPI / lp.lam - lp.lam / DataConst.HALFPI;
				c = lp.phi / DataConst.HALFPI;
				d = (1 - c * c) / ((sp = MyMath.Sin(lp.phi, ref pj_Error)) - c);
				r2 = tb / d;
				r2 *= r2;
				m = (tb * sp / d - 0.5 * tb) / (1.0 + r2);
				n = (sp / r2 + 0.5 * d) / (1.0 + 1.0 / r2);
				xy.x = MyMath.Cos(lp.phi, ref pj_Error);
				xy.x = MyMath.Sqrt(m * m + xy.x * xy.x / (1.0 + r2), ref pj_Error);
				// The root's sign follows lam, so western points fall left of the central
				// meridian; in y it follows phi.
				xy.x = DataConst.HALFPI * (m + (lp.lam < 0.0 ? -xy.x : xy.x));
				xy.y = MyMath.Sqrt(n * n - (sp * sp / r2 + d * sp - 1.0) / (1.0 + 1.0 / r2), ref pj_Error);
				xy.y = DataConst.HALFPI * (n + (lp.phi < 0.0 ? xy.y : -xy.y));
			}

			return xy;
		}
	}
}
