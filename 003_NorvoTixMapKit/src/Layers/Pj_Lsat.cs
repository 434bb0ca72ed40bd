/*
 * Maps between geographic coordinates and the space oblique Mercator plane of a Landsat ground
 * track on the ellipsoid. Proj must run first. From lsat and path it sets lam0, the ratio p22 and
 * the angle alf. It derives the terms q, t, u, w and xj, then integrates the coefficients b, a2,
 * a4, c1 and c3 through seraz0. Fwd iterates for lamdp, the angle along the track, and builds x
 * and y from those coefficients. Inv iterates lamdp from x and y, then turns it back into latitude
 * and longitude.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Space oblique Mercator for Landsat (ellipsoid). lsat (1 to 5) selects the satellite's
	/// orbit and path (1 to 251, or 233 for Landsat 4 and 5) the ground track.
	/// </summary>
	class Pj_Lsat : ProjType
	{
		private const double TOL = 1.0e-7;
		private const double PI_HALFPI = 4.71238898038468985766;
		private const double TWOPI_HALFPI = 7.85398163397448309610;

		private double a2, a4, b, c1, c3;
		private double q, t, u, w, p22, sa, ca, xj, rlm, rlm2;

		internal Pj_Lsat(string id, string desc)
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
			int land, path;
			double lam, alf, esc, ess;

			land = ComFunc.GetParam(pjConsts.paras, "ilsat", ref pj_Error).i;
			if (land <= 0 || land > 5) {
				pj_Error = -28;
				return null;
			}
			path = ComFunc.GetParam(pjConsts.paras, "ipath", ref pj_Error).i;
			// Landsat 1 to 3 allow paths 1 to 251, and 4 and 5 allow 1 to 233.
			if (path <= 0 || path > (land <= 3 ? 251 : 233)) {
				pj_Error = -29;
				return null;
			}
			// The central meridian follows from the path; p22 is the orbit period over the
			// length of a day.
			if (land <= 3) {
				// Each path steps 2π/251 west: path 1 gives 128.87° − 1.434° ≈ 127.44°.
				pjConsts.lam0 = DataConst.DEG_TO_RAD * 128.87 - DataConst.TWOPI / 251.0 * path;
				p22 = 103.2669323;
				alf = DataConst.DEG_TO_RAD * 99.092;
			} else {
				pjConsts.lam0 = DataConst.DEG_TO_RAD * 129.3 - DataConst.TWOPI / 233.0 * path;
				p22 = 98.8841202;
				alf = DataConst.DEG_TO_RAD * 98.2;
			}
			p22 /= 1440.0;
			sa = MyMath.Sin(alf, ref pj_Error);
			ca = MyMath.Cos(alf, ref pj_Error);
			if (MyMath.Abs(ca, ref pj_Error) < 1e-9)
				ca = 1e-9;
			esc = pjConsts.es * ca * ca;
			ess = pjConsts.es * sa * sa;
			w = (1.0 - esc) * pjConsts.rone_es;
			w = w * w - 1.0;
			q = ess * pjConsts.rone_es;
			t = ess * (2.0 - pjConsts.es) * pjConsts.rone_es * pjConsts.rone_es;
			u = esc * pjConsts.rone_es;
			xj = pjConsts.one_es * pjConsts.one_es * pjConsts.one_es;
			// rlm and rlm2 = rlm + 2π bound the open window that Fwd accepts for lamdp.
			rlm = DataConst.PI * (1.0 / 248.0 + 0.5161290322580645);
			rlm2 = rlm + DataConst.TWOPI;
			// seraz0 builds these coefficients with +=, so they are zeroed first; a second Proj
			// call would otherwise add to the old sums.
			a2 = a4 = b = c1 = c3 = 0.0;
			// Simpson's rule over a quarter orbit for the Fourier coefficients.
			seraz0(0.0, 1.0, pjConsts, ref pj_Error);
			// The weights are 1, 4, 2, 4, …, 4, 1 at 0°, 9°, …, 90°: 4 at 9°, 27°, 45°, 63° and
			// 81°, and 2 at 18°, 36°, 54° and 72°. The .0001 margin keeps the last point despite
			// rounding in the running sum.
			for (lam = 9.0; lam <= 81.0001; lam += 18.0)
				seraz0(lam, 4.0, pjConsts, ref pj_Error);
			for (lam = 18; lam <= 72.0001; lam += 18.0)
				seraz0(lam, 2.0, pjConsts, ref pj_Error);
			seraz0(90.0, 1.0, pjConsts, ref pj_Error);
			a2 /= 30.0;
			a4 /= 60.0;
			b /= 30.0;
			c1 /= 15.0;
			c3 /= 45.0;
			return pjConsts;
		}


		/// <summary>
		/// Adds one sample at lam degrees, weighted by mult. The first integrand goes into b, a2
		/// and a4 with the factors 1, cos 2λ and cos 4λ. The second goes into c1 and c3 with cos λ
		/// and cos 3λ.
		/// </summary>
		void seraz0(double lam, double mult, PJconsts pjConsts, ref int pj_Error)
		{
			double sdsq, h, s, fc, sd, sq, d1;

			lam *= DataConst.DEG_TO_RAD;
			sd = MyMath.Sin(lam, ref pj_Error);
			sdsq = sd * sd;
			s = p22 * sa * MyMath.Cos(lam, ref pj_Error) * MyMath.Sqrt((1.0 + t * sdsq) / ((1.0 + w * sdsq) * (1.0 + q * sdsq)), ref pj_Error);
			d1 = 1.0 + q * sdsq;
			h = MyMath.Sqrt((1.0 + q * sdsq) / (1.0 + w * sdsq), ref pj_Error) * ((1.0 + w * sdsq) / (d1 * d1) - p22 * ca);
			sq = MyMath.Sqrt(xj * xj + s * s, ref pj_Error);
			b += fc = mult * (h * xj - s * s) / sq;
			a2 += fc * MyMath.Cos(lam + lam, ref pj_Error);
			a4 += fc * MyMath.Cos(lam * 4.0, ref pj_Error);
			fc = mult * s * (h + xj) / sq;
			c1 += fc * MyMath.Cos(lam, ref pj_Error);
			c3 += fc * MyMath.Cos(lam * 3.0, ref pj_Error);
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			int nn;
			double lamt, sdsq, s, lamdp, phidp, sppsq, dd, sd, sl, fac, scl, sav, spp, denom;

			// Starts from x / b, the value with the periodic terms dropped. The update repeats
			// until it moves less than TOL or 50 passes are used, and the s from the last pass is
			// reused below.
			lamdp = xy.x / b;
			nn = 50;
			do {
				sav = lamdp;
				sd = MyMath.Sin(lamdp, ref pj_Error);
				sdsq = sd * sd;
				s = p22 * sa * MyMath.Cos(lamdp, ref pj_Error) * MyMath.Sqrt((1.0 + t * sdsq) / ((1.0 + w * sdsq) * (1.0 + q * sdsq)), ref pj_Error);
				lamdp = xy.x + xy.y * s / xj - a2 * MyMath.Sin(2.0 * lamdp, ref pj_Error) - a4 * MyMath.Sin(lamdp * 4.0, ref pj_Error) -
					s / xj * (c1 * MyMath.Sin(lamdp, ref pj_Error) + c3 * MyMath.Sin(lamdp * 3.0, ref pj_Error));
				lamdp /= b;
			} while (MyMath.Abs(lamdp - sav, ref pj_Error) >= TOL && --nn != 0);
			sl = MyMath.Sin(lamdp, ref pj_Error);
			fac = MyMath.Exp(MyMath.Sqrt(1.0 + s * s / xj / xj, ref pj_Error) * (xy.y - c1 * sl - c3 * MyMath.Sin(lamdp * 3.0, ref pj_Error)), ref pj_Error);
			// Inverts the ln tan(π/4 + phidp/2) term that Fwd builds: 2(atan fac − π/4) recovers
			// phidp.
			phidp = 2.0 * (MyMath.Atan(fac, ref pj_Error) - DataConst.FORTPI);
			dd = sl * sl;
			if (MyMath.Abs(MyMath.Cos(lamdp, ref pj_Error), ref pj_Error) < TOL)
				lamdp -= TOL;
			spp = MyMath.Sin(phidp, ref pj_Error);
			sppsq = spp * spp;
			denom = 1.0 - sppsq * (1.0 + u);
			if (denom == 0.0) {
				pj_Error = -20;
				return lp;
			}
			lamt = MyMath.Atan(((1.0 - sppsq * pjConsts.rone_es) * MyMath.Tan(lamdp, ref pj_Error) * ca - spp * sa *
				MyMath.Sqrt((1.0 + q * dd) * (1.0 - sppsq) - sppsq * u, ref pj_Error) / MyMath.Cos(lamdp, ref pj_Error)) / denom, ref pj_Error);
			sl = lamt >= 0.0 ? 1.0 : -1.0;
			scl = MyMath.Cos(lamdp, ref pj_Error) >= 0.0 ? 1.0 : -1.0;
			// When cos lamdp is negative, lamt shifts by π toward the opposite sign, so 0.3
			// becomes 0.3 − π ≈ −2.84.
			lamt -= DataConst.HALFPI * (1.0 - scl) * sl;
			// Undoes the lam + p22·lamdp offset that Fwd uses to form lamt.
			lp.lam = lamt - p22 * lamdp;
			// With sa near zero, the tangent formula below would divide by about zero, so the
			// latitude comes from the sine form instead.
			if (MyMath.Abs(sa, ref pj_Error) < TOL)
				lp.phi = ComFunc.aasin(spp / MyMath.Sqrt(pjConsts.one_es * pjConsts.one_es + pjConsts.es * sppsq, ref pj_Error), ref pj_Error);
			else
				lp.phi = MyMath.Atan((MyMath.Tan(lamdp, ref pj_Error) * MyMath.Cos(lamt, ref pj_Error) - ca * MyMath.Sin(lamt, ref pj_Error)) / (pjConsts.one_es * sa), ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			int l, nn;
			double lamt = 0.0, xlam, sdsq, c, d, s, lamdp = 0.0, phidp, lampp, tanph;
			double lamtp, cl, sd, sp, fac, sav, tanphi;

			if (lp.phi > DataConst.HALFPI)
				lp.phi = DataConst.HALFPI;
			else if (lp.phi < -DataConst.HALFPI)
				lp.phi = -DataConst.HALFPI;
			// Northern latitudes start from π/2 and southern ones from 3π/2 (PI_HALFPI).
			lampp = lp.phi >= 0.0 ? DataConst.HALFPI : PI_HALFPI;
			tanphi = MyMath.Tan(lp.phi, ref pj_Error);
			// lamdp, the longitude along the ground track, is found by fixed-point iteration,
			// retried from another orbit quarter (at most three times) when it lands outside.
			for (nn = 0; ; ) {
				sav = lampp;
				lamtp = lp.lam + p22 * lampp;
				cl = MyMath.Cos(lamtp, ref pj_Error);
				if (MyMath.Abs(cl, ref pj_Error) < TOL)
					lamtp -= TOL;
				// Atan alone returns only −π/2 to π/2, so fac moves lamdp onto the branch near
				// lampp.
				fac = lampp - MyMath.Sin(lampp, ref pj_Error) * (cl < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI);
				for (l = 50; l != 0; --l) {
					lamt = lp.lam + p22 * sav;
					if (MyMath.Abs(c = MyMath.Cos(lamt, ref pj_Error), ref pj_Error) < TOL)
						lamt -= TOL;
					xlam = (pjConsts.one_es * tanphi * sa + MyMath.Sin(lamt, ref pj_Error) * ca) / c;
					lamdp = MyMath.Atan(xlam, ref pj_Error) + fac;
					if (MyMath.Abs(MyMath.Abs(sav, ref pj_Error) - MyMath.Abs(lamdp, ref pj_Error), ref pj_Error) < TOL)
						break;
					sav = lamdp;
				}
				// The search stops when the inner loop fails (l = 0), after three tries, or once
				// lamdp lies strictly between rlm and rlm2. Otherwise it restarts from 5π/2 when
				// lamdp is too low, or from π/2 when it is too high.
				if (l == 0 || ++nn >= 3 || (lamdp > rlm && lamdp < rlm2))
					break;
				if (lamdp <= rlm)
					lampp = TWOPI_HALFPI;
				else if (lamdp >= rlm2)
					lampp = DataConst.HALFPI;
			}
			// l = 0 means the inner loop used all 50 passes; both outputs then become +∞, with
			// -20.
			if (l != 0) {
				sp = MyMath.Sin(lp.phi, ref pj_Error);
				phidp = ComFunc.aasin((pjConsts.one_es * ca * sp - sa * MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Sin(lamt, ref pj_Error)) /
					MyMath.Sqrt(1.0 - pjConsts.es * sp * sp, ref pj_Error), ref pj_Error);
				tanph = MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phidp, ref pj_Error), ref pj_Error);
				sd = MyMath.Sin(lamdp, ref pj_Error);
				sdsq = sd * sd;
				s = p22 * sa * MyMath.Cos(lamdp, ref pj_Error) * MyMath.Sqrt((1.0 + t * sdsq) / ((1.0 + w * sdsq) * (1.0 + q * sdsq)), ref pj_Error);
				d = MyMath.Sqrt(xj * xj + s * s, ref pj_Error);
				// tanph, which is ln tan(π/4 + phidp/2), enters x weighted by −s/d and enters y
				// weighted by xj/d, next to the periodic series in lamdp.
				xy.x = b * lamdp + a2 * MyMath.Sin(2.0 * lamdp, ref pj_Error) + a4 * MyMath.Sin(lamdp * 4.0, ref pj_Error) - tanph * s / d;
				xy.y = c1 * sd + c3 * MyMath.Sin(lamdp * 3.0, ref pj_Error) + tanph * xj / d;
			} else {
				xy.x = xy.y = Double.PositiveInfinity;
				pj_Error = -20;
			}

			return xy;
		}
	}
}
