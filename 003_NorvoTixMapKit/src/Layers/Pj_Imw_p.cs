/*
 * Projects ellipsoidal longitude/latitude with a polyconic construction fitted to two standard
 * parallels. Proj reads and orders the parallels and picks lam_1. It places both parallels with
 * parallel_xy and reduces their meridian distances into linear coefficients and an offset kept in
 * fields. loc_for is the forward mapping, used by Fwd directly and by Inv inside a secant loop, so
 * Proj must succeed before either.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// International Map of the World polyconic (ellipsoid). lat_1 and lat_2 are required; lon_1
	/// defaults by latitude to 2, 4 or 8 degrees.
	/// </summary>
	class Pj_Imw_p : ProjType
	{
		private const double TOL = 1.0e-10;
		private const double EPS = 1.0e-10;
		private const int N_MAX_ITER = 1000;

		/// <summary>
		/// P and Q give y, and Pp and Qp give x, at lam_1 as linear functions of meridian distance
		/// m. R and sphi are each standard parallel's radius and sine, and C2 is the northern
		/// parallel's y offset.
		/// </summary>
		private double P, Pp, Q, Qp, R_1, R_2, sphi_1, sphi_2, C2;
		private double phi_1, phi_2, lam_1;
		/// <summary>
		/// Coefficients from pj_enfn, used by pj_mlfn for meridian distance.
		/// </summary>
		private double[] en;
		// 0 when both standard parallels are off the equator, 1 when lat_1 is on it, -1 for lat_2.
		private int mode;

		internal Pj_Imw_p(string id, string desc)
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
			double del, sig, s, t, x1, x2, T2, y1, m1, m2, y2;

			// A null from pj_enfn makes Proj return null without setting an error code here.
			if ((en = ComFunc.pj_enfn(pjConsts.es)) == null)
				return null;
			// lat_1 and lat_2 are both required (-41). Parallels equal within EPS, or symmetric
			// about the equator, fail with -42.
			if (!ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).t || !ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).t) {
				pj_Error = -41;
				return null;
			}
			phi_1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
			phi_2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
			del = 0.5 * (phi_2 - phi_1);
			sig = 0.5 * (phi_2 + phi_1);
			if (MyMath.Abs(del, ref pj_Error) < EPS || MyMath.Abs(sig, ref pj_Error) < EPS) {
				pj_Error = -42;
				return null;
			}
			// phi_1 is kept as the southern parallel.
			if (phi_2 < phi_1) {
				del = phi_1;
				phi_1 = phi_2;
				phi_2 = del;
			}
			if (ComFunc.GetParam(pjConsts.paras, "tlon_1", ref pj_Error).t)
				lam_1 = ComFunc.GetParam(pjConsts.paras, "rlon_1", ref pj_Error).f;
			else {
				// The default lon_1 depends on the mean latitude in degrees. For example, lat_1 =
				// 40 and lat_2 = 44 give 42, hence 2 degrees; above 60 up to 76 gives 4, and
				// beyond that 8.
				sig = MyMath.Abs(sig / DataConst.DEG_TO_RAD, ref pj_Error);
				if (sig <= 60)
					sig = 2.0;
				else if (sig <= 76)
					sig = 4.0;
				else
					sig = 8.0;
				lam_1 = sig * DataConst.DEG_TO_RAD;
			}
			// A parallel on the equator has no finite radius, so its point at lam_1 is taken as
			// (lam_1, 0) with sphi left 0, and mode records which parallel it was.
			mode = 0;
			sphi_1 = sphi_2 = 0.0;
			if (phi_1 != 0.0)
				parallel_xy(pjConsts, phi_1, out x1, out y1, out sphi_1, out R_1, ref pj_Error);
			else {
				mode = 1;
				y1 = 0.0;
				x1 = lam_1;
			}
			if (phi_2 != 0.0)
				parallel_xy(pjConsts, phi_2, out x2, out T2, out sphi_2, out R_2, ref pj_Error);
			else {
				mode = -1;
				T2 = 0.0;
				x2 = lam_1;
			}
			m1 = ComFunc.pj_mlfn(phi_1, sphi_1, MyMath.Cos(phi_1, ref pj_Error), en);
			m2 = ComFunc.pj_mlfn(phi_2, sphi_2, MyMath.Cos(phi_2, ref pj_Error), en);
			t = m2 - m1;
			s = x2 - x1;
			// y2 places the northern point so that its distance from the southern one equals the
			// meridian arc t, hence sqrt(t^2 - s^2). C2 = y2 - T2 is that parallel's y on the
			// central meridian.
			y2 = MyMath.Sqrt(t * t - s * s, ref pj_Error) + y1;
			C2 = y2 - T2;
			// t becomes 1/(m2 - m1), so the line through (x1, y1) at m1 and (x2, y2) at m2 is
			// interpolated.
			t = 1.0 / t;
			P = (m2 * y1 - m1 * y2) * t;
			Q = (y2 - y1) * t;
			Pp = (m2 * x1 - m1 * x2) * t;
			Qp = (x2 - x1) * t;
			return pjConsts;
		}


		/// <summary>
		/// Puts the point of parallel phi at longitude lam_1 on a circle of radius N cot(phi), with
		/// equatorial radius 1, at angle lam_1 sin(phi) from the central meridian. sp and R are
		/// returned for reuse.
		/// </summary>
		void parallel_xy(PJconsts pjConsts, double phi, out double x, out double y, out double sp, out double R, ref int pj_Error)
		{
			double F;

			sp = MyMath.Sin(phi, ref pj_Error);
			R = 1.0 / (MyMath.Tan(phi, ref pj_Error) * MyMath.Sqrt(1.0 - pjConsts.es * sp * sp, ref pj_Error));
			F = lam_1 * sp;
			y = R * (1.0 - MyMath.Cos(F, ref pj_Error));
			x = R * MyMath.Sin(F, ref pj_Error);
		}


		XY loc_for(LP lp, PJconsts pjConsts, out double yc, ref int pj_Error)
		{
			XY xy = new XY();

			yc = 0.0;
			// The equator maps straight to x = lam and y = 0, which avoids its infinite radius. yc
			// stays 0.
			if (lp.phi == 0.0) {
				xy.x = lp.lam;
				xy.y = 0.0;
			} else {
				double xa, ya, xb, yb, xc, D, B, m, sp, t, R, C;

				sp = MyMath.Sin(lp.phi, ref pj_Error);
				m = ComFunc.pj_mlfn(lp.phi, sp, MyMath.Cos(lp.phi, ref pj_Error), en);
				xa = Pp + Qp * m;
				ya = P + Q * m;
				R = 1.0 / (MyMath.Tan(lp.phi, ref pj_Error) * MyMath.Sqrt(1.0 - pjConsts.es * sp * sp, ref pj_Error));
				// C + R is the circle's centre on the central meridian, chosen so the circle
				// passes through (xa, ya). C is where the parallel crosses x = 0.
				C = MyMath.Sqrt(R * R - xa * xa, ref pj_Error);
				if (lp.phi < 0.0)
					C = -C;
				C += ya - R;
				// mode < 0 means lat_2 is the equator, so its point is (lam, C2). mode > 0
				// likewise puts lat_1's point at (lam, 0).
				if (mode < 0) {
					xb = lp.lam;
					yb = C2;
				} else {
					t = lp.lam * sphi_2;
					xb = R_2 * MyMath.Sin(t, ref pj_Error);
					yb = C2 + R_2 * (1.0 - MyMath.Cos(t, ref pj_Error));
				}
				if (mode > 0) {
					xc = lp.lam;
					yc = 0.0;
				} else {
					t = lp.lam * sphi_1;
					xc = R_1 * MyMath.Sin(t, ref pj_Error);
					yc = R_1 * (1.0 - MyMath.Cos(t, ref pj_Error));
				}
				// The point is where the parallel's circle meets the meridian through the
				// matching points on the two standard parallels.
				D = (xb - xc) / (yb - yc);
				B = xc + D * (C + R - yc);
				// The hemisphere sign chooses which of the two circle-line intersections is used,
				// both for x here and for y below.
				xy.x = D * MyMath.Sqrt(R * R * (1.0 + D * D) - B * B, ref pj_Error);
				if (lp.phi > 0.0)
					xy.x = -xy.x;
				xy.x = (B + xy.x) / (1.0 + D * D);
				xy.y = MyMath.Sqrt(R * R - xy.x * xy.x, ref pj_Error);
				if (lp.phi > 0.0)
					xy.y = -xy.y;
				xy.y += C + R;
			}
			return xy;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			XY t;
			double yc;
			int i = 0;

			// Secant iteration on latitude and proportional correction of longitude until the
			// forward point matches.
			lp.phi = phi_2;
			// Starts at the northern parallel, with longitude estimated as x / cos(phi_2).
			lp.lam = xy.x / MyMath.Cos(lp.phi, ref pj_Error);
			do {
				t = loc_for(lp, pjConsts, out yc, ref pj_Error);
				// The offset from phi_1 is rescaled by how far the target y lies above yc compared
				// with the trial point. If the trial overshoots by a factor of two, the offset
				// halves.
				lp.phi = ((lp.phi - phi_1) * (xy.y - yc) / (t.y - yc)) + phi_1;
				// Longitude is scaled by the x ratio, so a trial x that is 10% too large shrinks
				// lam by the same factor.
				lp.lam = lp.lam * xy.x / t.x;
				i++;
			} while (i < N_MAX_ITER && (MyMath.Abs(t.x - xy.x, ref pj_Error) > TOL || MyMath.Abs(t.y - xy.y, ref pj_Error) > TOL));
			// Reaching N_MAX_ITER marks the result as failed: both outputs become infinity and the
			// error is -20.
			if (i == N_MAX_ITER) {
				lp.lam = lp.phi = double.PositiveInfinity;
				pj_Error = -20;
			}

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			double yc;

			return loc_for(lp, pjConsts, out yc, ref pj_Error);
		}
	}
}
