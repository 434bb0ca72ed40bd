/*
 * Projects the sphere with the cylindrical equal-area formulas on an oblique graticule whose pole
 * is worked out in Proj. Proj finds the pole lam_p, phi_p either from lonc with azimuth alpha or
 * from two points on the central line. It sets lam0 a quarter turn east of lam_p and stores the
 * pole's sine and cosine, with k0 and 1/k0, in fields that Fwd and Inv read. Fwd rotates a point
 * into the oblique frame and scales x by k0 and y by 1/k0; Inv divides these out and rotates back.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Oblique cylindrical equal-area (sphere). The central line runs through lat_1/lon_1 and
	/// lat_2/lon_2, or through lonc on the equator with azimuth alpha; lon_0 follows from it.
	/// </summary>
	class Pj_Ocea : ProjType
	{
		/// <summary>
		/// rok scales y and rtk scales x; their product is one, so areas are kept: with k0 = 2, x
		/// doubles and y halves.
		/// </summary>
		private double rok;
		private double rtk;
		private double sinphi;
		private double cosphi;

		internal Pj_Ocea(string id, string desc)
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
			double phi_0 = pjConsts.phi0, phi_1, phi_2, lam_1, lam_2, lonz, alpha, lam_p, phi_p;

			rok = 1.0 / pjConsts.k0;
			rtk = pjConsts.k0;
			// lam_p, phi_p is the pole of the oblique transformation.
			if (ComFunc.GetParam(pjConsts.paras, "talpha", ref pj_Error).t) {
				alpha = ComFunc.GetParam(pjConsts.paras, "ralpha", ref pj_Error).f;
				lonz = ComFunc.GetParam(pjConsts.paras, "rlonc", ref pj_Error).f;
				// The pole lies a quarter circle to the right of the central line, at azimuth
				// alpha + 90 degrees from lonc, lat_0.
				lam_p = MyMath.Atan2(MyMath.Cos(alpha, ref pj_Error), MyMath.Sin(phi_0, ref pj_Error) * MyMath.Sin(alpha, ref pj_Error), ref pj_Error) + lonz;
				phi_p = -MyMath.Asin(MyMath.Cos(phi_0, ref pj_Error) * MyMath.Sin(alpha, ref pj_Error), ref pj_Error);
			} else {
				phi_1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
				phi_2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
				lam_1 = ComFunc.GetParam(pjConsts.paras, "rlon_1", ref pj_Error).f;
				lam_2 = ComFunc.GetParam(pjConsts.paras, "rlon_2", ref pj_Error).f;
				// Longitude of the pole of the great circle through the two points.
				lam_p = MyMath.Atan2(MyMath.Cos(phi_1, ref pj_Error) * MyMath.Sin(phi_2, ref pj_Error) * MyMath.Cos(lam_1, ref pj_Error) -
					MyMath.Sin(phi_1, ref pj_Error) * MyMath.Cos(phi_2, ref pj_Error) * MyMath.Cos(lam_2, ref pj_Error),
					MyMath.Sin(phi_1, ref pj_Error) * MyMath.Cos(phi_2, ref pj_Error) * MyMath.Sin(lam_2, ref pj_Error) -
					MyMath.Cos(phi_1, ref pj_Error) * MyMath.Sin(phi_2, ref pj_Error) * MyMath.Sin(lam_1, ref pj_Error), ref pj_Error);
				// lon_1 = -90 would otherwise put the pole on the wrong side.
				if (lam_1 == -DataConst.HALFPI)
					lam_p = -lam_p;
				// The latitude follows from the pole lying a quarter circle from point 1.
				phi_p = MyMath.Atan(-MyMath.Cos(lam_p - lam_1, ref pj_Error) / MyMath.Tan(phi_1, ref pj_Error), ref pj_Error);
			}
			pjConsts.lam0 = lam_p + DataConst.HALFPI;
			cosphi = MyMath.Cos(phi_p, ref pj_Error);
			sinphi = MyMath.Sin(phi_p, ref pj_Error);
			pjConsts.es = 0.0;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double t, s;

			xy.y /= rok;
			xy.x /= rtk;
			// After unscaling, y is the sine of the oblique latitude and t its cosine.
			t = MyMath.Sqrt(1.0 - xy.y * xy.y, ref pj_Error);
			lp.phi = MyMath.Asin(xy.y * sinphi + t * cosphi * (s = MyMath.Sin(xy.x, ref pj_Error)), ref pj_Error);
			lp.lam = MyMath.Atan2(t * sinphi * s - xy.y * cosphi, t * MyMath.Cos(xy.x, ref pj_Error), ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double t;

			xy.y = MyMath.Sin(lp.lam, ref pj_Error);
			t = MyMath.Cos(lp.lam, ref pj_Error);
			xy.x = MyMath.Atan((MyMath.Tan(lp.phi, ref pj_Error) * cosphi + sinphi * xy.y) / t, ref pj_Error);
			// Atan returns only -90 to 90 degrees, so when cos(lam) is negative pi is added to
			// reach the other half; at lam = 180 degrees, t = -1 and x gains pi.
			if (t < 0.0)
				xy.x += DataConst.PI;
			xy.x *= rtk;
			xy.y = rok * (sinphi * MyMath.Sin(lp.phi, ref pj_Error) - cosphi * MyMath.Cos(lp.phi, ref pj_Error) * xy.y);

			return xy;
		}
	}
}
