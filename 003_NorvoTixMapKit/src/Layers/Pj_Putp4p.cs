/*
 * Forward and inverse Putnins P4' projection on the sphere. Proj only forces es to 0, so Fwd and
 * Inv depend on nothing but the constants C_x and C_y. Fwd replaces latitude with an auxiliary
 * angle, then uses a third of that angle for both x and y. Inv undoes these steps in reverse
 * order.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Putnins P4'; spherical.
	/// </summary>
	class Pj_Putp4p : ProjType
	{
		private const double C_x = 0.874038744;
		private const double C_y = 3.883251825;

		internal Pj_Putp4p(string id, string desc)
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

			// y / C_y gives back the third-angle. x is divided by the cosines of that angle and of
			// three times it, and the last aasin undoes the forward sine scaling.
			lp.phi = ComFunc.aasin(xy.y / C_y, ref pj_Error);
			lp.lam = xy.x * MyMath.Cos(lp.phi, ref pj_Error) / C_x;
			lp.phi *= 3.0;
			lp.lam /= MyMath.Cos(lp.phi, ref pj_Error);
			lp.phi = ComFunc.aasin(1.13137085 * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// lp.phi is reused as scratch and holds the auxiliary angle from here on.
			lp.phi = ComFunc.aasin(0.883883476 * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
			xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
			// x is divided by the cosine of a third of the auxiliary angle, which then gives y.
			xy.x /= MyMath.Cos(lp.phi *= 0.333333333333333, ref pj_Error);
			xy.y = C_y * MyMath.Sin(lp.phi, ref pj_Error);
			return xy;
		}
	}
}
