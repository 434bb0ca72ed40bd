/*
 * Projects the sphere or ellipsoid orthographically, as seen from infinitely far above lat_0,
 * lon_0. Proj sorts lat_0 into polar, equatorial or oblique mode and stores its sine and cosine in
 * fields; for an ellipsoid it also stores nu0, y_shift and y_scale. Fwd and Inv pick the spherical
 * or ellipsoidal routine by es. The ellipsoidal inverse solves the polar and equatorial modes in
 * closed form, and the oblique mode by Newton's method started from the spherical inverse. Hidden,
 * out-of-range or unconverged points give error -20.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Orthographic; spherical and ellipsoidal. The aspect (polar, equatorial or oblique) is
	/// chosen from lat_0 in Proj.
	/// </summary>
	class Pj_Ortho : ProjType
	{
		private const int N_POLE = 0;
		private const int S_POLE = 1;
		private const int EQUIT = 2;
		private const int OBLIQ = 3;
		/// <summary>
		/// The most Newton steps in e_inverse, and the step size in radians that counts as
		/// converged.
		/// </summary>
		private const int N_ITER_E = 20;
		private const double ITOL = 1e-12;

		internal double sinph0;
		internal double cosph0;
		internal double nu0;
		internal double y_shift;
		internal double y_scale;
		internal int mode;

		internal Pj_Ortho(string id, string desc)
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
			// Within EPS10 of ±90 degrees is polar, any other nonzero lat_0 is oblique, and zero
			// is equatorial. The sine and cosine are kept in every mode because e_forward uses
			// them.
			if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10)
				mode = pjConsts.phi0 < 0.0 ? S_POLE : N_POLE;
			else if (MyMath.Abs(pjConsts.phi0, ref pj_Error) > DataConst.EPS10)
				mode = OBLIQ;
			else
				mode = EQUIT;
			sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
			cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
			// On a sphere, nu0, y_shift and y_scale are left unset, since only the ellipsoidal
			// routines read them.
			if (0 != pjConsts.es) {
				nu0 = 1.0 / MyMath.Sqrt(1.0 - pjConsts.es * sinph0 * sinph0, ref pj_Error);
				// The visible half of the ellipsoid projects to an ellipse centred y_shift above
				// the origin, with semi-axes 1 and y_scale.
				y_shift = pjConsts.es * nu0 * sinph0 * cosph0;
				// For es = 0.00669 at lat_0 = 45 degrees: nu0 = 1.00168, y_shift = 0.00335 and
				// y_scale = 0.99833.
				y_scale = MyMath.Sqrt(1.0 - pjConsts.es * cosph0 * cosph0, ref pj_Error);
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


		XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double coslam, cosphi, sinphi;

			cosphi = MyMath.Cos(lp.phi, ref pj_Error);
			coslam = MyMath.Cos(lp.lam, ref pj_Error);
			// Points on the far side of the globe are refused with error -20.
			switch (mode) {
				case EQUIT:
					// cos(phi) cos(lam) is the cosine of the distance from (0, 0); below zero the
					// point is behind the globe.
					if (cosphi * coslam < -DataConst.EPS10) {
						pj_Error = -20;
						return xy;
					}
					xy.y = MyMath.Sin(lp.phi, ref pj_Error);
					break;
				case OBLIQ:
					sinphi = MyMath.Sin(lp.phi, ref pj_Error);
					if (sinph0 * sinphi + cosph0 * cosphi * coslam < -DataConst.EPS10) {
						pj_Error = -20;
						return xy;
					}
					xy.y = cosph0 * sinphi - sinph0 * cosphi * coslam;
					break;
				default:
					if (mode == N_POLE)
						coslam = -coslam;
					// A latitude more than 90 degrees from lat_0 is hidden: with lat_0 = 90 and
					// phi = -10, the gap is 100 degrees.
					if (MyMath.Abs(lp.phi - pjConsts.phi0, ref pj_Error) - DataConst.EPS10 > DataConst.HALFPI) {
						pj_Error = -20;
						return xy;
					}
					xy.y = cosphi * coslam;
					break;
			}
			xy.x = cosphi * MyMath.Sin(lp.lam, ref pj_Error);
			return xy;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double rh, cosc, sinc;

			// sinc is the sine of the angular distance from the centre, so it cannot exceed 1.
			if ((sinc = (rh = MyMath.Hypot(xy.x, xy.y))) > 1.0) {
				if ((sinc - 1.0) > DataConst.EPS10) {
					pj_Error = -20;
					return lp;
				}
				// Points up to EPS10 beyond the rim are put on it.
				sinc = 1.0;
			}
			cosc = MyMath.Sqrt(1.0 - sinc * sinc, ref pj_Error);
			if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10) {
				lp.phi = pjConsts.phi0;
				lp.lam = 0.0;
				return lp;
			}
			switch (mode) {
				case N_POLE:
					xy.y = -xy.y;
					// acos(sinc) is 90 degrees minus the distance from the pole: rh = 0.5 gives 60
					// degrees.
					lp.phi = MyMath.Acos(sinc, ref pj_Error);
					break;
				case S_POLE:
					lp.phi = -MyMath.Acos(sinc, ref pj_Error);
					break;
				case EQUIT:
					lp.phi = xy.y * sinc / rh;
					xy.x *= sinc;
					xy.y = cosc * rh;
					break;
				default:
					lp.phi = cosc * sinph0 + xy.y * sinc * cosph0 / rh;
					xy.y = (cosc - sinph0 * lp.phi) * rh;
					xy.x *= sinc * cosph0;
					break;
			}
			if (mode == OBLIQ || mode == EQUIT) {
				// Here lp.phi still holds the sine of the latitude.
				if (MyMath.Abs(lp.phi, ref pj_Error) >= 1.0)
					lp.phi = lp.phi < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
				else
					lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
			}
			if (xy.y == 0.0 && (mode == OBLIQ || mode == EQUIT))
				lp.lam = xy.x == 0.0 ? 0.0 : (xy.x < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI);
			else
				lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error);
			return lp;
		}


		XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double cosphi = MyMath.Cos(lp.phi, ref pj_Error);
			double sinphi = MyMath.Sin(lp.phi, ref pj_Error);
			double coslam = MyMath.Cos(lp.lam, ref pj_Error);
			double nu;

			// The point is hidden when its normal points away from the normal at the centre.
			if (sinph0 * sinphi + cosph0 * cosphi * coslam < -DataConst.EPS10) {
				pj_Error = -20;
				return xy;
			}
			nu = 1.0 / MyMath.Sqrt(1.0 - pjConsts.es * sinphi * sinphi, ref pj_Error);
			xy.x = nu * cosphi * MyMath.Sin(lp.lam, ref pj_Error);
			// The es term moves the centre to the origin: at phi = lat_0 and lam = 0, nu = nu0 and
			// both terms are zero.
			xy.y = nu * (sinphi * cosph0 - cosphi * sinph0 * coslam) +
				pjConsts.es * (nu0 * sinph0 - nu * sinphi) * cosph0;
			return xy;
		}


		LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double rh2, s2, sinlam;

			switch (mode) {
				case N_POLE:
				case S_POLE:
					// x^2 + y^2 = nu^2 cos^2(phi), solved for cos^2(phi).
					rh2 = xy.x * xy.x + xy.y * xy.y;
					// A squared radius within 1e-15 below one, or up to EPS10 above it, is the
					// equator; anything further out is refused.
					if (rh2 >= 1.0 - 1e-15) {
						if (rh2 - 1.0 > DataConst.EPS10) {
							pj_Error = -20;
							return lp;
						}
						lp.phi = 0.0;
					} else {
						// From r = nu^2 cos^2(phi) with nu^2 = 1 / (1 - es + es cos^2(phi)), it
						// follows that cos^2(phi) = r (1 - es) / (1 - es r).
						lp.phi = MyMath.Acos(MyMath.Sqrt(rh2 * pjConsts.one_es / (1.0 - pjConsts.es * rh2), ref pj_Error), ref pj_Error);
						if (mode == S_POLE)
							lp.phi = -lp.phi;
					}
					lp.lam = MyMath.Atan2(xy.x, mode == N_POLE ? -xy.y : xy.y, ref pj_Error);
					return lp;
				case EQUIT:
					// y = nu (1 - es) sin(phi), solved for sin^2(phi).
					if (xy.x * xy.x + xy.y * xy.y / pjConsts.one_es > 1.0 + DataConst.EPS10) {
						pj_Error = -20;
						return lp;
					}
					s2 = xy.y * xy.y / (pjConsts.one_es * pjConsts.one_es + pjConsts.es * xy.y * xy.y);
					if (s2 >= 1.0) {
						lp.phi = xy.y < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
						lp.lam = 0.0;
						return lp;
					}
					lp.phi = MyMath.Asin(MyMath.Sqrt(s2, ref pj_Error), ref pj_Error);
					if (xy.y < 0.0)
						lp.phi = -lp.phi;
					// sin(lam) = x / (nu cos(phi)), written with s2 in place of sin^2(phi).
					sinlam = xy.x * MyMath.Sqrt((1.0 - pjConsts.es * s2) / (1.0 - s2), ref pj_Error);
					lp.lam = ComFunc.aasin(sinlam, ref pj_Error);
					return lp;
			}

			// Oblique aspect: Newton iteration on the forward equations, started from the
			// spherical inverse of the point moved back onto the unit circle.
			XY xyc = new XY();
			xyc.x = xy.x;
			// Undoing y_shift and y_scale maps the visible ellipse onto the unit circle that
			// s_inverse expects; mode is OBLIQ here, so s_inverse takes its oblique branch.
			xyc.y = (xy.y - y_shift) / y_scale;
			if (xyc.x * xyc.x + xyc.y * xyc.y > 1.0 + DataConst.EPS10) {
				pj_Error = -20;
				return lp;
			}
			lp = s_inverse(xyc, pjConsts, ref pj_Error);
			for (int i = N_ITER_E; i > 0; --i) {
				double cosphi = MyMath.Cos(lp.phi, ref pj_Error);
				double sinphi = MyMath.Sin(lp.phi, ref pj_Error);
				double coslam = MyMath.Cos(lp.lam, ref pj_Error);
				double sin_lam = MyMath.Sin(lp.lam, ref pj_Error);
				double w = 1.0 - pjConsts.es * sinphi * sinphi;
				double nu = 1.0 / MyMath.Sqrt(w, ref pj_Error);
				// rho is the meridian radius of curvature, the derivative of nu cos(phi) and of
				// nu (1 - es) sin(phi) by phi up to sign.
				double rho = pjConsts.one_es * nu / w;
				// fx and fy are how far e_forward's x and y at the current guess miss the target.
				double fx = nu * cosphi * sin_lam - xy.x;
				double fy = nu * (sinphi * cosph0 - cosphi * sinph0 * coslam) +
					pjConsts.es * (nu0 * sinph0 - nu * sinphi) * cosph0 - xy.y;
				// These are the partial derivatives of x and y by phi and lam; Cramer's rule on
				// this 2x2 system gives the step.
				double xp = -rho * sinphi * sin_lam;
				double xl = nu * cosphi * coslam;
				double yp = rho * (cosphi * cosph0 + sinphi * sinph0 * coslam);
				double yl = nu * cosphi * sinph0 * sin_lam;
				double det = xp * yl - xl * yp;
				double dphi = (yl * fx - xl * fy) / det;
				double dlam = (xp * fy - yp * fx) / det;
				lp.phi -= dphi;
				lp.lam -= dlam;
				// A step across a pole continues on the meridian opposite.
				if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.HALFPI) {
					// For example, phi = 95 degrees becomes 85 degrees, with lam turned by 180.
					lp.phi = (lp.phi < 0.0 ? -DataConst.PI : DataConst.PI) - lp.phi;
					lp.lam += DataConst.PI;
				}
				lp.lam = ComFunc.Adjlon(lp.lam, ref pj_Error);
				if (MyMath.Abs(dphi, ref pj_Error) < ITOL && MyMath.Abs(dlam, ref pj_Error) < ITOL)
					return lp;
			}
			// After N_ITER_E steps without convergence, the last estimate is returned with error
			// -20.
			pj_Error = -20;
			return lp;
		}
	}
}
