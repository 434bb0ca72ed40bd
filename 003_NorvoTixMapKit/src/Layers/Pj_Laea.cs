/*
 * Projects longitude and latitude onto the plane and back with the Lambert azimuthal equal-area
 * formulas, for sphere or ellipsoid. Proj picks one of four aspects from lat_0. When es is nonzero
 * it fills qp, apa, rq, dd, xmf, ymf and the oblique sinb1 and cosb1; on the sphere it fills only
 * the oblique pair. Fwd and Inv branch on es to the ellipsoidal or spherical pair, and these
 * branch again on mode. The ellipsoidal pair passes latitude through pj_qsfn going out and through
 * pj_authlat with apa coming back.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Lambert azimuthal equal-area (sphere and ellipsoid), in polar, equatorial or oblique
	/// aspect by lat_0. Its authalic latitude helpers serve Pj_Cea and Pj_Leac too.
	/// </summary>
	class Pj_Laea : ProjType
	{
		private const int N_POLE = 0;
		private const int S_POLE = 1;
		private const int EQUIT = 2;
		private const int OBLIQ = 3;

		// Series for the authalic latitude, in powers of es.
		private const double P00 = 0.33333333333333333333;
		private const double P01 = 0.17222222222222222222;
		private const double P02 = 0.10257936507936507936;
		private const double P10 = 0.06388888888888888888;
		private const double P11 = 0.06640211640211640211;
		private const double P20 = 0.01641501294219154443;

		private double sinb1;
		private double cosb1;
		private double xmf;
		private double ymf;
		private double qp;
		private double dd;
		private double rq;
		private double[] apa;
		/// <summary>
		/// One of N_POLE, S_POLE, EQUIT or OBLIQ, chosen once by Proj and read by all four
		/// projection methods.
		/// </summary>
		private int mode;

		internal Pj_Laea(string id, string desc)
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
			// The parameter hides the field of the same name, so a null argument gets a new
			// PJconsts rather than the one the constructor built.
			if (pjConsts == null) {
				pjConsts = new PJconsts();
			}
			double t = MyMath.Abs(pjConsts.phi0, ref pj_Error);

			// Within EPS10 of 90 degrees is polar, and the sign of lat_0 picks the pole. Within
			// EPS10 of 0 is equatorial. Anything else, such as lat_0 = 0.8, is oblique.
			if (MyMath.Abs(t - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10)
				mode = pjConsts.phi0 < 0.0 ? S_POLE : N_POLE;
			else if (t < DataConst.EPS10)
				mode = EQUIT;
			else
				mode = OBLIQ;
			if (0 != pjConsts.es) {
				double sinphi;

				// qp is q at the pole (sinphi = 1), so q / qp in e_forward is the sine of the
				// authalic latitude.
				qp = pj_qsfn(1.0, pjConsts.e, pjConsts.one_es, ref pj_Error);
				apa = pj_authset(pjConsts.es);
				switch (mode) {
					case N_POLE:
					case S_POLE:
						dd = 1.0;
						break;
					case EQUIT:
						dd = 1.0 / (rq = MyMath.Sqrt(0.5 * qp, ref pj_Error));
						xmf = 1.0;
						ymf = 0.5 * qp;
						break;
					case OBLIQ:
						rq = MyMath.Sqrt(0.5 * qp, ref pj_Error);
						sinphi = MyMath.Sin(pjConsts.phi0, ref pj_Error);
						sinb1 = pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es, ref pj_Error) / qp;
						cosb1 = MyMath.Sqrt(1.0 - sinb1 * sinb1, ref pj_Error);
						dd = MyMath.Cos(pjConsts.phi0, ref pj_Error) / (MyMath.Sqrt(1.0 - pjConsts.es * sinphi * sinphi, ref pj_Error) * rq * cosb1);
						// This sets xmf = rq * dd and ymf = rq / dd, with xmf carrying rq between
						// the two statements.
						ymf = (xmf = rq) / dd;
						xmf *= dd;
						break;
				}
			} else {
				// On the sphere only the oblique aspect needs constants, the sine and cosine of
				// lat_0; qp, dd and apa keep their defaults.
				if (mode == OBLIQ) {
					sinb1 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
					cosb1 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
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
			double coslam, sinlam, sinphi, q, sinb = 0.0, cosb = 0.0, b = 0.0, cosb2;

			coslam = MyMath.Cos(lp.lam, ref pj_Error);
			sinlam = MyMath.Sin(lp.lam, ref pj_Error);
			sinphi = MyMath.Sin(lp.phi, ref pj_Error);
			q = pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es, ref pj_Error);
			// sinb and cosb are the sine and cosine of the authalic latitude.
			if (mode == OBLIQ || mode == EQUIT) {
				sinb = q / qp;
				cosb2 = 1.0 - sinb * sinb;
				// Rounding can push sinb just past 1, and this guard keeps the square root from a
				// negative argument.
				cosb = cosb2 > 0 ? MyMath.Sqrt(cosb2, ref pj_Error) : 0;
			}
			switch (mode) {
				case OBLIQ:
					b = 1.0 + sinb1 * sinb + cosb1 * cosb * coslam;
					break;
				case EQUIT:
					b = 1.0 + cosb * coslam;
					break;
				case N_POLE:
					b = DataConst.HALFPI + lp.phi;
					// For the polar aspects q becomes qp minus or plus q, the squared distance
					// from the centre pole. At the centre pole it is 0, which gives the origin
					// below.
					q = qp - q;
					break;
				case S_POLE:
					b = lp.phi - DataConst.HALFPI;
					q = qp + q;
					break;
			}
			// b vanishes at the antipode of the centre, which has no single image.
			if (MyMath.Abs(b, ref pj_Error) < DataConst.EPS10) {
				pj_Error = -20;
				return xy;
			}
			switch (mode) {
				case OBLIQ:
					b = MyMath.Sqrt(2.0 / b, ref pj_Error);
					xy.y = ymf * b * (cosb1 * sinb - sinb1 * cosb * coslam);
					xy.x = xmf * b * cosb * sinlam;
					break;
				case EQUIT:
					b = MyMath.Sqrt(2.0 / (1.0 + cosb * coslam), ref pj_Error);
					xy.y = b * sinb * ymf;
					xy.x = xmf * b * cosb * sinlam;
					break;
				case N_POLE:
				case S_POLE:
					if (q >= 1e-15) {
						b = MyMath.Sqrt(q, ref pj_Error);
						xy.x = b * sinlam;
						// Points at longitude 0 fall on negative y in the north aspect and on
						// positive y in the south aspect.
						xy.y = coslam * (mode == S_POLE ? b : -b);
					} else
						xy.x = xy.y = 0.0;
					break;
			}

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
				case EQUIT:
				case OBLIQ:
					if (mode == EQUIT)
						xy.y = 1.0 + cosphi * coslam;
					else
						xy.y = 1.0 + sinb1 * sinphi + cosb1 * cosphi * coslam;
					if (xy.y <= DataConst.EPS10) {
						pj_Error = -20;
						return xy;
					}
					xy.y = MyMath.Sqrt(2.0 / xy.y, ref pj_Error);
					xy.x = xy.y * cosphi * MyMath.Sin(lp.lam, ref pj_Error);
					xy.y *= mode == EQUIT ? sinphi : cosb1 * sinphi - sinb1 * cosphi * coslam;
					break;
				case N_POLE:
				case S_POLE:
					if (mode == N_POLE)
						coslam = -coslam;
					// phi = -phi0 is the opposite pole, which has no single image.
					if (MyMath.Abs(lp.phi + pjConsts.phi0, ref pj_Error) < DataConst.EPS10) {
						pj_Error = -20;
						return xy;
					}
					xy.y = DataConst.FORTPI - lp.phi * 0.5;
					xy.y = 2.0 * (mode == S_POLE ? MyMath.Cos(xy.y, ref pj_Error) : MyMath.Sin(xy.y, ref pj_Error));
					xy.x = xy.y * MyMath.Sin(lp.lam, ref pj_Error);
					xy.y *= coslam;
					break;
			}

			return xy;
		}


		LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double cCe, sCe, q, rho, ab = 0.0;

			switch (mode) {
				case EQUIT:
				case OBLIQ:
					xy.x /= dd;
					xy.y *= dd;
					rho = MyMath.Hypot(xy.x, xy.y);
					// A point within EPS10 of the origin is the centre itself.
					if (rho < DataConst.EPS10) {
						lp.lam = 0.0;
						lp.phi = pjConsts.phi0;
						return lp;
					}
					// rho / (2 rq) is the sine of half the angular distance from the centre. cCe
					// and sCe then hold the cosine and sine of that full distance.
					sCe = 2.0 * MyMath.Asin(0.5 * rho / rq, ref pj_Error);
					cCe = MyMath.Cos(sCe, ref pj_Error);
					sCe = MyMath.Sin(sCe, ref pj_Error);
					xy.x *= sCe;
					if (mode == OBLIQ) {
						ab = cCe * sinb1 + xy.y * sCe * cosb1 / rho;
						xy.y = rho * cosb1 * cCe - xy.y * sinb1 * sCe;
					} else {
						ab = xy.y * sCe / rho;
						xy.y = rho * cCe;
					}
					break;
				case N_POLE:
				case S_POLE:
					if (mode == N_POLE)
						xy.y = -xy.y;
					q = xy.x * xy.x + xy.y * xy.y;
					if (q == 0.0) {
						lp.lam = 0.0;
						lp.phi = pjConsts.phi0;
						return lp;
					}
					// ab is the sine of the authalic latitude, mirrored for the south pole. For
					// example, q = qp gives ab = 0, the equator, just as e_forward maps phi = 0 to
					// radius sqrt(qp).
					ab = 1.0 - q / qp;
					if (mode == S_POLE)
						ab = -ab;
					break;
			}
			lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error);
			lp.phi = pj_authlat(MyMath.Asin(ab, ref pj_Error), apa, ref pj_Error);

			return lp;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double cosz = 0.0, rh, sinz = 0.0;

			rh = MyMath.Hypot(xy.x, xy.y);
			// Half the radius is the sine of half the angular distance from the centre. Beyond
			// radius 2, the antipode, there is no point.
			if ((lp.phi = rh * 0.5) > 1.0) {
				pj_Error = -20;
				return lp;
			}
			lp.phi = 2.0 * MyMath.Asin(lp.phi, ref pj_Error);
			if (mode == OBLIQ || mode == EQUIT) {
				sinz = MyMath.Sin(lp.phi, ref pj_Error);
				cosz = MyMath.Cos(lp.phi, ref pj_Error);
			}
			switch (mode) {
				case EQUIT:
					lp.phi = MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10 ? 0.0 : MyMath.Asin(xy.y * sinz / rh, ref pj_Error);
					xy.x *= sinz;
					xy.y = cosz * rh;
					break;
				case OBLIQ:
					lp.phi = MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10 ? pjConsts.phi0 :
						MyMath.Asin(cosz * sinb1 + xy.y * sinz * cosb1 / rh, ref pj_Error);
					xy.x *= sinz * cosb1;
					xy.y = (cosz - MyMath.Sin(lp.phi, ref pj_Error) * sinb1) * rh;
					break;
				case N_POLE:
					xy.y = -xy.y;
					// phi held the angular distance from the pole. For example, rh = 2 gives
					// distance pi, and in the north aspect phi = -pi/2.
					lp.phi = DataConst.HALFPI - lp.phi;
					break;
				case S_POLE:
					lp.phi -= DataConst.HALFPI;
					break;
			}
			lp.lam = (xy.y == 0.0 && (mode == EQUIT || mode == OBLIQ)) ? 0.0 : MyMath.Atan2(xy.x, xy.y, ref pj_Error);

			return lp;
		}


		internal static double pj_qsfn(double sinphi, double e, double one_es, ref int pj_Error)
		{
			// Below EPSILON the formula falls back to the sphere, q = 2 sin phi, so sinphi = 1
			// gives qp = 2.
			if (e >= DataConst.EPSILON) {
				double con = e * sinphi;
				return (one_es * (sinphi / (1.0 - con * con) - (0.5 / e) * MyMath.Log((1.0 - con) / (1.0 + con), ref pj_Error)));
			}
			return (sinphi + sinphi);
		}


		/// <summary>
		/// Builds the three coefficients for pj_authlat. APA[0] takes es, es^2 and es^3 terms,
		/// APA[1] takes es^2 and es^3 terms, and APA[2] takes an es^3 term only; es = 0 gives all
		/// zeros.
		/// </summary>
		internal static double[] pj_authset(double es)
		{
			double t;
			double[] APA = new double[3];

			APA[0] = es * P00;
			t = es * es;
			APA[0] += t * P01;
			APA[1] = t * P10;
			t *= es;
			APA[0] += t * P02;
			APA[1] += t * P11;
			APA[2] = t * P20;
			return APA;
		}


		/// <summary>
		/// Adds sine terms in 2, 4 and 6 times beta to the authalic latitude beta. With all three
		/// coefficients zero it returns beta unchanged.
		/// </summary>
		internal static double pj_authlat(double beta, double[] APA, ref int pj_Error)
		{
			double t = beta + beta;
			return (beta + APA[0] * MyMath.Sin(t, ref pj_Error) + APA[1] * MyMath.Sin(t + t, ref pj_Error) + APA[2] * MyMath.Sin(t + t + t, ref pj_Error));
		}
	}
}
