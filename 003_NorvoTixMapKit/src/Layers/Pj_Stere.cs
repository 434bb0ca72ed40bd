/*
 * Forward and inverse stereographic projection for the sphere (es == 0) and the ellipsoid. Proj
 * reads lat_ts and hands it to Setup. Setup classifies phi0 into one of four aspects in mode and
 * fills akm1, plus sinX1 and cosX1 for the oblique and equatorial aspects. Fwd and Inv dispatch on
 * es and mode and read these fields, so Setup must run before them for each parameter set. The
 * ellipsoidal forms work through the conformal latitude, which the inverse turns back into
 * geodetic latitude by repeated substitution. Points with no image and non-converging loops set
 * pj_Error to -20.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Stereographic; spherical and ellipsoidal, polar, equatorial or oblique by lat_0.
	/// Pj_Ups sets up its polar case through Setup.
	/// </summary>
	class Pj_Stere : ProjType
	{
		/// <summary>
		/// The distance from the pole opposite the polar centre within which s_forward refuses a
		/// point.
		/// </summary>
		private const double TOL = 1e-8;
		private const int NITER = 8;
		private const double CONV = 1e-10;
		/// <summary>
		/// These are the values of mode, which Setup chooses.
		/// </summary>
		private const int S_POLE = 0;
		private const int N_POLE = 1;
		private const int OBLIQ = 2;
		private const int EQUIT = 3;

		/// <summary>
		/// Setup stores |lat_ts| here, and the polar scale depends on it.
		/// </summary>
		internal double phits;
		/* sine and cosine of the conformal latitude of the origin (of lat_0 on the sphere) */
		internal double sinX1;
		internal double cosX1;
		/// <summary>
		/// This scale is multiplied in by every forward formula and divided out by the inverses.
		/// </summary>
		internal double akm1;
		internal int mode;

		internal Pj_Stere(string id, string desc)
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
			// Without a non-empty lat_ts, the latitude of true scale defaults to the pole.
			double rlat_ts = DataConst.HALFPI;
			if (pjConsts.paras.ContainsKey("lat_ts") && !string.IsNullOrEmpty(pjConsts.paras["lat_ts"])) {
				// The t-prefixed lookup returns a flag in .t and the r-prefixed one a value in .f.
				// rlat_ts replaces the default only when the flag is set.
				if (ComFunc.GetParam(pjConsts.paras, "tlat_ts", ref pj_Error).t)
					rlat_ts = ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f;
			}
			return Setup(pjConsts, rlat_ts, ref pj_Error);
		}


		/// <summary>
		/// Chooses the aspect from phi0 and sets the scale akm1 for latitude of true scale lat_ts.
		/// </summary>
		internal PJconsts Setup(PJconsts pjConsts, double lat_ts, ref int pj_Error)
		{
			double t;

			// phi0 within EPS10 of ±pi/2 gives a polar aspect, with the sign choosing south or
			// north. phi0 within EPS10 of 0 gives equatorial, and anything else is oblique; for
			// example, phi0 = 0.5 gives OBLIQ. t keeps |phi0|.
			if (MyMath.Abs((t = MyMath.Abs(pjConsts.phi0, ref pj_Error)) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10)
				mode = pjConsts.phi0 < 0.0 ? S_POLE : N_POLE;
			else
				mode = t > DataConst.EPS10 ? OBLIQ : EQUIT;
			phits = MyMath.Abs(lat_ts, ref pj_Error);
			if (0 != pjConsts.es) {
				double X;

				switch (mode) {
					case N_POLE:
					case S_POLE:
						// At phits = pi/2, both cos(phits) and pj_tsfn are zero, so a closed-form
						// limit replaces the quotient below.
						if (MyMath.Abs(phits - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10) {
							akm1 = 2.0 * pjConsts.k0 /
								MyMath.Sqrt(MyMath.Pow(1 + pjConsts.e, 1 + pjConsts.e, ref pj_Error) * MyMath.Pow(1 - pjConsts.e, 1 - pjConsts.e, ref pj_Error), ref pj_Error);
						} else {
							// Otherwise akm1 is cos(phits) over sqrt(1 - e² sin²phits), divided by
							// pj_tsfn(phits).
							akm1 = MyMath.Cos(phits, ref pj_Error) /
								pj_tsfn(phits, t = MyMath.Sin(phits, ref pj_Error), pjConsts.e, ref pj_Error);
							t *= pjConsts.e;
							akm1 /= MyMath.Sqrt(1.0 - t * t, ref pj_Error);
						}
						break;
					case EQUIT:
					case OBLIQ:
						t = MyMath.Sin(pjConsts.phi0, ref pj_Error);
						// X is the conformal latitude of phi0. akm1 in these aspects depends on
						// phi0, not on lat_ts.
						X = 2.0 * MyMath.Atan(ssfn_(pjConsts.phi0, t, pjConsts.e, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
						t *= pjConsts.e;
						akm1 = 2.0 * pjConsts.k0 * MyMath.Cos(pjConsts.phi0, ref pj_Error) / MyMath.Sqrt(1.0 - t * t, ref pj_Error);
						sinX1 = MyMath.Sin(X, ref pj_Error);
						cosX1 = MyMath.Cos(X, ref pj_Error);
						break;
				}
			} else {
				switch (mode) {
					case OBLIQ:
					case EQUIT:
						// On the sphere the conformal latitude of the origin is phi0 itself.
						sinX1 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
						cosX1 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
						akm1 = 2.0 * pjConsts.k0;
						break;
					case S_POLE:
					case N_POLE:
						// For lat_ts away from the pole, akm1 is cos(phits)/tan(pi/4 - phits/2).
						// At the pole this is 0/0, so 2·k0 is used instead.
						akm1 = MyMath.Abs(phits - DataConst.HALFPI, ref pj_Error) >= DataConst.EPS10 ?
							MyMath.Cos(phits, ref pj_Error) / MyMath.Tan(DataConst.FORTPI - .5 * phits, ref pj_Error) :
							2.0 * pjConsts.k0;
						break;
				}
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
			double coslam, sinlam, sinX = 0.0, cosX = 0.0, X, A, sinphi;

			coslam = MyMath.Cos(lp.lam, ref pj_Error);
			sinlam = MyMath.Sin(lp.lam, ref pj_Error);
			sinphi = MyMath.Sin(lp.phi, ref pj_Error);
			// Only the oblique and equatorial formulas use the point's conformal latitude; in the
			// polar aspects sinX and cosX stay 0.
			if (mode == OBLIQ || mode == EQUIT) {
				// X is the conformal latitude of the point.
				sinX = MyMath.Sin(X = 2.0 * MyMath.Atan(ssfn_(lp.phi, sinphi, pjConsts.e, ref pj_Error), ref pj_Error) - DataConst.HALFPI, ref pj_Error);
				cosX = MyMath.Cos(X, ref pj_Error);
			}
			switch (mode) {
				case OBLIQ:
				case EQUIT:
					// A is zero at the point opposite the origin, which has no finite image.
					A = cosX1 * (1.0 + sinX1 * sinX + cosX1 * cosX * coslam);
					if (A == 0.0) {
						pj_Error = -20;
						return xy;
					}
					A = akm1 / A;
					xy.y = A * (cosX1 * sinX - sinX1 * cosX * coslam);
					// The sinlam factor is applied after the switch, shared with the polar branch.
					xy.x = A * cosX;
					break;
				default:
					// The south pole is computed with the north-pole formula by negating latitude,
					// its sine and cos lam, so y = -x·cos lam has opposite signs for the two
					// poles.
					if (mode == S_POLE) {
						lp.phi = -lp.phi;
						coslam = -coslam;
						sinphi = -sinphi;
					}
					// pj_tsfn is 0 at the centre pole, so the radius is 0 there.
					xy.x = akm1 * pj_tsfn(lp.phi, sinphi, pjConsts.e, ref pj_Error);
					xy.y = -xy.x * coslam;
					break;
			}
			xy.x = xy.x * sinlam;
			return xy;
		}


		XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double sinphi, cosphi, coslam, sinlam;

			sinphi = MyMath.Sin(lp.phi, ref pj_Error);
			cosphi = MyMath.Cos(lp.phi, ref pj_Error);
			coslam = MyMath.Cos(lp.lam, ref pj_Error);
			sinlam = MyMath.Sin(lp.lam, ref pj_Error);
			switch (mode) {
				case EQUIT:
				case OBLIQ:
					// This is 1 + cos of the angular distance from the origin; the equatorial form
					// drops the sinX1 term.
					xy.y = mode == EQUIT ? 1.0 + cosphi * coslam :
						1.0 + sinX1 * sinphi + cosX1 * cosphi * coslam;
					// The antipode of the origin has no image.
					if (xy.y <= DataConst.EPS10) {
						pj_Error = -20;
						return xy;
					}
					// xy.y briefly holds the radial factor akm1/(1 + cos c) before being
					// multiplied by the northing term.
					xy.x = (xy.y = akm1 / xy.y) * cosphi * sinlam;
					xy.y *= (mode == EQUIT) ? sinphi :
						cosX1 * sinphi - sinX1 * cosphi * coslam;
					break;
				default:
					// The north pole is folded onto the south-pole formula, so the centre is at
					// lp.phi = -pi/2 and the excluded opposite pole is at +pi/2.
					if (mode == N_POLE) {
						coslam = -coslam;
						lp.phi = -lp.phi;
					}
					if (MyMath.Abs(lp.phi - DataConst.HALFPI, ref pj_Error) < TOL) {
						pj_Error = -20;
						return xy;
					}
					// The radius is akm1·tan(pi/4 + phi/2), which is 0 at phi = -pi/2.
					xy.x = sinlam * (xy.y = akm1 * MyMath.Tan(DataConst.FORTPI + .5 * lp.phi, ref pj_Error));
					xy.y *= coslam;
					break;
			}
			return xy;
		}


		LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double cosphi, sinphi, tp = 0.0, phi_l = 0.0, rho, halfe = 0.0, halfpi = 0.0;
			int i;

			// rho is the distance from the projection's centre.
			rho = MyMath.Hypot(xy.x, xy.y);
			switch (mode) {
				case OBLIQ:
				case EQUIT:
					// tp is reused: it first holds the angular distance from the origin on the
					// conformal sphere, then tan(pi/4 + phi_l/2) as the loop's starting factor.
					cosphi = MyMath.Cos(tp = 2.0 * MyMath.Atan2(rho * cosX1, akm1, ref pj_Error), ref pj_Error);
					sinphi = MyMath.Sin(tp, ref pj_Error);
					// At rho = 0 the point is the origin, and the y/rho term is dropped to avoid
					// dividing by zero.
					if (rho == 0.0)
						phi_l = MyMath.Asin(cosphi * sinX1, ref pj_Error);
					else
						phi_l = MyMath.Asin(cosphi * sinX1 + (xy.y * sinphi * cosX1 / rho), ref pj_Error);
					tp = MyMath.Tan(.5 * (DataConst.HALFPI + phi_l), ref pj_Error);
					// xy.x and xy.y become the atan2 arguments for longitude, which is used once
					// the loop converges.
					xy.x *= sinphi;
					xy.y = rho * cosX1 * cosphi - xy.y * sinX1 * sinphi;
					// The oblique form adds pi/2 and +e/2, while the polar form uses -pi/2 and
					// -e/2 with tp = -rho/akm1, so one loop body serves both.
					halfpi = DataConst.HALFPI;
					halfe = .5 * pjConsts.e;
					break;
				default:
					// North-polar y is negated so both poles share one longitude formula; latitude
					// is negated only for the south pole, after convergence.
					if (mode == N_POLE)
						xy.y = -xy.y;
					phi_l = DataConst.HALFPI - 2.0 * MyMath.Atan(tp = -rho / akm1, ref pj_Error);
					halfpi = -DataConst.HALFPI;
					halfe = -.5 * pjConsts.e;
					break;
			}
			// Iterate from the conformal latitude phi_l to the geodetic latitude.
			for (i = NITER; i-- > 0; phi_l = lp.phi) {
				sinphi = pjConsts.e * MyMath.Sin(phi_l, ref pj_Error);
				lp.phi = 2.0 * MyMath.Atan(tp * MyMath.Pow((1.0 + sinphi) / (1.0 - sinphi), halfe, ref pj_Error), ref pj_Error) - halfpi;
				// Successive estimates are compared. The loop's update clause copies lp.phi into
				// phi_l before the next pass.
				if (MyMath.Abs(phi_l - lp.phi, ref pj_Error) < CONV) {
					if (mode == S_POLE)
						lp.phi = -lp.phi;
					lp.lam = (xy.x == 0.0 && xy.y == 0.0) ? 0.0 : MyMath.Atan2(xy.x, xy.y, ref pj_Error);
					return lp;
				}
			}
			// This is reached only after NITER passes without convergence; lam has not been
			// computed.
			pj_Error = -20;
			return lp;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double c, rh, sinc, cosc;

			// This inverts rh = akm1·tan(c/2), since sin c/(1 + cos c) = tan(c/2). c is the
			// angular distance from the origin.
			sinc = MyMath.Sin(c = 2.0 * MyMath.Atan((rh = MyMath.Hypot(xy.x, xy.y)) / akm1, ref pj_Error), ref pj_Error);
			cosc = MyMath.Cos(c, ref pj_Error);
			// lam stays 0 in the cases where atan2 would get two zeros.
			lp.lam = 0.0;
			switch (mode) {
				case EQUIT:
					// At the centre, y·sinc/rh would divide by zero, so latitude is set to 0, the
					// equatorial origin.
					if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10)
						lp.phi = 0.0;
					else
						lp.phi = MyMath.Asin(xy.y * sinc / rh, ref pj_Error);
					if (cosc != 0.0 || xy.x != 0.0)
						lp.lam = MyMath.Atan2(xy.x * sinc, cosc * rh, ref pj_Error);
					break;
				case OBLIQ:
					if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10)
						lp.phi = pjConsts.phi0;
					else
						lp.phi = MyMath.Asin(cosc * sinX1 + xy.y * sinc * cosX1 / rh, ref pj_Error);
					// c is reused as cos c - sinX1·sin phi, the denominator term of the atan2.
					if ((c = cosc - sinX1 * MyMath.Sin(lp.phi, ref pj_Error)) != 0.0 || xy.x != 0.0)
						lp.lam = MyMath.Atan2(xy.x * sinc * cosX1, c * rh, ref pj_Error);
					break;
				default:
					if (mode == N_POLE)
						xy.y = -xy.y;
					// At the centre the latitude is phi0, the pole itself. Elsewhere cos c is the
					// sine of the latitude, negated for the south pole.
					if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10)
						lp.phi = pjConsts.phi0;
					else
						lp.phi = MyMath.Asin(mode == S_POLE ? -cosc : cosc, ref pj_Error);
					lp.lam = (xy.x == 0.0 && xy.y == 0.0) ? 0.0 : MyMath.Atan2(xy.x, xy.y, ref pj_Error);
					break;
			}
			return lp;
		}


		/// <summary>
		/// Returns tan(pi/4 + phi/2)·((1 - e sin phi)/(1 + e sin phi))^(e/2); twice its atan minus
		/// pi/2 is the conformal latitude. With e = 0 it is tan(pi/4 + phi/2).
		/// </summary>
		double ssfn_(double phit, double sinphi, double eccen, ref int pj_Error)
		{
			sinphi *= eccen;
			return (MyMath.Tan(.5 * (DataConst.HALFPI + phit), ref pj_Error) *
				MyMath.Pow((1.0 - sinphi) / (1.0 + sinphi), .5 * eccen, ref pj_Error));
		}


		/// <summary>
		/// Returns tan(pi/4 - phi/2) divided by the same e-factor. It is 0 at phi = pi/2 and gives
		/// the polar radius before scaling by akm1.
		/// </summary>
		double pj_tsfn(double phi, double sinphi, double e, ref int pj_Error)
		{
			sinphi *= e;
			return (MyMath.Tan(.5 * (DataConst.HALFPI - phi), ref pj_Error) / MyMath.Pow((1.0 - sinphi) / (1.0 + sinphi), .5 * e, ref pj_Error));
		}
	}
}
