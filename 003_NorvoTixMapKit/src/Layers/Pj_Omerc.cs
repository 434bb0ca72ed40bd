/*
 * Converts between ellipsoidal latitude and longitude and the Hotine oblique Mercator. Proj sets
 * the conformal-sphere constants B, A and E at lat_0, the central line's azimuth gamma0 on that
 * sphere, the grid rotation gamma, lam0, the offset u_0 and the v values at the poles. All of
 * these are stored in fields that Fwd and Inv read. Fwd takes the latitude through tsfn onto the
 * conformal sphere, forms (u, v) on the oblique cylinder and, unless no_rot is set, shifts by u_0
 * and rotates by gamma. Inv reverses this and recovers latitude with the pj_phi2 iteration.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Oblique Mercator, Hotine form (ellipsoid). The central line is given by lonc with alpha
	/// and/or gamma, or by two points lat_1/lon_1 and lat_2/lon_2; no_rot keeps the unrotated
	/// (u, v) axes and no_off (or no_uoff) puts the origin at the natural origin.
	/// </summary>
	class Pj_Omerc : ProjType
	{
		/// <summary>
		/// TOL bounds the parameter checks and the cos(B lam) test in Fwd; EPS bounds the pole
		/// tests.
		/// </summary>
		private const double TOL = 1.0e-7;
		private const double EPS = 1.0e-10;

		private double A, B, E, ArB, BrA, rB;
		private double singam, cosgam, sinrot, cosrot;
		private double v_pole_n, v_pole_s, u_0;
		private bool no_rot;

		internal Pj_Omerc(string id, string desc)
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
			double con, com, cosph0, D, F, H, L, sinph0, p, J, gamma = 0, gamma0, lamc = 0, lam1 = 0, lam2 = 0, phi1 = 0, phi2 = 0, alpha_c = 0;
			bool alp, gam, no_off = false;

			no_rot = ComFunc.GetParam(pjConsts.paras, "bno_rot", ref pj_Error).i != 0;
			if (alp = ComFunc.GetParam(pjConsts.paras, "talpha", ref pj_Error).t)
				alpha_c = ComFunc.GetParam(pjConsts.paras, "ralpha", ref pj_Error).f;
			if (gam = ComFunc.GetParam(pjConsts.paras, "tgamma", ref pj_Error).t)
				gamma = ComFunc.GetParam(pjConsts.paras, "rgamma", ref pj_Error).f;
			// Any alpha or gamma selects the lonc form, which is the only case that reads no_off;
			// otherwise the central line comes from two points.
			if (alp || gam) {
				lamc = ComFunc.GetParam(pjConsts.paras, "rlonc", ref pj_Error).f;
				no_off = ComFunc.GetParam(pjConsts.paras, "tno_off", ref pj_Error).t || ComFunc.GetParam(pjConsts.paras, "tno_uoff", ref pj_Error).t;
			} else {
				lam1 = ComFunc.GetParam(pjConsts.paras, "rlon_1", ref pj_Error).f;
				phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
				lam2 = ComFunc.GetParam(pjConsts.paras, "rlon_2", ref pj_Error).f;
				phi2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
				// The two-point form is refused with -33 when the latitudes are equal, lat_1 is at
				// the equator or a pole, or lat_0 or lat_2 is at a pole.
				if (MyMath.Abs(phi1 - phi2, ref pj_Error) <= TOL ||
					(con = MyMath.Abs(phi1, ref pj_Error)) <= TOL ||
					MyMath.Abs(con - DataConst.HALFPI, ref pj_Error) <= TOL ||
					MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= TOL ||
					MyMath.Abs(MyMath.Abs(phi2, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= TOL) {
					pj_Error = -33;
					return null;
				}
			}
			com = MyMath.Sqrt(pjConsts.one_es, ref pj_Error);
			// B, A and E are the constants of the conformal sphere (the "aposphere") at lat_0.
			if (MyMath.Abs(pjConsts.phi0, ref pj_Error) > EPS) {
				sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
				cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
				// On a sphere (es = 0) this gives B = 1, A = k0, D = 1 / cos(lat_0) and F =
				// tan(lat_0).
				con = 1.0 - pjConsts.es * sinph0 * sinph0;
				B = cosph0 * cosph0;
				B = MyMath.Sqrt(1.0 + pjConsts.es * B * B / pjConsts.one_es, ref pj_Error);
				A = B * pjConsts.k0 * com / con;
				D = B * com / (cosph0 * MyMath.Sqrt(con, ref pj_Error));
				// Rounding can make D slightly below one; F is then held at zero instead of taking
				// the root of a negative number.
				if ((F = D * D - 1.0) <= 0.0)
					F = 0.0;
				else {
					F = MyMath.Sqrt(F, ref pj_Error);
					if (pjConsts.phi0 < 0.0)
						F = -F;
				}
				E = F += D;
				E *= MyMath.Pow(tsfn(pjConsts.phi0, sinph0, pjConsts.e, ref pj_Error), B, ref pj_Error);
			} else {
				B = 1.0 / com;
				A = pjConsts.k0;
				E = D = F = 1.0;
			}
			if (alp || gam) {
				if (alp) {
					// If only alpha is given, gamma equals it; if only gamma is given, alpha_c is
					// derived from it; if both are given, each keeps its given value.
					gamma0 = ComFunc.aasin(MyMath.Sin(alpha_c, ref pj_Error) / D, ref pj_Error);
					if (!gam)
						gamma = alpha_c;
				} else
					alpha_c = ComFunc.aasin(D * MyMath.Sin(gamma0 = gamma, ref pj_Error), ref pj_Error);
				if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= TOL) {
					pj_Error = -32;
					return null;
				}
				pjConsts.lam0 = lamc - ComFunc.aasin(0.5 * (F - 1.0 / F) * MyMath.Tan(gamma0, ref pj_Error), ref pj_Error) / B;
			} else {
				H = MyMath.Pow(tsfn(phi1, MyMath.Sin(phi1, ref pj_Error), pjConsts.e, ref pj_Error), B, ref pj_Error);
				L = MyMath.Pow(tsfn(phi2, MyMath.Sin(phi2, ref pj_Error), pjConsts.e, ref pj_Error), B, ref pj_Error);
				F = E / H;
				p = (L - H) / (L + H);
				J = E * E;
				J = (J - L * H) / (J + L * H);
				// lam2 is moved by a full turn so the two longitudes differ by at most pi: lam1 =
				// 170 and lam2 = -170 degrees give con = 340, so lam2 becomes 190 and the midpoint
				// 180.
				if ((con = lam1 - lam2) < -DataConst.PI)
					lam2 -= DataConst.TWOPI;
				else if (con > DataConst.PI)
					lam2 += DataConst.TWOPI;
				pjConsts.lam0 = ComFunc.Adjlon(0.5 * (lam1 + lam2) - MyMath.Atan(J * MyMath.Tan(0.5 * B * (lam1 - lam2), ref pj_Error) / p, ref pj_Error) / B, ref pj_Error);
				gamma0 = MyMath.Atan(2.0 * MyMath.Sin(B * ComFunc.Adjlon(lam1 - pjConsts.lam0, ref pj_Error), ref pj_Error) / (F - 1.0 / F), ref pj_Error);
				gamma = alpha_c = ComFunc.aasin(D * MyMath.Sin(gamma0, ref pj_Error), ref pj_Error);
			}
			singam = MyMath.Sin(gamma0, ref pj_Error);
			cosgam = MyMath.Cos(gamma0, ref pj_Error);
			sinrot = MyMath.Sin(gamma, ref pj_Error);
			cosrot = MyMath.Cos(gamma, ref pj_Error);
			BrA = 1.0 / (ArB = A * (rB = 1.0 / B));
			if (no_off)
				u_0 = 0;
			else {
				// u_0 is the u value of the projection centre, signed by lat_0; Fwd subtracts it
				// and Inv adds it back, while no_off sets it to zero to keep the natural origin.
				u_0 = MyMath.Abs(ArB * MyMath.Atan(MyMath.Sqrt(D * D - 1.0, ref pj_Error) / MyMath.Cos(alpha_c, ref pj_Error), ref pj_Error), ref pj_Error);
				if (pjConsts.phi0 < 0.0)
					u_0 = -u_0;
			}
			F = 0.5 * gamma0;
			// These are the v values at the north and south poles, used by Fwd when the latitude
			// is within EPS of 90 degrees either way.
			v_pole_n = ArB * MyMath.Log(MyMath.Tan(DataConst.FORTPI - F, ref pj_Error), ref pj_Error);
			v_pole_s = ArB * MyMath.Log(MyMath.Tan(DataConst.FORTPI + F, ref pj_Error), ref pj_Error);
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double u, v, Qp, Sp, Tp, Vp, Up;

			if (no_rot) {
				v = xy.y;
				u = xy.x;
			} else {
				v = xy.x * cosrot - xy.y * sinrot;
				u = xy.y * cosrot + xy.x * sinrot + u_0;
			}
			Qp = MyMath.Exp(-BrA * v, ref pj_Error);
			// Tp and Sp are the hyperbolic cosine and the negated hyperbolic sine of B v / A.
			Tp = 0.5 * (Qp + 1.0 / Qp);
			Sp = 0.5 * (Qp - 1.0 / Qp);
			Vp = MyMath.Sin(BrA * u, ref pj_Error);
			Up = (Vp * cosgam + Sp * singam) / Tp;
			if (MyMath.Abs(MyMath.Abs(Up, ref pj_Error) - 1.0, ref pj_Error) < EPS) {
				lp.lam = 0.0;
				lp.phi = Up < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
			} else {
				// Up is turned back into the tsfn value, and pj_phi2 iterates from it to geodetic
				// latitude; an infinite result gives error -20.
				lp.phi = E / MyMath.Sqrt((1.0 + Up) / (1.0 - Up), ref pj_Error);
				if ((lp.phi = pj_phi2(MyMath.Pow(lp.phi, 1.0 / B, ref pj_Error), pjConsts.e, ref pj_Error)) == Double.PositiveInfinity) {
					pj_Error = -20;
					return lp;
				}
				lp.lam = -rB * MyMath.Atan2((Sp * cosgam - Vp * singam), MyMath.Cos(BrA * u, ref pj_Error), ref pj_Error);
			}

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double S, T, U, V, W, temp, u, v;

			if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) > EPS) {
				W = E / MyMath.Pow(tsfn(lp.phi, MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, ref pj_Error), B, ref pj_Error);
				temp = 1.0 / W;
				S = 0.5 * (W - temp);
				// S and T are the hyperbolic sine and cosine of ln W.
				T = 0.5 * (W + temp);
				V = MyMath.Sin(B * lp.lam, ref pj_Error);
				U = (S * singam - V * cosgam) / T;
				// U = +-1 are the two poles of the oblique cylinder, at infinite v.
				if (MyMath.Abs(MyMath.Abs(U, ref pj_Error) - 1.0, ref pj_Error) < EPS) {
					pj_Error = -20;
					return xy;
				}
				v = 0.5 * ArB * MyMath.Log((1.0 - U) / (1.0 + U), ref pj_Error);
				temp = MyMath.Cos(B * lp.lam, ref pj_Error);
				// When cos(B lam) is within TOL of zero, u is taken as A lam instead of from
				// Atan2.
				if (MyMath.Abs(temp, ref pj_Error) < TOL)
					u = A * lp.lam;
				else
					u = ArB * MyMath.Atan2((S * cosgam + V * singam), temp, ref pj_Error);
			} else {
				v = lp.phi > 0 ? v_pole_n : v_pole_s;
				u = ArB * lp.phi;
			}
			if (no_rot) {
				xy.x = u;
				xy.y = v;
			} else {
				u -= u_0;
				xy.x = v * cosrot + u * sinrot;
				xy.y = u * cosrot - v * sinrot;
			}

			return xy;
		}


		/// <summary>
		/// Returns tan(pi/4 - phi/2) divided by ((1 - e sin phi) / (1 + e sin phi)) raised to e/2;
		/// the caller passes sin(phi) in. With e = 0 and phi = 0 the result is tan(pi/4) = 1.
		/// </summary>
		double tsfn(double phi, double sinphi, double e, ref int pj_Error)
		{
			sinphi *= e;
			return (MyMath.Tan(0.5 * (DataConst.HALFPI - phi), ref pj_Error) / MyMath.Pow((1.0 - sinphi) / (1.0 + sinphi), 0.5 * e, ref pj_Error));
		}


		/// <summary>
		/// Inverts tsfn by fixed-point iteration, starting from the spherical value. It returns as
		/// soon as a step is not above TOL, which also holds for a NaN step. After N_ITER steps it
		/// sets error -18 and returns the last estimate.
		/// </summary>
		double pj_phi2(double ts, double e, ref int pj_Error)
		{
			double eccnth, Phi, con, dphi;
			int i;

			eccnth = 0.5 * e;
			Phi = DataConst.HALFPI - 2.0 * MyMath.Atan(ts, ref pj_Error);
			i = DataConst.N_ITER;
			do {
				con = e * MyMath.Sin(Phi, ref pj_Error);
				dphi = DataConst.HALFPI - 2.0 * MyMath.Atan(ts * MyMath.Pow((1.0 - con) / (1.0 + con), eccnth, ref pj_Error), ref pj_Error) - Phi;
				Phi += dphi;
				if (!(MyMath.Abs(dphi, ref pj_Error) > DataConst.TOL))
					return (Phi);
			} while (--i != 0);
			pj_Error = -18;

			return (Phi);
		}
	}
}
