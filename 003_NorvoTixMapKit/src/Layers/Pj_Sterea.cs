/*
 * Converts between ellipsoidal latitude/longitude and plane coordinates in two stages: pj_gauss
 * carries a point onto a conformal sphere, then Fwd projects it stereographically about the
 * origin's image on that sphere. Inv undoes the stereographic step and passes the result to
 * pj_inv_gauss, which recovers ellipsoidal latitude by iteration. Proj must run first, because it
 * alone fills en, phic0, sinc0, cosc0 and R2, which both directions read.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Oblique Stereographic Alternative: the ellipsoid is mapped conformally onto a sphere of
	/// radius R (Gauss), which is then projected stereographically about the origin.
	/// </summary>
	class Pj_Sterea : ProjType
	{
		private const int MAX_ITER = 20;
		private const double DEL_TOL = 1e-14;

		internal double phic0;
		internal double cosc0;
		internal double sinc0;
		internal double R2;
		internal GAUSS en;

		internal Pj_Sterea(string id, string desc)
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
			double R;

			// For e 0 this gives C 1, K 1, R 1 and phic0 equal to phi0, so both Gauss steps return
			// latitude and longitude unchanged.
			en = pj_gauss_ini(pjConsts.e, pjConsts.phi0, out phic0, out R, ref pj_Error);
			sinc0 = MyMath.Sin(phic0, ref pj_Error);
			cosc0 = MyMath.Cos(phic0, ref pj_Error);
			R2 = 2.0 * R;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double rho, c, sinc, cosc;

			xy.x /= pjConsts.k0;
			xy.y /= pjConsts.k0;
			// At rho 0 the formulas below would divide by zero, so the origin is placed directly
			// at its sphere position (phic0, 0).
			if ((rho = MyMath.Hypot(xy.x, xy.y)) != 0.0) {
				// c is the angle from the origin on the sphere: rho equal to R2 gives atan2 a
				// quarter pi and c a half pi.
				c = 2.0 * MyMath.Atan2(rho, R2, ref pj_Error);
				sinc = MyMath.Sin(c, ref pj_Error);
				cosc = MyMath.Cos(c, ref pj_Error);
				lp.phi = MyMath.Asin(cosc * sinc0 + xy.y * sinc * cosc0 / rho, ref pj_Error);
				lp.lam = MyMath.Atan2(xy.x * sinc, rho * cosc0 * cosc - xy.y * sinc0 * sinc, ref pj_Error);
			} else {
				lp.phi = phic0;
				lp.lam = 0.0;
			}
			return pj_inv_gauss(lp, en, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double cosc, sinc, cosl, k;

			lp = pj_gauss(lp, en, ref pj_Error);
			sinc = MyMath.Sin(lp.phi, ref pj_Error);
			cosc = MyMath.Cos(lp.phi, ref pj_Error);
			cosl = MyMath.Cos(lp.lam, ref pj_Error);
			// At the origin sinc and cosc equal sinc0 and cosc0 and cosl is 1, so the denominator
			// is 2, k is k0·R and both x and y come out 0.
			k = pjConsts.k0 * R2 / (1.0 + sinc0 * sinc + cosc0 * cosc * cosl);
			xy.x = k * cosc * MyMath.Sin(lp.lam, ref pj_Error);
			xy.y = k * (cosc0 * sinc - sinc0 * cosc * cosl);
			return xy;
		}


		/// <summary>
		/// Constants of the conformal sphere for origin latitude phi0: chi is the origin's
		/// latitude on the sphere, rc the sphere's radius in units of a.
		/// </summary>
		GAUSS pj_gauss_ini(double e, double phi0, out double chi, out double rc, ref int pj_Error)
		{
			GAUSS g = new GAUSS();
			double sphi, cphi, es;

			es = e * e;
			g.e = e;
			sphi = MyMath.Sin(phi0, ref pj_Error);
			cphi = MyMath.Cos(phi0, ref pj_Error);
			cphi *= cphi;
			rc = MyMath.Sqrt(1.0 - es, ref pj_Error) / (1.0 - es * sphi * sphi);
			g.C = MyMath.Sqrt(1.0 + es * cphi * cphi / (1.0 - es), ref pj_Error);
			chi = MyMath.Asin(sphi / g.C, ref pj_Error);
			g.ratexp = 0.5 * g.C * e;
			g.K = MyMath.Tan(.5 * chi + DataConst.FORTPI, ref pj_Error) / (
				MyMath.Pow(MyMath.Tan(.5 * phi0 + DataConst.FORTPI, ref pj_Error), g.C, ref pj_Error) *
				srat(g.e * sphi, g.ratexp, ref pj_Error));
			return g;
		}


		LP pj_gauss(LP elp, GAUSS g, ref int pj_Error)
		{
			LP slp = new LP();

			slp.phi = 2.0 * MyMath.Atan(g.K *
				MyMath.Pow(MyMath.Tan(.5 * elp.phi + DataConst.FORTPI, ref pj_Error), g.C, ref pj_Error) *
				srat(g.e * MyMath.Sin(elp.phi, ref pj_Error), g.ratexp, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
			slp.lam = g.C * elp.lam;
			return slp;
		}


		LP pj_inv_gauss(LP slp, GAUSS g, ref int pj_Error)
		{
			LP elp = new LP();
			double num;
			int i;

			elp.lam = slp.lam / g.C;
			// num undoes the K and C scaling; each pass reapplies the eccentricity term with
			// exponent −e/2 at the latest latitude, because that term depends on the unknown
			// result.
			num = MyMath.Pow(MyMath.Tan(.5 * slp.phi + DataConst.FORTPI, ref pj_Error) / g.K, 1.0 / g.C, ref pj_Error);
			for (i = MAX_ITER; i > 0; --i) {
				elp.phi = 2.0 * MyMath.Atan(num * srat(g.e * MyMath.Sin(slp.phi, ref pj_Error), -.5 * g.e, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
				if (MyMath.Abs(elp.phi - slp.phi, ref pj_Error) < DEL_TOL)
					break;
				slp.phi = elp.phi;
			}
			// i is 0 only when no pass met DEL_TOL; the last estimate is still returned, with
			// pj_Error -17.
			if (i == 0)
				pj_Error = -17;
			return elp;
		}


		double srat(double esinp, double exp, ref int pj_Error)
		{
			// Returns ((1 − x)/(1 + x)) raised to exp; x 0 gives 1 whatever the exponent.
			return MyMath.Pow((1.0 - esinp) / (1.0 + esinp), exp, ref pj_Error);
		}
	}
}
