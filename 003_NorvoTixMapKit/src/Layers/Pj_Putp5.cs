/*
 * Forward and inverse Putnins P5 projection on the sphere, keeping no state; Proj only sets es to
 * 0. y is C·phi, and x is lambda scaled by C·(A - B·sqrt(1 + D phi²)). Each parallel therefore
 * maps to a straight line, and both directions are closed form.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Putnins P5; spherical.
	/// </summary>
	class Pj_Putp5 : ProjType
	{
		private const double C = 1.01346;
		private const double D = 1.2158542;
		private const double A = 2.0;
		private const double B = 1.0;

		internal Pj_Putp5(string id, string desc)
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

			// Latitude is recovered first, because the x scale depends on it.
			lp.phi = xy.y / C;
			lp.lam = xy.x / (C * (A - B * MyMath.Sqrt(1.0 + D * lp.phi * lp.phi, ref pj_Error)));
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// At phi = pi/2, D·phi² is about 3 and the root is about 2, so with A = 2 and B = 1
			// the scale is near 0 and the pole becomes a point. Inv divides by that same scale.
			xy.x = C * lp.lam * (A - B * MyMath.Sqrt(1.0 + D * lp.phi * lp.phi, ref pj_Error));
			xy.y = C * lp.phi;
			return xy;
		}
	}
}
