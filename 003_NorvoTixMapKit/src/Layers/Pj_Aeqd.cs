/*
 * Maps geographic coordinates to the plane and back so that distance and direction from the centre
 * phi0 are kept, choosing a spherical, ellipsoidal or Guam formula. Proj must run first. It sorts
 * the centre into one of four modes and stores sines, meridian-distance coefficients and the arcs
 * M1 or Mp in instance fields, which Fwd and Inv then read, so one instance holds one setup. Fwd
 * and Inv pick the matching private routine from es and guam. Off the poles the ellipsoidal pair
 * passes the work to geod_inverse and geod_direct, which solve the geodesic iteratively.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Azimuthal Equidistant, spherical and ellipsoidal (guam selects the Guam local form). Off the
	/// poles the ellipsoidal form measures geodesics with Vincenty's formulae.
	/// </summary>
	class Pj_Aeqd : ProjType
	{
		/// <summary>
		/// Bound on |cos c| - 1 in s_forward below which a point is treated as the centre or as its
		/// antipode.
		/// </summary>
		const double TOL = 1e-14;
		/// <summary>
		/// Convergence bound, in radians, on the change of lambda or sigma between passes of the
		/// two Vincenty loops.
		/// </summary>
		const double VTOL = 1e-13;
		/// <summary>
		/// Pass limit for both Vincenty loops. At this limit geod_inverse reports failure, while
		/// geod_direct keeps its last value.
		/// </summary>
		const int VITER = 200;

		double sinph0;
		double cosph0;
		/// <summary>
		/// Series coefficients from pj_enfn that every pj_mlfn and pj_inv_mlfn call needs; they are
		/// filled only when es is nonzero.
		/// </summary>
		double[] en;
		/// <summary>
		/// Meridian distance of phi0, which is where y starts in the Guam form.
		/// </summary>
		double M1;
		/// <summary>
		/// Meridian distance from the equator to the pole at the centre, so a point's arc from that
		/// pole is |Mp - M(phi)|.
		/// </summary>
		double Mp;
		int mode;
		/// <summary>
		/// A nonzero value selects the Guam formulas; it is read only on the ellipsoid.
		/// </summary>
		int guam;

		internal Pj_Aeqd(string id, string desc)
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
			// mode 0 is the north pole, 1 the south pole, 2 the equator and 3 oblique.
			if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10) {
				// The pole test allows EPS10 of slack, so a phi0 that close to ±pi/2 counts as a
				// pole, and sinph0 and cosph0 are set to exact ±1 and 0 rather than computed.
				mode = pjConsts.phi0 < 0.0 ? 1 : 0;
				sinph0 = pjConsts.phi0 < 0.0 ? -1.0 : 1.0;
				cosph0 = 0.0;
			} else if (MyMath.Abs(pjConsts.phi0, ref pj_Error) < DataConst.EPS10) {
				mode = 2;
				sinph0 = 0.0;
				cosph0 = 1.0;
			} else {
				mode = 3;
				sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
				cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
			}
			// On a sphere none of this runs, so en, M1 and Mp keep their old values; only the
			// ellipsoidal routines read them.
			if (0 != pjConsts.es) {
				en = ComFunc.pj_enfn(pjConsts.es);
				if ((guam = ComFunc.GetParam(pjConsts.paras, "bguam", ref pj_Error).i) != 0) {
					M1 = ComFunc.pj_mlfn(pjConsts.phi0, sinph0, cosph0, en);
				} else if (mode == 0) {
					// For a north-pole centre Mp is the arc up to +pi/2. The south-pole case uses
					// -pi/2 and so gives a negative Mp, whose sign is absorbed by Abs in e_forward
					// and by Mp + c in e_inverse.
					Mp = ComFunc.pj_mlfn(DataConst.HALFPI, 1.0, 0.0, en);
				} else if (mode == 1) {
					Mp = ComFunc.pj_mlfn(-DataConst.HALFPI, -1.0, 0.0, en);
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
				return guam != 0 ? e_guam_inv(xy, pjConsts, ref pj_Error) : e_inverse(xy, pjConsts, ref pj_Error);
			return s_inverse(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			if (0 != pjConsts.es)
				return guam != 0 ? e_guam_fwd(lp, pjConsts, ref pj_Error) : e_forward(lp, pjConsts, ref pj_Error);
			return s_forward(lp, pjConsts, ref pj_Error);
		}


		XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double coslam, cosphi, sinphi, rho, s12 = 0.0, azi1 = 0.0;

			coslam = MyMath.Cos(lp.lam, ref pj_Error);
			cosphi = MyMath.Cos(lp.phi, ref pj_Error);
			sinphi = MyMath.Sin(lp.phi, ref pj_Error);
			switch (mode) {
			case 0:
			case 1:
				// From a pole the distance is the meridian arc and the azimuth the longitude.
				rho = MyMath.Abs(Mp - ComFunc.pj_mlfn(lp.phi, sinphi, cosphi, en), ref pj_Error);
				// Example for a north-pole centre: lam = pi/2 gives x = rho and y = 0, while lam =
				// 0 puts the point straight below the pole at y = -rho.
				xy.x = rho * MyMath.Sin(lp.lam, ref pj_Error);
				xy.y = rho * (mode == 0 ? -coslam : coslam);
				break;
			default:
				// The centre itself maps to the origin without calling geod_inverse.
				if (MyMath.Abs(lp.lam, ref pj_Error) < DataConst.EPS10 && MyMath.Abs(lp.phi - pjConsts.phi0, ref pj_Error) < DataConst.EPS10) {
					xy.x = xy.y = 0.0;
					break;
				}
				// The start point passed is (phi0, 0), so lp.lam is a longitude measured from the
				// centre's meridian. s12 comes back in units of the major axis, and azi1 is
				// measured from north toward east, which gives x = s12 sin azi1 and y = s12 cos
				// azi1.
				if (!geod_inverse(pjConsts.phi0, lp.phi, lp.lam, pjConsts.es, ref s12, ref azi1, ref pj_Error)) {
					// When the loop does not converge, the zero xy is returned with error -20.
					pj_Error = -20;
					return xy;
				}
				xy.x = s12 * MyMath.Sin(azi1, ref pj_Error);
				xy.y = s12 * MyMath.Cos(azi1, ref pj_Error);
				break;
			}

			return xy;
		}


		XY e_guam_fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double cosphi, sinphi, t;

			cosphi = MyMath.Cos(lp.phi, ref pj_Error);
			sinphi = MyMath.Sin(lp.phi, ref pj_Error);
			// t is 1 / sqrt(1 - es sin²phi), the prime-vertical radius for a unit major axis.
			t = 1.0 / MyMath.Sqrt(1.0 - pjConsts.es * sinphi * sinphi, ref pj_Error);
			xy.x = lp.lam * cosphi * t;
			// y is the meridian distance from phi0 plus a second-order term in lam.
			xy.y = ComFunc.pj_mlfn(lp.phi, sinphi, cosphi, en) - M1 + .5 * lp.lam * lp.lam * cosphi * sinphi * t;

			return xy;
		}


		XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double coslam, cosphi, sinphi;

			sinphi = MyMath.Sin(lp.phi, ref pj_Error);
			cosphi = MyMath.Cos(lp.phi, ref pj_Error);
			coslam = MyMath.Cos(lp.lam, ref pj_Error);
			switch (mode) {
			case 2:
			case 3:
				// xy.y first holds the cosine of the distance from the centre.
				xy.y = mode == 2 ? cosphi * coslam : sinph0 * sinphi + cosph0 * cosphi * coslam;
				// This test catches both the centre (cos c ≈ 1) and the antipode (cos c ≈ -1)
				// before Acos, where c / sin c would divide by zero.
				if (MyMath.Abs(MyMath.Abs(xy.y, ref pj_Error) - 1.0, ref pj_Error) < TOL) {
					// The antipode has no single image.
					if (xy.y < 0.0) {
						pj_Error = -20;
						return xy;
					}
					xy.x = xy.y = 0.0;
				} else {
					xy.y = MyMath.Acos(xy.y, ref pj_Error);
					// Example in equatorial mode: phi = 0 and lam = pi/2 give cos c = 0, c = pi/2
					// and c / sin c = pi/2, so x = pi/2 and y = 0, a quarter circle east on a unit
					// sphere.
					xy.y /= MyMath.Sin(xy.y, ref pj_Error);
					xy.x = xy.y * cosphi * MyMath.Sin(lp.lam, ref pj_Error);
					xy.y *= (mode == 2) ? sinphi : cosph0 * sinphi - sinph0 * cosphi * coslam;
				}
				break;
			case 0:
			case 1:
				if (mode == 0) {
					// The north-pole case is folded onto the south-pole one by negating phi and
					// cos lam. After that, pi/2 + phi is the angular distance from the centre
					// pole, and phi = pi/2 is the opposite pole, which is refused.
					lp.phi = -lp.phi;
					coslam = -coslam;
				}
				if (MyMath.Abs(lp.phi - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10) {
					pj_Error = -20;
					return xy;
				}
				xy.x = (xy.y = (DataConst.HALFPI + lp.phi)) * MyMath.Sin(lp.lam, ref pj_Error);
				xy.y *= coslam;
				break;
			}

			return xy;
		}


		LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double c;

			// A radius below EPS10 is the centre, returned as (phi0, 0) because its azimuth is
			// undefined.
			if ((c = MyMath.Hypot(xy.x, xy.y)) < DataConst.EPS10) {
				lp.phi = pjConsts.phi0;
				lp.lam = 0.0;
				return lp;
			}
			if (mode > 1) {
				// Off the poles the map radius is the geodesic length and atan2(x, y) is the
				// azimuth from north, so geod_direct walks that distance from (phi0, 0).
				geod_direct(pjConsts.phi0, MyMath.Atan2(xy.x, xy.y, ref pj_Error), c, pjConsts.es, ref lp.phi, ref lp.lam, ref pj_Error);
			} else {
				// At a pole the radius is a meridian arc: Mp - c from the north pole and Mp + c
				// from the south, where Mp is negative. pj_inv_mlfn turns that arc back into a
				// latitude.
				lp.phi = ComFunc.pj_inv_mlfn(mode == 0 ? Mp - c : Mp + c, pjConsts.es, en, ref pj_Error);
				lp.lam = MyMath.Atan2(xy.x, mode == 0 ? -xy.y : xy.y, ref pj_Error);
			}

			return lp;
		}


		LP e_guam_inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double x2, t = 0.0;
			int i;

			// Three fixed passes refine phi, starting from phi0, with no convergence test. t keeps
			// its value from the last pass and is used for the longitude.
			x2 = 0.5 * xy.x * xy.x;
			lp.phi = pjConsts.phi0;
			for (i = 0; i < 3; ++i) {
				t = pjConsts.e * MyMath.Sin(lp.phi, ref pj_Error);
				t = MyMath.Sqrt(1.0 - t * t, ref pj_Error);
				lp.phi = ComFunc.pj_inv_mlfn(M1 + xy.y - x2 * MyMath.Tan(lp.phi, ref pj_Error) * t, pjConsts.es, en, ref pj_Error);
			}
			lp.lam = xy.x * t / MyMath.Cos(lp.phi, ref pj_Error);

			return lp;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double cosc, c_rh, sinc;

			// A radius up to EPS10 past pi is clamped to pi, the antipode. A larger radius lies
			// outside the map and is refused with -20.
			if ((c_rh = MyMath.Hypot(xy.x, xy.y)) > DataConst.PI) {
				if (c_rh - DataConst.EPS10 > DataConst.PI) {
					pj_Error = -20;
					return lp;
				}
				c_rh = DataConst.PI;
			} else if (c_rh < DataConst.EPS10) {
				lp.phi = pjConsts.phi0;
				lp.lam = 0.0;
				return lp;
			}
			if (mode > 1) {
				sinc = MyMath.Sin(c_rh, ref pj_Error);
				cosc = MyMath.Cos(c_rh, ref pj_Error);
				if (mode == 2) {
					// This is the oblique formula with sinph0 = 0 and cosph0 = 1. xy is
					// overwritten with the two longitude terms, which atan2 then combines.
					lp.phi = ComFunc.aasin(xy.y * sinc / c_rh, ref pj_Error);
					xy.x *= sinc;
					xy.y = cosc * c_rh;
				} else {
					lp.phi = ComFunc.aasin(cosc * sinph0 + xy.y * sinc * cosph0 / c_rh, ref pj_Error);
					xy.y = (cosc - sinph0 * MyMath.Sin(lp.phi, ref pj_Error)) * c_rh;
					xy.x *= sinc * cosph0;
				}
				// A zero second term gives longitude 0 instead of calling atan2.
				lp.lam = xy.y == 0.0 ? 0.0 : MyMath.Atan2(xy.x, xy.y, ref pj_Error);
			} else if (mode == 0) {
				// At a pole the inverse is direct, because the radius is the angular distance from
				// that pole.
				lp.phi = DataConst.HALFPI - c_rh;
				lp.lam = MyMath.Atan2(xy.x, -xy.y, ref pj_Error);
			} else {
				lp.phi = c_rh - DataConst.HALFPI;
				lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error);
			}

			return lp;
		}


		/// <summary>
		/// Vincenty's inverse problem on the ellipsoid of unit major axis: the distance s12 and
		/// the start azimuth azi1 from (phi1, 0) to (phi2, lam). False when it does not converge
		/// (nearly antipodal points).
		/// </summary>
		bool geod_inverse(double phi1, double phi2, double lam, double es, ref double s12, ref double azi1, ref int pj_Error)
		{
			double f, b, U1, U2, sinU1, cosU1, sinU2, cosU2, L, lambda, lambdaP;
			double sinLambda, cosLambda, sinSigma = 0.0, cosSigma = 0.0, sigma = 0.0, sinAlpha, cos2Alpha = 0.0, cos2SigmaM = 0.0, Cv;
			double u2, A, B, deltaSigma;
			int i;

			// b is the semi-minor axis for a major axis of 1 and f is the flattening. U1 and U2
			// are the reduced latitudes.
			b = MyMath.Sqrt(1.0 - es, ref pj_Error);
			f = 1.0 - b;
			U1 = MyMath.Atan(b * MyMath.Tan(phi1, ref pj_Error), ref pj_Error);
			U2 = MyMath.Atan(b * MyMath.Tan(phi2, ref pj_Error), ref pj_Error);
			sinU1 = MyMath.Sin(U1, ref pj_Error);
			cosU1 = MyMath.Cos(U1, ref pj_Error);
			sinU2 = MyMath.Sin(U2, ref pj_Error);
			cosU2 = MyMath.Cos(U2, ref pj_Error);
			// lambda, the longitude difference on the auxiliary sphere, starts at L and is refined
			// until it moves by less than VTOL.
			L = lambda = lam;
			for (i = VITER; i > 0; --i) {
				sinLambda = MyMath.Sin(lambda, ref pj_Error);
				cosLambda = MyMath.Cos(lambda, ref pj_Error);
				sinSigma = MyMath.Hypot(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda);
				// Zero distance and azimuth are returned at once, which also avoids dividing by
				// sinSigma on the next line.
				if (sinSigma == 0.0) {
					s12 = azi1 = 0.0;
					return true;
				}
				cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
				sigma = MyMath.Atan2(sinSigma, cosSigma, ref pj_Error);
				sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
				cos2Alpha = 1.0 - sinAlpha * sinAlpha;
				// On an equatorial line cos2Alpha is 0, so cos2SigmaM is set to 0 instead of
				// dividing.
				cos2SigmaM = cos2Alpha != 0.0 ? cosSigma - 2.0 * sinU1 * sinU2 / cos2Alpha : 0.0;
				Cv = f / 16.0 * cos2Alpha * (4.0 + f * (4.0 - 3.0 * cos2Alpha));
				lambdaP = lambda;
				lambda = L + (1.0 - Cv) * f * sinAlpha * (sigma + Cv * sinSigma * (cos2SigmaM + Cv * cosSigma * (-1.0 + 2.0 * cos2SigmaM * cos2SigmaM)));
				if (MyMath.Abs(lambda - lambdaP, ref pj_Error) < VTOL)
					break;
			}
			// i reaches 0 only when all VITER passes ran without the break.
			if (i == 0)
				return false;
			// A and B are series in u2 that turn the auxiliary arc sigma into the ellipsoid
			// distance s12 = b A (sigma - deltaSigma).
			u2 = cos2Alpha * es / (1.0 - es);
			A = 1.0 + u2 / 16384.0 * (4096.0 + u2 * (-768.0 + u2 * (320.0 - 175.0 * u2)));
			B = u2 / 1024.0 * (256.0 + u2 * (-128.0 + u2 * (74.0 - 47.0 * u2)));
			deltaSigma = B * sinSigma * (cos2SigmaM + B / 4.0 * (cosSigma * (-1.0 + 2.0 * cos2SigmaM * cos2SigmaM) -
				B / 6.0 * cos2SigmaM * (-3.0 + 4.0 * sinSigma * sinSigma) * (-3.0 + 4.0 * cos2SigmaM * cos2SigmaM)));
			s12 = b * A * (sigma - deltaSigma);
			sinLambda = MyMath.Sin(lambda, ref pj_Error);
			cosLambda = MyMath.Cos(lambda, ref pj_Error);
			azi1 = MyMath.Atan2(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda, ref pj_Error);
			return true;
		}


		/// <summary>
		/// Vincenty's direct problem on the ellipsoid of unit major axis: the point reached from
		/// (phi1, 0) along azimuth azi1 after distance s12.
		/// </summary>
		void geod_direct(double phi1, double azi1, double s12, double es, ref double phi2, ref double lam, ref int pj_Error)
		{
			double f, b, U1, sinU1, cosU1, sinAlpha1, cosAlpha1, sigma1, sinAlpha, cos2Alpha, u2, A, B;
			double sigma, sigmaP, sinSigma = 0.0, cosSigma = 0.0, cos2SigmaM = 0.0, deltaSigma, tmp, lambda, Cv;
			int i;

			b = MyMath.Sqrt(1.0 - es, ref pj_Error);
			f = 1.0 - b;
			sinAlpha1 = MyMath.Sin(azi1, ref pj_Error);
			cosAlpha1 = MyMath.Cos(azi1, ref pj_Error);
			U1 = MyMath.Atan(b * MyMath.Tan(phi1, ref pj_Error), ref pj_Error);
			sinU1 = MyMath.Sin(U1, ref pj_Error);
			cosU1 = MyMath.Cos(U1, ref pj_Error);
			// sigma1 is the arc on the auxiliary sphere from the equator to the start point along
			// azi1.
			sigma1 = MyMath.Atan2(sinU1 / cosU1, cosAlpha1, ref pj_Error);
			sinAlpha = cosU1 * sinAlpha1;
			cos2Alpha = 1.0 - sinAlpha * sinAlpha;
			u2 = cos2Alpha * es / (1.0 - es);
			A = 1.0 + u2 / 16384.0 * (4096.0 + u2 * (-768.0 + u2 * (320.0 - 175.0 * u2)));
			B = u2 / 1024.0 * (256.0 + u2 * (-128.0 + u2 * (74.0 - 47.0 * u2)));
			// The first guess of sigma ignores deltaSigma. The loop adds that correction until it
			// settles; there is no failure flag, so after VITER passes the last value is used.
			sigma = s12 / (b * A);
			for (i = VITER; i > 0; --i) {
				cos2SigmaM = MyMath.Cos(2.0 * sigma1 + sigma, ref pj_Error);
				sinSigma = MyMath.Sin(sigma, ref pj_Error);
				cosSigma = MyMath.Cos(sigma, ref pj_Error);
				deltaSigma = B * sinSigma * (cos2SigmaM + B / 4.0 * (cosSigma * (-1.0 + 2.0 * cos2SigmaM * cos2SigmaM) -
					B / 6.0 * cos2SigmaM * (-3.0 + 4.0 * sinSigma * sinSigma) * (-3.0 + 4.0 * cos2SigmaM * cos2SigmaM)));
				sigmaP = sigma;
				sigma = s12 / (b * A) + deltaSigma;
				if (MyMath.Abs(sigma - sigmaP, ref pj_Error) < VTOL)
					break;
			}
			sinSigma = MyMath.Sin(sigma, ref pj_Error);
			cosSigma = MyMath.Cos(sigma, ref pj_Error);
			cos2SigmaM = MyMath.Cos(2.0 * sigma1 + sigma, ref pj_Error);
			tmp = sinU1 * sinSigma - cosU1 * cosSigma * cosAlpha1;
			phi2 = MyMath.Atan2(sinU1 * cosSigma + cosU1 * sinSigma * cosAlpha1, b * MyMath.Hypot(sinAlpha, tmp), ref pj_Error);
			lambda = MyMath.Atan2(sinSigma * sinAlpha1, cosU1 * cosSigma - sinU1 * sinSigma * cosAlpha1, ref pj_Error);
			Cv = f / 16.0 * cos2Alpha * (4.0 + f * (4.0 - 3.0 * cos2Alpha));
			// lambda on the auxiliary sphere is converted back to the ellipsoidal longitude
			// difference, reversing the correction in geod_inverse. The result is measured from
			// the start meridian.
			lam = lambda - (1.0 - Cv) * f * sinAlpha * (sigma + Cv * sinSigma * (cos2SigmaM + Cv * cosSigma * (-1.0 + 2.0 * cos2SigmaM * cos2SigmaM)));
		}
	}
}
