/*
 * Maps spherical coordinates through t = tan(phi/2): y is a fixed multiple of t, and x scales lam
 * by sqrt(1 - t^2). Proj only zeroes es.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Fahey, spherical form only.
	/// </summary>
	class Pj_Fahey : ProjType
	{
		const double TOL = 1e-6;

		internal Pj_Fahey(string id, string desc)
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

			// Dividing y by the same factor recovers t, stored back in xy.y.
			lp.phi = 2.0 * MyMath.Atan(xy.y /= 1.819152, ref pj_Error);
			// xy.y becomes 1 - tan^2(phi/2); near the poles it vanishes and the longitude is 0.
			lp.lam = MyMath.Abs(xy.y = 1.0 - xy.y * xy.y, ref pj_Error) < TOL ? 0.0 : xy.x / (0.819152 * MyMath.Sqrt(xy.y, ref pj_Error));

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// xy.x briefly holds t; its square feeds asqrt before x is overwritten.
			xy.x = MyMath.Tan(0.5 * lp.phi, ref pj_Error);
			xy.y = 1.819152 * xy.x;
			// Example: phi = 0 gives t = 0, y = 0 and x = 0.819152*lam, which Inv divides back to
			// lam.
			xy.x = 0.819152 * lp.lam * ComFunc.asqrt(1.0 - xy.x * xy.x, ref pj_Error);

			return xy;
		}
	}
}
