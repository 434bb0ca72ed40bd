/*
 * Projects the sphere onto ovals set by m and n. Proj reads n, m and theta and keeps the sine and
 * cosine of phi0, along with the halves and reciprocals of m and n, in fields. Fwd takes the
 * azimuth from the centre, turned by theta, and the sine of half the distance, splits them into
 * the angles M and N, and forms x and y from m and n. Inv undoes these steps in reverse order and
 * ends with the spherical direct problem from the centre.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Oblated equal-area (sphere): ovals shaped by the positive parameters m and n, turned by
	/// theta about the centre lat_0, lon_0.
	/// </summary>
	class Pj_Oea : ProjType
	{
		/// <summary>
		/// Derived factors: with m = 2, rm = 0.5, two_r_m = 1 and hm = 1.
		/// </summary>
		private double theta;
		private double m;
		private double n;
		private double two_r_m;
		private double two_r_n;
		private double rm;
		private double rn;
		private double hm;
		private double hn;
		private double cp0;
		private double sp0;

		internal Pj_Oea(string id, string desc)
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
			// n is read first; if it is zero or less, the || skips reading m. Either failure sets
			// error -39 and returns null.
			if (((n = ComFunc.GetParam(pjConsts.paras, "dn", ref pj_Error).f) <= 0.0) ||
				((m = ComFunc.GetParam(pjConsts.paras, "dm", ref pj_Error).f) <= 0.0)) {
				pj_Error = -39;
				return null;
			}
			theta = ComFunc.GetParam(pjConsts.paras, "rtheta", ref pj_Error).f;
			sp0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
			cp0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
			rn = 1.0 / n;
			rm = 1.0 / m;
			two_r_n = 2.0 * rn;
			two_r_m = 2.0 * rm;
			hm = 0.5 * m;
			hn = 0.5 * n;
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
			double N, M, xp, yp, z, Az, cz, sz, cAz;

			N = hn * ComFunc.aasin(xy.y * rn, ref pj_Error);
			M = hm * ComFunc.aasin(xy.x * rm * MyMath.Cos(N * two_r_n, ref pj_Error) / MyMath.Cos(N, ref pj_Error), ref pj_Error);
			// xp and yp rebuild 2 sin(z/2) times the sine and cosine of the turned azimuth, so
			// Hypot gives back the distance z.
			xp = 2.0 * MyMath.Sin(M, ref pj_Error);
			yp = 2.0 * MyMath.Sin(N, ref pj_Error) * MyMath.Cos(M * two_r_m, ref pj_Error) / MyMath.Cos(M, ref pj_Error);
			cAz = MyMath.Cos(Az = ComFunc.aatan2(xp, yp, ref pj_Error) - theta, ref pj_Error);
			z = 2.0 * ComFunc.aasin(0.5 * MyMath.Hypot(xp, yp), ref pj_Error);
			sz = MyMath.Sin(z, ref pj_Error);
			cz = MyMath.Cos(z, ref pj_Error);
			lp.phi = ComFunc.aasin(sp0 * cz + cp0 * sz * cAz, ref pj_Error);
			lp.lam = ComFunc.aatan2(sz * MyMath.Sin(Az, ref pj_Error), cp0 * cz - sp0 * sz * cAz, ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double Az, M, N, cp, sp, cl, shz;

			// Az is the azimuth from the centre and shz the sine of half the distance to it.
			cp = MyMath.Cos(lp.phi, ref pj_Error);
			sp = MyMath.Sin(lp.phi, ref pj_Error);
			cl = MyMath.Cos(lp.lam, ref pj_Error);
			Az = ComFunc.aatan2(cp * MyMath.Sin(lp.lam, ref pj_Error), cp0 * sp - sp0 * cp * cl, ref pj_Error) + theta;
			shz = MyMath.Sin(0.5 * ComFunc.aacos(sp0 * sp + cp0 * cp * cl, ref pj_Error), ref pj_Error);
			M = ComFunc.aasin(shz * MyMath.Sin(Az, ref pj_Error), ref pj_Error);
			N = ComFunc.aasin(shz * MyMath.Cos(Az, ref pj_Error) * MyMath.Cos(M, ref pj_Error) / MyMath.Cos(M * two_r_m, ref pj_Error), ref pj_Error);
			// With n = 2, two_r_n = 1 and y = 2 sin(N).
			xy.y = n * MyMath.Sin(N * two_r_n, ref pj_Error);
			xy.x = m * MyMath.Sin(M * two_r_m, ref pj_Error) * MyMath.Cos(N, ref pj_Error) / MyMath.Cos(N * two_r_n, ref pj_Error);

			return xy;
		}
	}
}
