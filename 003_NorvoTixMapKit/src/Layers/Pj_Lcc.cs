/*
 * Maps between geographic coordinates and the Lambert conformal conic plane. Proj must run first:
 * it reads lat_1, lat_2 and lat_0, then stores the cone constant n, the scale c and the radius
 * rho0 of the origin's parallel in fields that Fwd and Inv read, so one instance holds one set of
 * parameters. Fwd turns latitude into a radius rho from the apex and longitude into the plane
 * angle n·lam; Inv reverses both, and each applies k0. The ellipsoidal path uses pj_msfn, tsfn and
 * the iterative pj_phi2, while the spherical path uses closed forms in tan(π/4 + φ/2).
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Lambert conformal conic (sphere and ellipsoid), tangent at lat_1 or secant through lat_1
	/// and lat_2. Without lat_2 and lat_0 the cone is centred on lat_1.
	/// </summary>
	class Pj_Lcc : ProjType
	{
		/// <summary>
		/// Standard parallels in radians; phi2 equals phi1 for a tangent cone.
		/// </summary>
		private double phi1;
		private double phi2;
		/// <summary>
		/// Cone constant: plane angles are n times the longitude. For a tangent cone at 30° it is
		/// sin 30° = 0.5, so 60° of longitude spans 30° on the plane.
		/// </summary>
		private double n;
		private double rho0;
		private double c;
		/// <summary>
		/// Set by Proj when es is non-zero; it selects the ellipsoidal formulas in Fwd and Inv.
		/// </summary>
		private bool ellips;

		internal Pj_Lcc(string id, string desc)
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
			double cosphi, sinphi;
			bool secant;

			phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
			// A set lat_2 makes the cone secant. Without lat_2 the cone is tangent at lat_1, and
			// lat_0 also defaults to lat_1 when it is absent.
			if (ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).t)
				phi2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
			else {
				phi2 = phi1;
				if (!ComFunc.GetParam(pjConsts.paras, "tlat_0", ref pj_Error).t)
					pjConsts.phi0 = phi1;
			}
			// Parallels symmetric about the equator, such as 30° and −30°, give n = 0, and c and
			// the later steps all divide by n.
			if (MyMath.Abs(phi1 + phi2, ref pj_Error) < DataConst.EPS10) {
				pj_Error = -21;
				return null;
			}
			n = sinphi = MyMath.Sin(phi1, ref pj_Error);
			cosphi = MyMath.Cos(phi1, ref pj_Error);
			secant = MyMath.Abs(phi1 - phi2, ref pj_Error) >= DataConst.EPS10;
			if (ellips = (pjConsts.es != 0.0)) {
				double ml1, m1;

				m1 = pj_msfn(sinphi, cosphi, pjConsts.es, ref pj_Error);
				ml1 = tsfn(phi1, sinphi, pjConsts.e, ref pj_Error);
				if (secant) {
					sinphi = MyMath.Sin(phi2, ref pj_Error);
					n = MyMath.Log(m1 / pj_msfn(sinphi, MyMath.Cos(phi2, ref pj_Error), pjConsts.es, ref pj_Error), ref pj_Error);
					n /= MyMath.Log(ml1 / tsfn(phi2, sinphi, pjConsts.e, ref pj_Error), ref pj_Error);
				}
				// c = m1 / (n t1^n). rho0 is c t0^n, or 0 when lat_0 is a pole, because there the
				// origin is the apex.
				c = (rho0 = m1 * MyMath.Pow(ml1, -n, ref pj_Error) / n);
				rho0 *= (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10) ? 0.0 :
					MyMath.Pow(tsfn(pjConsts.phi0, MyMath.Sin(pjConsts.phi0, ref pj_Error), pjConsts.e, ref pj_Error), n, ref pj_Error);
			} else {
				if (secant)
					n = MyMath.Log(cosphi / MyMath.Cos(phi2, ref pj_Error), ref pj_Error) /
						MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phi2, ref pj_Error) / MyMath.Tan(DataConst.FORTPI + 0.5 * phi1, ref pj_Error), ref pj_Error);
				c = cosphi * MyMath.Pow(MyMath.Tan(DataConst.FORTPI + 0.5 * phi1, ref pj_Error), n, ref pj_Error) / n;
				rho0 = (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10) ? 0.0 :
					c * MyMath.Pow(MyMath.Tan(DataConst.FORTPI + 0.5 * pjConsts.phi0, ref pj_Error), -n, ref pj_Error);
			}
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double rho;

			// k0 is removed first because Fwd multiplied both outputs by it. y is then measured
			// from the apex, which lies rho0 above the origin.
			xy.x /= pjConsts.k0;
			xy.y /= pjConsts.k0;
			xy.y = rho0 - xy.y;
			rho = MyMath.Hypot(xy.x, xy.y);
			if (rho != 0.0) {
				// A cone opening southward (n < 0) is handled by turning the plane half a turn.
				if (n < 0.0) {
					rho = -rho;
					xy.x = -xy.x;
					xy.y = -xy.y;
				}
				if (ellips) {
					if ((lp.phi = pj_phi2(MyMath.Pow(rho / c, 1.0 / n, ref pj_Error), pjConsts.e, ref pj_Error)) == Double.PositiveInfinity) {
						pj_Error = -20;
						return lp;
					}
				} else
					lp.phi = 2.0 * MyMath.Atan(MyMath.Pow(c / rho, 1.0 / n, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
				// Dividing the plane angle by n gives the longitude back.
				lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
			} else {
				// rho = 0 is the apex itself, which is the pole on the side the cone opens toward;
				// the longitude there is set to 0.
				lp.lam = 0.0;
				lp.phi = n > 0.0 ? DataConst.HALFPI : -DataConst.HALFPI;
			}

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double rho;

			// The pole at the cone's apex maps to the apex; the other pole is at infinity.
			if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10) {
				if ((lp.phi * n) <= 0.0) {
					pj_Error = -20;
					return xy;
				}
				rho = 0.0;
			} else
				rho = c * (ellips ? MyMath.Pow(tsfn(lp.phi, MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, ref pj_Error), n, ref pj_Error) :
					MyMath.Pow(MyMath.Tan(DataConst.FORTPI + 0.5 * lp.phi, ref pj_Error), -n, ref pj_Error));
			// Longitude becomes the plane angle, so n = 0.5 and lam = 1.0 give 0.5 rad. lp is
			// changed in place.
			lp.lam *= n;
			xy.x = pjConsts.k0 * (rho * MyMath.Sin(lp.lam, ref pj_Error));
			xy.y = pjConsts.k0 * (rho0 - rho * MyMath.Cos(lp.lam, ref pj_Error));

			return xy;
		}


		/// <summary>
		/// Radius of the parallel relative to a: cos φ / sqrt(1 − es sin² φ), which is 1 at the
		/// equator.
		/// </summary>
		double pj_msfn(double sinphi, double cosphi, double es, ref int pj_Error)
		{
			return (cosphi / MyMath.Sqrt(1.0 - es * sinphi * sinphi, ref pj_Error));
		}


		/// <summary>
		/// Isometric-latitude term t. On a sphere (e = 0) it reduces to tan(π/4 − φ/2). The sinphi
		/// parameter is rescaled by e in place.
		/// </summary>
		double tsfn(double phi, double sinphi, double e, ref int pj_Error)
		{
			sinphi *= e;
			return (MyMath.Tan(0.5 * (DataConst.HALFPI - phi), ref pj_Error) / MyMath.Pow((1.0 - sinphi) / (1.0 + sinphi), 0.5 * e, ref pj_Error));
		}


		/// <summary>
		/// Inverts tsfn. It starts from the spherical latitude and takes corrected values until a
		/// step is within TOL. If N_ITER steps pass without that, it leaves -18 in pj_Error and
		/// returns the last estimate. The negated test also returns when dphi is NaN.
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
