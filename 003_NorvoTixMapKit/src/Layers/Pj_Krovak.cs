/*
 * Converts ellipsoidal longitude and latitude to the Krovak grid and back in three stages: the
 * ellipsoid onto a conformal sphere, a rotation to an oblique pole, and a conic projection from
 * that sphere. Proj must run first; it fills alpha, k, n, rho0 and ad from phi0, e, es and k0, and
 * sets the axis sign czech. Fwd and Inv share those fields and undo each other stage by stage. Inv
 * also swaps x and y back and finds the ellipsoidal latitude by iteration.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Krovak oblique conformal conic (ellipsoid), the Czech and Slovak S-JTSK grid. Without
	/// +czech the axes come out as negative westing and southing, i.e. easting and northing.
	/// </summary>
	class Pj_Krovak : ProjType
	{
		private const double EPS = 1.0e-15;
		// Latitude of the pseudo standard parallel, 78 degrees 30 minutes.
		private const double S0 = 1.37008346281555;
		// Colatitude of the cone axis, 59 degrees 42 minutes 42.69689 seconds.
		private const double UQ = 1.04216856380474;
		private const int MAX_ITER = 100;

		/// <summary>
		/// alpha and k carry ellipsoid longitude and latitude onto the conformal sphere. n is the
		/// cone constant, set to sin(S0).
		/// </summary>
		private double alpha;
		private double k;
		private double n;
		/// <summary>
		/// rho0 is the plane radius of the pseudo standard parallel, and ad is the angle between
		/// the true pole and the oblique pole.
		/// </summary>
		private double rho0;
		private double ad;
		/// <summary>
		/// The sign applied to both output axes: +1 when tczech is present, otherwise -1.
		/// </summary>
		private double czech;

		internal Pj_Krovak(string id, string desc)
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
			double u0, n0, g, sinphi0;

			// The centre defaults to 49 degrees 30 minutes north and 42 degrees 30 minutes east
			// of Ferro (24 degrees 50 minutes east of Greenwich), the scale to 0.9999.
			if (!ComFunc.GetParam(pjConsts.paras, "tlat_0", ref pj_Error).t)
				pjConsts.phi0 = 0.863937979737193;
			if (!ComFunc.GetParam(pjConsts.paras, "tlon_0", ref pj_Error).t)
				pjConsts.lam0 = 0.7417649320975901 - 0.308341501185665;
			// k0 keeps its given value if either tk or tk_0 is present.
			if (!ComFunc.GetParam(pjConsts.paras, "tk", ref pj_Error).t && !ComFunc.GetParam(pjConsts.paras, "tk_0", ref pj_Error).t)
				pjConsts.k0 = 0.9999;
			czech = ComFunc.GetParam(pjConsts.paras, "tczech", ref pj_Error).t ? 1.0 : -1.0;

			sinphi0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
			alpha = MyMath.Sqrt(1.0 + (pjConsts.es * MyMath.Pow(MyMath.Cos(pjConsts.phi0, ref pj_Error), 4, ref pj_Error)) / (1.0 - pjConsts.es), ref pj_Error);
			u0 = MyMath.Asin(sinphi0 / alpha, ref pj_Error);
			g = MyMath.Pow((1.0 + pjConsts.e * sinphi0) / (1.0 - pjConsts.e * sinphi0), alpha * pjConsts.e / 2.0, ref pj_Error);
			k = MyMath.Tan(u0 / 2.0 + DataConst.FORTPI, ref pj_Error) / MyMath.Pow(MyMath.Tan(pjConsts.phi0 / 2.0 + DataConst.FORTPI, ref pj_Error), alpha, ref pj_Error) * g;
			n0 = MyMath.Sqrt(1.0 - pjConsts.es, ref pj_Error) / (1.0 - pjConsts.es * sinphi0 * sinphi0);
			n = MyMath.Sin(S0, ref pj_Error);
			rho0 = pjConsts.k0 * n0 / MyMath.Tan(S0, ref pj_Error);
			ad = DataConst.HALFPI - UQ;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double u, deltav, s, d, eps, rho, fi1, xy0, esinfi;
			int i;

			xy0 = xy.x;
			// Fwd wrote y = rho cos eps and x = rho sin eps, each times czech. Swapping and
			// multiplying by czech again (czech squared is 1) restores those two components.
			xy.x = xy.y * czech;
			xy.y = xy0 * czech;

			rho = MyMath.Sqrt(xy.x * xy.x + xy.y * xy.y, ref pj_Error);
			eps = MyMath.Atan2(xy.y, xy.x, ref pj_Error);
			// Since n was set to sin(S0), this gives d = eps / n, the inverse of Fwd's eps = n d.
			d = eps / MyMath.Sin(S0, ref pj_Error);
			// At rho = 0, the cone's apex, s is taken as 90 degrees instead of raising rho0 / rho
			// to a power.
			if (rho == 0.0)
				s = DataConst.HALFPI;
			else
				s = 2.0 * (MyMath.Atan(MyMath.Pow(rho0 / rho, 1.0 / n, ref pj_Error) * MyMath.Tan(S0 / 2.0 + DataConst.FORTPI, ref pj_Error), ref pj_Error) - DataConst.FORTPI);
			u = MyMath.Asin(MyMath.Cos(ad, ref pj_Error) * MyMath.Sin(s, ref pj_Error) - MyMath.Sin(ad, ref pj_Error) * MyMath.Cos(s, ref pj_Error) * MyMath.Cos(d, ref pj_Error), ref pj_Error);
			deltav = MyMath.Asin(MyMath.Cos(s, ref pj_Error) * MyMath.Sin(d, ref pj_Error) / MyMath.Cos(u, ref pj_Error), ref pj_Error);
			lp.lam = -deltav / alpha;

			// Fixed-point iteration from the conformal sphere latitude back to the ellipsoid.
			fi1 = u;
			// The loop stops when two successive estimates differ by less than EPS, and the break
			// leaves i nonzero. i reaches 0 only when all MAX_ITER passes ran without settling;
			// lp.phi then keeps the last estimate and pj_Error becomes -17.
			for (i = MAX_ITER; i != 0; --i) {
				esinfi = pjConsts.e * MyMath.Sin(fi1, ref pj_Error);
				lp.phi = 2.0 * (MyMath.Atan(MyMath.Pow(k, -1.0 / alpha, ref pj_Error) *
					MyMath.Pow(MyMath.Tan(u / 2.0 + DataConst.FORTPI, ref pj_Error), 1.0 / alpha, ref pj_Error) *
					MyMath.Pow((1.0 + esinfi) / (1.0 - esinfi), pjConsts.e / 2.0, ref pj_Error), ref pj_Error) - DataConst.FORTPI);
				if (MyMath.Abs(fi1 - lp.phi, ref pj_Error) < EPS)
					break;
				fi1 = lp.phi;
			}
			if (i == 0)
				pj_Error = -17;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double gfi, u, deltav, s, d, eps, rho, esinphi, cos_s;

			esinphi = pjConsts.e * MyMath.Sin(lp.phi, ref pj_Error);
			gfi = MyMath.Pow((1.0 + esinphi) / (1.0 - esinphi), alpha * pjConsts.e / 2.0, ref pj_Error);
			u = 2.0 * (MyMath.Atan(k * MyMath.Pow(MyMath.Tan(lp.phi / 2.0 + DataConst.FORTPI, ref pj_Error), alpha, ref pj_Error) / gfi, ref pj_Error) - DataConst.FORTPI);
			// This is the longitude on the conformal sphere, negated; Inv recovers lam as -deltav
			// / alpha.
			deltav = -lp.lam * alpha;
			s = MyMath.Asin(MyMath.Cos(ad, ref pj_Error) * MyMath.Sin(u, ref pj_Error) + MyMath.Sin(ad, ref pj_Error) * MyMath.Cos(u, ref pj_Error) * MyMath.Cos(deltav, ref pj_Error), ref pj_Error);
			// At the cone's apex the direction is undefined; the point maps to the origin.
			if ((cos_s = MyMath.Cos(s, ref pj_Error)) < 1e-12)
				return xy;
			d = MyMath.Asin(MyMath.Cos(u, ref pj_Error) * MyMath.Sin(deltav, ref pj_Error) / cos_s, ref pj_Error);
			eps = n * d;
			// rho = rho0 (tan(S0/2 + pi/4) / tan(s/2 + pi/4))^n. So a point on the pseudo standard
			// parallel (s = S0) lands at radius rho0.
			rho = rho0 * MyMath.Pow(MyMath.Tan(S0 / 2.0 + DataConst.FORTPI, ref pj_Error), n, ref pj_Error) / MyMath.Pow(MyMath.Tan(s / 2.0 + DataConst.FORTPI, ref pj_Error), n, ref pj_Error);
			xy.y = rho * MyMath.Cos(eps, ref pj_Error) * czech;
			xy.x = rho * MyMath.Sin(eps, ref pj_Error) * czech;

			return xy;
		}
	}
}
