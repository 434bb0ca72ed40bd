/*
 * Projects the sphere to the Ortelius oval, forward only. y is the latitude and x lies on circular
 * arcs; Proj does nothing but clear es.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Ortelius Oval; spherical, forward only.
	/// </summary>
	class Pj_Ortel : ProjType
	{
		/* (pi/2)^2 */
		private const double HLFPI2 = 2.46740110027233965467;
		private const double EPS = 1e-10;

		internal Pj_Ortel(string id, string desc)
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
			throw new Exception("The method or operation is not implemented.");
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double ax, f;

			xy.y = lp.phi;
			if ((ax = MyMath.Abs(lp.lam, ref pj_Error)) >= EPS) {
				// Beyond 90 degrees of longitude the meridians are semicircles shifted outward.
				if (ax >= DataConst.HALFPI) {
					// Adding EPS keeps the root's argument from dropping below zero through
					// rounding at the poles; at lam = pi/2 and phi = 0, x = pi/2.
					xy.x = MyMath.Sqrt(HLFPI2 - lp.phi * lp.phi + EPS, ref pj_Error) + ax - DataConst.HALFPI;
				} else {
					// f is the radius of the circle through (ax, 0) and (0, ±pi/2), centred at (ax
					// - f, 0). At ax = pi/4, f = 0.5 * (3.142 + 0.785) = 1.963, and x = ax on the
					// equator.
					f = 0.5 * (HLFPI2 / ax + ax);
					xy.x = ax - f + MyMath.Sqrt(f * f - xy.y * xy.y, ref pj_Error);
				}
				if (lp.lam < 0.0)
					xy.x = -xy.x;
			} else {
				xy.x = 0.0;
			}
			return xy;
		}
	}
}
