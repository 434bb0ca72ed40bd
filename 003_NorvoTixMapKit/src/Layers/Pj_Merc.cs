/*
 * Implements Mercator for both sphere and ellipsoid, picking the form by whether pjConsts.es is
 * nonzero. Proj reads an optional standard parallel and, when one is flagged, sets the scale
 * factor k0 from it; otherwise k0 stays as given. Fwd and Inv dispatch to helpers. The sphere uses
 * closed forms, while the ellipsoid goes through tsfn going forward and the iterative pj_phi2
 * coming back. Both forward helpers reject latitudes within EPS10 of a pole with error -20.
 */
using System;
//PROJ_HEAD(merc, "Mercator") "\n\tCyl, Sph&Ell\n\tlat_ts=";

namespace NorvoTix.MapKit.Layers
{
	class Pj_Merc : ProjType
	{
		internal Pj_Merc(string id, string desc)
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
			double rlat_ts = 0;
			bool t = false;
			// lat_ts counts only when it is present and non-empty. The t-prefixed lookup then says
			// whether it was set, and the r-prefixed one gives its value. That value's absolute
			// value must stay below HALFPI, or Proj sets -24 and returns null.
			if (pjConsts.paras.ContainsKey("lat_ts") && !string.IsNullOrEmpty(pjConsts.paras["lat_ts"])) {
				if (t = ComFunc.GetParam(pjConsts.paras, "tlat_ts", ref pj_Error).t) {
					/* standard parallel */
					rlat_ts = ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f;
					rlat_ts = MyMath.Abs(rlat_ts, ref pj_Error);
					if (rlat_ts >= DataConst.HALFPI) {
						pj_Error = -24;
						return null;
					}
				}
			}
			// For example, with rlat_ts = 1.0472 the sphere gets k0 = cos = 0.5. With es =
			// 0.00669438, pj_msfn gives 0.5/sqrt(1 - 0.00669438*0.75) ≈ 0.50126. Without a flagged
			// lat_ts, k0 is left unchanged.
			if ((0 != pjConsts.es)) {
				if (t)
					pjConsts.k0 = pj_msfn(MyMath.Sin(rlat_ts, ref pj_Error), MyMath.Cos(rlat_ts, ref pj_Error), pjConsts.es, ref pj_Error);
			} else {
				if (t)
					pjConsts.k0 = MyMath.Cos(rlat_ts, ref pj_Error);
			}
			return pjConsts;
		}


		/// <summary>
		/// Computes cos(phi)/sqrt(1 - es*sin²(phi)), the value Proj uses as k0 on the ellipsoid. It
		/// equals cos(phi) when es is 0.
		/// </summary>
		double pj_msfn(double sinphi, double cosphi, double es, ref int pj_Error)
		{
			return (cosphi / MyMath.Sqrt(1.0 - es * sinphi * sinphi, ref pj_Error));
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

			if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10) {
				pj_Error = -20;
				return xy;
			}
			xy.x = pjConsts.k0 * lp.lam;
			// tsfn goes toward 0 as latitude nears the north pole, so -ln grows without bound,
			// which is why input near a pole is rejected above.
			xy.y = -pjConsts.k0 * MyMath.Log(tsfn(lp.phi, MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, ref pj_Error), ref pj_Error);

			return xy;
		}



		XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10) {
				pj_Error = -20;
				return xy;
			}
			xy.x = pjConsts.k0 * lp.lam;
			xy.y = pjConsts.k0 * MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * lp.phi, ref pj_Error), ref pj_Error);

			return xy;
		}


		LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			// exp(-y/k0) recovers the tsfn value the forward step produced, and pj_phi2 solves it
			// back for latitude.
			if ((lp.phi = pj_phi2(MyMath.Exp(-xy.y / pjConsts.k0, ref pj_Error), pjConsts.e, ref pj_Error)) == Double.PositiveInfinity) {
				pj_Error = -20;
				return lp;
			}
			lp.lam = xy.x / pjConsts.k0;

			return lp;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			// This is the closed-form inverse of s_forward; longitude is just divided by k0.
			lp.phi = DataConst.HALFPI - 2.0 * MyMath.Atan(MyMath.Exp(-xy.y / pjConsts.k0, ref pj_Error), ref pj_Error);
			lp.lam = xy.x / pjConsts.k0;

			return lp;
		}


		double tsfn(double phi, double sinphi, double e, ref int pj_Error)
		{
			// sinphi is scaled by e in place, so the ratio below uses e*sin(phi).
			sinphi *= e;
			return (MyMath.Tan(0.5 * (DataConst.HALFPI - phi), ref pj_Error) / MyMath.Pow((1.0 - sinphi) / (1.0 + sinphi), 0.5 * e, ref pj_Error));
		}


		double pj_phi2(double ts, double e, ref int pj_Error)
		{
			double eccnth, Phi, con, dphi;
			int i;

			eccnth = 0.5 * e;
			// Starts from the spherical answer for ts and then adds the correction dphi, for at
			// most N_ITER passes.
			Phi = DataConst.HALFPI - 2.0 * MyMath.Atan(ts, ref pj_Error);
			i = DataConst.N_ITER;
			do {
				con = e * MyMath.Sin(Phi, ref pj_Error);
				dphi = DataConst.HALFPI - 2.0 * MyMath.Atan(ts * MyMath.Pow((1.0 - con) / (1.0 + con), eccnth, ref pj_Error), ref pj_Error) - Phi;
				Phi += dphi;
				// Written as !(|dphi| > TOL) so that a NaN step also returns, since any comparison
				// with NaN is false. Running through all N_ITER passes sets pj_Error to -18 but
				// still returns the last estimate.
				if (!(MyMath.Abs(dphi, ref pj_Error) > DataConst.TOL))
					return (Phi);
			} while (--i != 0);
			pj_Error = -18;

			return (Phi);
		}
	}
}
