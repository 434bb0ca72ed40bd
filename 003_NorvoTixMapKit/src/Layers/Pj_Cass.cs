/*
 * Projects longitude and latitude relative to the central meridian, with a closed-form spherical
 * pair and a series-based ellipsoidal pair chosen by es in Fwd and Inv. Proj must run first when
 * es is nonzero: it fills en and m0, the meridian distance at phi0, which the ellipsoidal methods
 * subtract or add so that y is 0 at phi0.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Cassini, spherical and ellipsoidal.
	/// </summary>
	class Pj_Cass : ProjType
	{
		const double C1 = .16666666666666666666;
		const double C2 = .00833333333333333333;
		const double C3 = .04166666666666666666;
		const double C4 = .33333333333333333333;
		const double C5 = .06666666666666666666;

		/// <summary>
		/// Left unset when es is 0; only the ellipsoidal methods read it.
		/// </summary>
		double m0;
		double[] en;

		internal Pj_Cass(string id, string desc)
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
			if (0 != pjConsts.es) {
				en = ComFunc.pj_enfn(pjConsts.es);
				m0 = ComFunc.pj_mlfn(pjConsts.phi0, MyMath.Sin(pjConsts.phi0, ref pj_Error), MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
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
			double n, t, tn, c, a1, a2;

			// Series in a1 = lam cos(phi); n is the prime vertical radius, c = e'^2 cos^2(phi).
			xy.y = ComFunc.pj_mlfn(lp.phi, n = MyMath.Sin(lp.phi, ref pj_Error), c = MyMath.Cos(lp.phi, ref pj_Error), en);
			n = 1.0 / MyMath.Sqrt(1.0 - pjConsts.es * n * n, ref pj_Error);
			tn = MyMath.Tan(lp.phi, ref pj_Error);
			t = tn * tn;
			a1 = lp.lam * c;
			c *= pjConsts.es * c / (1 - pjConsts.es);
			a2 = a1 * a1;
			xy.x = n * a1 * (1.0 - a2 * t * (C1 - (8.0 - t + 8.0 * c) * a2 * C2));
			// The right side is subtracted as a whole, so y becomes the meridian distance minus m0
			// plus the n*tn*a2 term.
			xy.y -= m0 - n * tn * a2 * (.5 + (5.0 - t + 6.0 * c) * a2 * C3);

			return xy;
		}


		XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// Example on lam = 0 with |phi| < pi/2: x is 0 and y is phi - phi0.
			xy.x = MyMath.Asin(MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Sin(lp.lam, ref pj_Error), ref pj_Error);
			xy.y = MyMath.Atan2(MyMath.Tan(lp.phi, ref pj_Error), MyMath.Cos(lp.lam, ref pj_Error), ref pj_Error) - pjConsts.phi0;

			return xy;
		}


		LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double ph1, tn, t, n, r, dd, d2;

			// ph1 is the footpoint latitude of the meridian distance m0 + y.
			ph1 = ComFunc.pj_inv_mlfn(m0 + xy.y, pjConsts.es, en, ref pj_Error);
			tn = MyMath.Tan(ph1, ref pj_Error);
			t = tn * tn;
			n = MyMath.Sin(ph1, ref pj_Error);
			// After the next two lines r is (1 - es)/(1 - es sin^2)^1.5, the meridian radius
			// factor at the footpoint, and n is 1/sqrt(1 - es sin^2).
			r = 1.0 / (1.0 - pjConsts.es * n * n);
			n = MyMath.Sqrt(r, ref pj_Error);
			r *= (1.0 - pjConsts.es) * n;
			// dd is x divided by that prime vertical factor; both series are in powers of it.
			dd = xy.x / n;
			d2 = dd * dd;
			lp.phi = ph1 - (n * tn / r) * d2 * (.5 - (1.0 + 3.0 * t) * d2 * C3);
			lp.lam = dd * (1.0 + t * d2 * (-C4 + (1.0 + 3.0 * t) * d2 * C5)) / MyMath.Cos(ph1, ref pj_Error);

			return lp;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double dd;

			// Example with x = 0: phi equals y + phi0, and lam is atan2(0, cos dd), which is 0 for
			// |dd| < pi/2.
			lp.phi = MyMath.Asin(MyMath.Sin(dd = xy.y + pjConsts.phi0, ref pj_Error) * MyMath.Cos(xy.x, ref pj_Error), ref pj_Error);
			lp.lam = MyMath.Atan2(MyMath.Tan(xy.x, ref pj_Error), MyMath.Cos(dd, ref pj_Error), ref pj_Error);

			return lp;
		}
	}
}
