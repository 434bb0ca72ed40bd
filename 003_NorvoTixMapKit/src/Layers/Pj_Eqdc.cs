/*
 * Projects longitude and latitude onto a cone whose radius rho falls linearly with meridian
 * distance, or with plain latitude on a sphere. Proj must run first: from lat_1 and lat_2 it fills
 * en, the cone constant n, the apex value c, rho0 at phi0 and the ellipsoid flag. Fwd and Inv read
 * those to turn lam*n into an angle and rho into a radius.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Equidistant Conic, spherical and ellipsoidal; lat_1 and lat_2 are the standard parallels.
	/// </summary>
	class Pj_Eqdc : ProjType
	{
		double n;
		double rho0;
		double c;
		double[] en;
		int ellips;

		internal Pj_Eqdc(string id, string desc)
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
			double phi1, phi2, cosphi, sinphi, ml1, m1;
			bool secant;

			phi1 = phi2 = 0.0;
			if (pjConsts.paras.ContainsKey("lat_1") && !string.IsNullOrEmpty(pjConsts.paras["lat_1"]))
				phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
			if (pjConsts.paras.ContainsKey("lat_2") && !string.IsNullOrEmpty(pjConsts.paras["lat_2"]))
				phi2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
			// Parallels symmetric about the equator give a cylinder, refused with -21.
			if (MyMath.Abs(phi1 + phi2, ref pj_Error) < DataConst.EPS10) {
				pj_Error = -21;
				return null;
			}
			// en is filled for every es, but only the ellipsoidal branches read it.
			en = ComFunc.pj_enfn(pjConsts.es);
			// n starts as sin(phi1), the value kept for a single standard parallel; two distinct
			// parallels replace it below.
			n = sinphi = MyMath.Sin(phi1, ref pj_Error);
			cosphi = MyMath.Cos(phi1, ref pj_Error);
			secant = MyMath.Abs(phi1 - phi2, ref pj_Error) >= DataConst.EPS10;
			ellips = pjConsts.es > 0.0 ? 1 : 0;
			if (1 == ellips) {
				m1 = msfn(sinphi, cosphi, pjConsts.es, ref pj_Error);
				ml1 = ComFunc.pj_mlfn(phi1, sinphi, cosphi, en);
				if (secant) {
					sinphi = MyMath.Sin(phi2, ref pj_Error);
					cosphi = MyMath.Cos(phi2, ref pj_Error);
					n = (m1 - msfn(sinphi, cosphi, pjConsts.es, ref pj_Error)) / (ComFunc.pj_mlfn(phi2, sinphi, cosphi, en) - ml1);
				}
				c = ml1 + m1 / n;
				rho0 = c - ComFunc.pj_mlfn(pjConsts.phi0, MyMath.Sin(pjConsts.phi0, ref pj_Error), MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
			} else {
				if (secant)
					n = (cosphi - MyMath.Cos(phi2, ref pj_Error)) / (phi2 - phi1);
				c = phi1 + MyMath.Cos(phi1, ref pj_Error) / n;
				rho0 = c - pjConsts.phi0;
			}
			return pjConsts;
		}


		double msfn(double sinphi, double cosphi, double es, ref int pj_Error)
		{
			return (cosphi / MyMath.Sqrt(1.0 - es * sinphi * sinphi, ref pj_Error));
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double rho;

			// A zero rho is the apex, returned as the pole on n's side; for negative n every sign
			// is flipped so that atan2 measures the angle as Fwd did.
			if ((rho = MyMath.Hypot(xy.x, xy.y = rho0 - xy.y)) != 0.0) {
				if (n < 0.0) {
					rho = -rho;
					xy.x = -xy.x;
					xy.y = -xy.y;
				}
				lp.phi = c - rho;
				if (1 == ellips)
					lp.phi = ComFunc.pj_inv_mlfn(lp.phi, pjConsts.es, en, ref pj_Error);
				lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
			} else {
				lp.lam = 0.0;
				lp.phi = n > 0.0 ? DataConst.HALFPI : -DataConst.HALFPI;
			}

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double rho;

			// The radius falls linearly with the meridian distance from the apex.
			rho = c - (1 == ellips ? ComFunc.pj_mlfn(lp.phi, MyMath.Sin(lp.phi, ref pj_Error), MyMath.Cos(lp.phi, ref pj_Error), en) : lp.phi);
			// lp.lam is scaled by n in place before the sine and the cosine both use it.
			xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
			xy.y = rho0 - rho * MyMath.Cos(lp.lam, ref pj_Error);

			return xy;
		}
	}
}
