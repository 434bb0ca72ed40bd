/*
 * Maps spherical longitude and latitude to the plane and back with Kavraisky VII. Latitude passes
 * straight to y, and x is longitude scaled by a width that narrows away from the equator. Every
 * scale term is a constant, so Proj only zeroes es.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Kavraisky VII (sphere): y = phi, x = (sqrt(3)/2) lam sqrt(1 - 3 phi^2 / pi^2).
	/// </summary>
	class Pj_Kav7 : ProjType
	{
		private const double C_x = 0.8660254037844;
		private const double C_y = 1.0;
		private const double A = 0.0;
		private const double B = 0.30396355092701331433;

		internal Pj_Kav7(string id, string desc)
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
			// The width shrinks to zero at |phi| = pi/sqrt(3); there no longitude can be recovered.
			denominator = C_x * (A + ComFunc.asqrt(1.0 - B * lp.phi * lp.phi, ref pj_Error));
			// A zero width makes lam positive infinity instead of dividing by zero. For example,
			// phi = 0 gives the width C_x, so lam = x / C_x.
			if (denominator == 0.0)
				lp.lam = double.PositiveInfinity;
			else
				lp.lam = xy.x / denominator;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			xy.y = C_y * lp.phi;
			// At phi = 0 the root is 1, so x = C_x lam. A adds nothing while it is zero.
			xy.x = C_x * lp.lam * (A + ComFunc.asqrt(1.0 - B * lp.phi * lp.phi, ref pj_Error));

			return xy;
		}
	}
}
