/*
 * Maps longitude straight to x and latitude to tan(phi) on a sphere, with the inverse taking atan.
 * Proj only zeroes es, so Fwd and Inv use no fitted state.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Central Cylindrical, spherical form only.
	/// </summary>
	class Pj_Cc : ProjType
	{
		internal Pj_Cc(string id, string desc)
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

			// atan accepts any y, so every input maps back to a latitude strictly inside the
			// poles.
			lp.phi = MyMath.Atan(xy.y, ref pj_Error);
			lp.lam = xy.x;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// tan(phi) grows without bound towards the poles, which are refused with -20.
			if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10) {
				pj_Error = -20;
				return xy;
			}
			xy.x = lp.lam;
			// Example: phi = pi/4 gives y = 1; a refused pole returns the XY as it was created.
			xy.y = MyMath.Tan(lp.phi, ref pj_Error);

			return xy;
		}
	}
}
