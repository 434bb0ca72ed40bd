/*
 * Maps spherical geographic coordinates to the plane with Airy's minimum-error formula, forward
 * only. Proj reads the limiting latitude into Cb and the no_cut flag, sorts the centre into a
 * polar, equatorial or oblique mode, and forces es to 0. Fwd reads these instance fields, so Proj
 * must run first.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Airy minimum-error azimuthal, spherical form only; no inverse. lat_b is the limiting
	/// latitude, no_cut keeps points past it.
	/// </summary>
	class Pj_Airy : ProjType
	{
		const double EPS = 1e-10;

		double p_halfpi;
		double sinph0;
		double cosph0;
		double Cb;
		int mode;
		int no_cut;

		internal Pj_Airy(string id, string desc)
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
			double beta, lat_b = 0.0;

			no_cut = ComFunc.GetParam(pjConsts.paras, "bno_cut", ref pj_Error).i;
			if (pjConsts.paras.ContainsKey("lat_b") && !string.IsNullOrEmpty(pjConsts.paras["lat_b"]))
				lat_b = ComFunc.GetParam(pjConsts.paras, "rlat_b", ref pj_Error).f;
			// When lat_b is absent or empty it stays 0, so beta = pi/4, tan beta = 1 and Cb =
			// ln(cos pi/4) ≈ -0.347. At lat_b = pi/2, beta is 0 and Cb takes its limit -0.5.
			beta = 0.5 * (DataConst.HALFPI - lat_b);
			if (MyMath.Abs(beta, ref pj_Error) < EPS) {
				Cb = -0.5;
			} else {
				Cb = 1.0 / MyMath.Tan(beta, ref pj_Error);
				Cb *= Cb * MyMath.Log(MyMath.Cos(beta, ref pj_Error), ref pj_Error);
			}
			// mode 0 is the north pole, 1 the south pole, 2 the equator and 3 oblique.
			if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < EPS) {
				if (pjConsts.phi0 < 0.0) {
					p_halfpi = -DataConst.HALFPI;
					mode = 1;
				} else {
					p_halfpi = DataConst.HALFPI;
					mode = 0;
				}
			} else {
				if (MyMath.Abs(pjConsts.phi0, ref pj_Error) < EPS) {
					mode = 2;
				} else {
					mode = 3;
					sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
					cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
				}
			}
			pjConsts.es = 0.0;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double sinlam, coslam, cosphi, sinphi, t, s, Krho, cosz;

			sinlam = MyMath.Sin(lp.lam, ref pj_Error);
			coslam = MyMath.Cos(lp.lam, ref pj_Error);
			if (mode > 1) {
				sinphi = MyMath.Sin(lp.phi, ref pj_Error);
				cosphi = MyMath.Cos(lp.phi, ref pj_Error);
				cosz = cosphi * coslam;
				if (mode == 3)
					cosz = sinph0 * sinphi + cosph0 * cosz;
				// Points beyond the limiting circle are refused unless no_cut is set.
				if (no_cut == 0 && cosz < -EPS) {
					pj_Error = -20;
					return xy;
				}
				// s = 1 - cosz. At the centre s is 0, so Krho takes its limit 0.5 - Cb instead of
				// dividing.
				if (MyMath.Abs(s = 1.0 - cosz, ref pj_Error) > EPS) {
					t = 0.5 * (1.0 + cosz);
					Krho = -MyMath.Log(t, ref pj_Error) / s - Cb / t;
				} else {
					Krho = 0.5 - Cb;
				}
				xy.x = Krho * cosphi * sinlam;
				if (mode == 3)
					xy.y = Krho * (cosph0 * sinphi - sinph0 * cosphi * coslam);
				else
					xy.y = Krho * sinphi;
			} else {
				// In the polar modes lp.phi is replaced by the angular distance from the centre
				// pole. Beyond pi/2 the point is refused unless no_cut is set, and otherwise the
				// distance is halved before tan and log.
				lp.phi = MyMath.Abs(p_halfpi - lp.phi, ref pj_Error);
				if (no_cut == 0 && (lp.phi - EPS) > DataConst.HALFPI) {
					pj_Error = -20;
					return xy;
				}
				if ((lp.phi *= 0.5) > EPS) {
					t = MyMath.Tan(lp.phi, ref pj_Error);
					Krho = -2.0 * (MyMath.Log(MyMath.Cos(lp.phi, ref pj_Error), ref pj_Error) / t + t * Cb);
					xy.x = Krho * sinlam;
					xy.y = Krho * coslam;
					if (mode == 0)
						xy.y = -xy.y;
				} else {
					// The pole itself maps to the origin.
					xy.x = xy.y = 0.0;
				}
			}

			return xy;
		}
	}
}
