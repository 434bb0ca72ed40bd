/*
 * Maps between geographic coordinates and an alternative Lambert conformal conic on the ellipsoid.
 * Proj must run before Fwd or Inv: it fixes the cone at lat_0 and stores the meridian-distance
 * coefficients en, M0 at lat_0, the cone constant l = sin φ0, the origin radius r0 and the cubic
 * coefficient C. Fwd takes S as the meridian distance from lat_0, maps it through fS to a radial
 * offset and places the point at the angle l·lam. Inv solves the cubic back with Newton steps on
 * fS and fSp, then inverts the meridian distance.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Lambert conformal conic, alternative form (ellipsoid): the radius follows a cubic in the
	/// meridian distance from lat_0, which is required and must not be 0.
	/// </summary>
	class Pj_Lcca : ProjType
	{
		private const int MAX_ITER = 10;
		private const double DEL_TOL = 1.0e-12;

		private double[] en;
		private double r0;
		private double l;
		private double M0;
		private double C;

		internal Pj_Lcca(string id, string desc)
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
			double s2p0, N0, R0, tan0;

			if ((en = ComFunc.pj_enfn(pjConsts.es)) == null)
				return null;
			// The codes are PROJ.4's own for these two cases.
			if (!ComFunc.GetParam(pjConsts.paras, "tlat_0", ref pj_Error).t) {
				pj_Error = 50;
				return null;
			}
			// lat_0 = 0 would make tan0 zero, and then r0 = N0 / tan0 has no finite value.
			if (pjConsts.phi0 == 0.0) {
				pj_Error = 51;
				return null;
			}
			l = MyMath.Sin(pjConsts.phi0, ref pj_Error);
			M0 = ComFunc.pj_mlfn(pjConsts.phi0, l, MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
			s2p0 = l * l;
			// R0 ends as (1 − es)/(1 − es sin²φ0)^1.5 and N0 as 1/sqrt(1 − es sin²φ0); C = 1/(6 R0
			// N0) scales the cubic term.
			R0 = 1.0 / (1.0 - pjConsts.es * s2p0);
			N0 = MyMath.Sqrt(R0, ref pj_Error);
			R0 *= pjConsts.one_es * N0;
			tan0 = MyMath.Tan(pjConsts.phi0, ref pj_Error);
			r0 = N0 / tan0;
			C = 1.0 / (6.0 * R0 * N0);
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double theta, dr, S, dif;
			int i;

			xy.x /= pjConsts.k0;
			xy.y /= pjConsts.k0;
			theta = MyMath.Atan2(xy.x, r0 - xy.y, ref pj_Error);
			dr = xy.y - xy.x * MyMath.Tan(0.5 * theta, ref pj_Error);
			lp.lam = theta / l;
			// Newton solve of S + C S^3 = dr.
			S = dr;
			for (i = MAX_ITER; i != 0; --i) {
				// A break leaves i above 0, so i reaching 0 means ten steps without one below
				// DEL_TOL. With C = 0, the first step gives S = dr exactly.
				S -= (dif = (fS(S, C) - dr) / fSp(S, C));
				if (MyMath.Abs(dif, ref pj_Error) < DEL_TOL)
					break;
			}
			if (i == 0) {
				pj_Error = -20;
				return lp;
			}
			lp.phi = ComFunc.pj_inv_mlfn(S + M0, pjConsts.es, en, ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double S, r, dr;

			S = ComFunc.pj_mlfn(lp.phi, MyMath.Sin(lp.phi, ref pj_Error), MyMath.Cos(lp.phi, ref pj_Error), en) - M0;
			dr = fS(S, C);
			r = r0 - dr;
			xy.x = pjConsts.k0 * (r * MyMath.Sin(lp.lam *= l, ref pj_Error));
			xy.y = pjConsts.k0 * (r0 - r * MyMath.Cos(lp.lam, ref pj_Error));

			return xy;
		}


		double fS(double S, double C)
		{
			return (S * (1.0 + S * S * C));
		}


		double fSp(double S, double C)
		{
			return (1.0 + 3.0 * S * S * C);
		}
	}
}
