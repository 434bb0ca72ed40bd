/*
 * Projects spherical coordinates onto a cone fitted to two standard parallels. Proj must run
 * first: it checks tlat_1 and tlat_2, then sets n, the apex radius rho_c and rho_0 at phi0 from
 * the half-difference and half-sum of the parallels. Fwd and Inv invert each other using only
 * those fields.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Euler conic, spherical form only; lat_1 and lat_2 are required.
	/// </summary>
	class Pj_Euler : ProjType
	{
		double n;
		double rho_c;
		double rho_0;
		double sig;

		internal Pj_Euler(string id, string desc)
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
			double p1, p2, del;

			// Both standard parallels must be given (-41); they must differ and not be symmetric
			// about the equator (-42).
			if (ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).i == 0 ||
			    ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).i == 0) {
				pj_Error = -41;
				return null;
			}
			p1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
			p2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
			del = 0.5 * (p2 - p1);
			sig = 0.5 * (p2 + p1);
			if (MyMath.Abs(del, ref pj_Error) < DataConst.EPS10 || MyMath.Abs(sig, ref pj_Error) < DataConst.EPS10) {
				pj_Error = -42;
				return null;
			}
			// Example with parallels 0 and pi/2: sig = del = pi/4 and n = 0.5/(pi/4), about 0.637;
			// del is then halved to pi/8, so rho_c is about 0.948 + 0.785 = 1.733.
			n = MyMath.Sin(sig, ref pj_Error) * MyMath.Sin(del, ref pj_Error) / del;
			del *= 0.5;
			rho_c = del / (MyMath.Tan(del, ref pj_Error) * MyMath.Tan(sig, ref pj_Error)) + sig;
			rho_0 = rho_c - pjConsts.phi0;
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
			double rho;

			xy.y = rho_0 - xy.y;
			rho = MyMath.Hypot(xy.x, xy.y);
			// Negative n flips rho and both offsets so that atan2 measures the angle as Fwd did.
			if (n < 0.0) {
				rho = -rho;
				xy.x = -xy.x;
				xy.y = -xy.y;
			}
			lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
			lp.phi = rho_c - rho;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double rho;

			// Each equal step in latitude changes the radius by the same amount.
			rho = rho_c - lp.phi;
			xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
			xy.y = rho_0 - rho * MyMath.Cos(lp.lam, ref pj_Error);

			return xy;
		}
	}
}
