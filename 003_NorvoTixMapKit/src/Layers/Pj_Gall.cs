/*
 * Converts sphere longitude/latitude to plane coordinates and back in closed form. x is
 * proportional to longitude and y to the tangent of half the latitude. Proj only forces a sphere.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Gall (Gall Stereographic), spherical form only.
	/// </summary>
	class Pj_Gall : ProjType
	{
		const double YF = 1.70710678118654752440;
		const double XF = 0.70710678118654752440;
		const double RYF = 0.58578643762690495119;
		/// <summary>
		/// RXF and RYF are the reciprocals of XF and YF, so Inv undoes Fwd by multiplying.
		/// </summary>
		const double RXF = 1.41421356237309504880;

		internal Pj_Gall(string id, string desc)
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

			lp.lam = RXF * xy.x;
			// y * RYF recovers tan(phi/2), and doubling the arctangent gives phi. For example, y =
			// 0 gives phi = 0.
			lp.phi = 2.0 * MyMath.Atan(xy.y * RYF, ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			xy.x = XF * lp.lam;
			xy.y = YF * MyMath.Tan(0.5 * lp.phi, ref pj_Error);

			return xy;
		}
	}
}
