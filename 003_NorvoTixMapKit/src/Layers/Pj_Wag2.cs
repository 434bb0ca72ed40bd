/*
 * Wagner II on the sphere: Fwd maps phi through theta = asin(C_p1 sin(C_p2 phi)) and scales lam by
 * cos(theta); Inv undoes the steps in reverse, and Proj only sets es to 0.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Wagner II; spherical.
	/// </summary>
	class Pj_Wag2 : ProjType
	{
		private const double C_x = 0.92483;
		private const double C_y = 1.38725;
		private const double C_p1 = 0.88022;
		private const double C_p2 = 0.88550;

		internal Pj_Wag2(string id, string desc)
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

			lp.phi = xy.y / C_y;
			// lam must be taken while lp.phi still holds theta, before the next line turns it into
			// the latitude.
			lp.lam = xy.x / (C_x * MyMath.Cos(lp.phi, ref pj_Error));
			lp.phi = ComFunc.aasin(MyMath.Sin(lp.phi, ref pj_Error) / C_p1, ref pj_Error) / C_p2;
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// At phi 0 theta is 0, so x = C_x lam and y = 0.
			lp.phi = ComFunc.aasin(C_p1 * MyMath.Sin(C_p2 * lp.phi, ref pj_Error), ref pj_Error);
			xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
			xy.y = C_y * lp.phi;
			return xy;
		}
	}
}
