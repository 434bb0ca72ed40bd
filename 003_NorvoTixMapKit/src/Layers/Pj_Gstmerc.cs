/*
 * Converts ellipsoidal longitude/latitude to plane coordinates in two stages, a conformal mapping
 * onto a sphere and then a transverse Mercator of that sphere, and back. Proj derives the sphere
 * constants and the northing offset from phi0, es, e and k0 and keeps them in fields. Fwd and Inv
 * use those fields together with the helpers tsfn and phi2, so Proj must run first.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Gauss-Schreiber Transverse Mercator (conformal sphere, then spherical Mercator),
	/// ellipsoidal.
	/// </summary>
	class Pj_Gstmerc : ProjType
	{
		double phic;
		double c;
		double n1;
		double n2;
		/// <summary>
		/// YS = -n2 phic puts phi0 on the central meridian at y = 0. There Ls is the isometric
		/// latitude of phic, whose sinh is tan(phic), so the arctangent term becomes n2 phic and
		/// cancels YS.
		/// </summary>
		double YS;

		internal Pj_Gstmerc(string id, string desc)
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
			double sinphi0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
			double cosphi0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);

			// n1 and c map the ellipsoid conformally onto the sphere, phic being the image of phi0;
			// n2 is the sphere's radius scaled by k0.
			n1 = MyMath.Sqrt(1.0 + pjConsts.es * MyMath.Pow(cosphi0, 4.0, ref pj_Error) / (1.0 - pjConsts.es), ref pj_Error);
			phic = MyMath.Asin(sinphi0 / n1, ref pj_Error);
			c = MyMath.Log(tsfn(-phic, 0.0, 0.0, ref pj_Error), ref pj_Error) - n1 * MyMath.Log(tsfn(-pjConsts.phi0, -sinphi0, pjConsts.e, ref pj_Error), ref pj_Error);
			n2 = pjConsts.k0 * MyMath.Sqrt(1.0 - pjConsts.es, ref pj_Error) / (1.0 - pjConsts.es * sinphi0 * sinphi0);
			YS = -n2 * phic;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double L, LC, sinC;

			// Reverses the spherical transverse Mercator. L is the sphere longitude, sinC the sine
			// of the sphere latitude, and LC its isometric latitude.
			L = MyMath.Atan(MyMath.Sinh(xy.x / n2, ref pj_Error) / MyMath.Cos((xy.y - YS) / n2, ref pj_Error), ref pj_Error);
			sinC = MyMath.Sin((xy.y - YS) / n2, ref pj_Error) / MyMath.Cosh(xy.x / n2, ref pj_Error);
			LC = MyMath.Log(tsfn(-MyMath.Asin(sinC, ref pj_Error), 0.0, 0.0, ref pj_Error), ref pj_Error);
			lp.lam = L / n1;
			// exp of the ellipsoid's isometric latitude equals the tsfn of the negated latitude,
			// which is why phi2's result is negated.
			lp.phi = -phi2(MyMath.Exp((LC - c) / n1, ref pj_Error), pjConsts.e, ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double L, Ls, sinLs1, Ls1;

			// L and Ls are longitude and isometric latitude on the sphere; the transverse
			// Mercator of the sphere follows.
			L = n1 * lp.lam;
			Ls = c + n1 * MyMath.Log(tsfn(-lp.phi, -MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, ref pj_Error), ref pj_Error);
			sinLs1 = MyMath.Sin(L, ref pj_Error) / MyMath.Cosh(Ls, ref pj_Error);
			Ls1 = MyMath.Log(tsfn(-MyMath.Asin(sinLs1, ref pj_Error), 0.0, 0.0, ref pj_Error), ref pj_Error);
			xy.x = n2 * Ls1;
			xy.y = YS + n2 * MyMath.Atan(MyMath.Sinh(Ls, ref pj_Error) / MyMath.Cos(L, ref pj_Error), ref pj_Error);

			return xy;
		}


		/// <summary>
		/// Called with a negated latitude and sine, it returns tan(pi/4 + phi/2) times the
		/// eccentricity factor, and its log is the isometric latitude. With e = 0 the factor is 1.
		/// </summary>
		double tsfn(double phi, double sinphi, double e, ref int pj_Error)
		{
			sinphi *= e;
			return (MyMath.Tan(0.5 * (DataConst.HALFPI - phi), ref pj_Error) / MyMath.Pow((1.0 - sinphi) / (1.0 + sinphi), 0.5 * e, ref pj_Error));
		}


		/// <summary>
		/// Fixed-point iteration for latitude from ts, for at most N_ITER steps. It stops once the
		/// change is within TOL; otherwise it sets -18 and returns the last estimate.
		/// </summary>
		double phi2(double ts, double e, ref int pj_Error)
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
