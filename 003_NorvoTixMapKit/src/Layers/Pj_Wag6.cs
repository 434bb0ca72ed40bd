/*
 * Wagner VI on the sphere: y scales phi and x scales lam by sqrt(1 - 3 phi^2 / pi^2); Inv reverses
 * this, and Proj only sets es to 0.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Wagner VI; spherical.
	/// </summary>
	class Pj_Wag6 : ProjType
	{
		private const double C_x = 0.94745;
		private const double C_y = 0.94745;
		/* 3 / pi^2 */
		private const double B = 0.30396355092701331433;

		internal Pj_Wag6(string id, string desc)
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
			double denominator;

			lp.phi = xy.y / C_y;
			denominator = C_x * ComFunc.asqrt(1.0 - B * lp.phi * lp.phi, ref pj_Error);
			// A zero denominator yields positive infinity instead of a division; for |phi| up to
			// pi/2 the root's argument stays at least 0.25.
			lp.lam = denominator == 0.0 ? double.PositiveInfinity : xy.x / denominator;
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			xy.y = C_y * lp.phi;
			// At a pole the root is 0.5, so the pole line is half as long as the equator.
			xy.x = C_x * lp.lam * ComFunc.asqrt(1.0 - B * lp.phi * lp.phi, ref pj_Error);
			return xy;
		}
	}
}
