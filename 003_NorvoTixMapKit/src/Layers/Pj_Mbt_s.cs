/*
 * Converts between longitude/latitude and x/y on a sphere, using either a sine form or a tangent
 * form chosen by tan_mode. Proj must run before Fwd or Inv, because the constructor leaves C_x,
 * C_y and C_p at Double.MinValue. Proj sets them to fixed values with tan_mode 0, so the sine form
 * is used unless tan_mode is changed later. Fwd scales latitude by C_p before taking the sine or
 * tangent, and Inv undoes the same steps in reverse order.
 */
using System;
//PROJ_HEAD(mbt_s, "McBryde-Thomas Flat-Pole Sine (No. 1)") "\n\tPCyl, Sph\n\tFor world maps.";

namespace NorvoTix.MapKit.Layers
{
	class Pj_Mbt_s : ProjType
	{

		internal double C_x;
		internal double C_y;
		internal double C_p;

		internal int tan_mode;

		internal Pj_Mbt_s(string id, string desc)
		{
			C_x = Double.MinValue;
			C_y = Double.MinValue;
			C_p = Double.MinValue;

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
			pjConsts.es = 0;

			this.C_x = 0.9169370277078085;
			this.C_y = 1.48875;
			this.C_p = 0.732552432440352;
			this.tan_mode = 0;

			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// x uses the cosine of the unscaled latitude, so this line must stay before phi is
			// multiplied by C_p.
			xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
			xy.y = C_y;
			lp.phi *= C_p;

			double c = MyMath.Cos(lp.phi, ref pj_Error);
			if (tan_mode != 0) {
				xy.x *= c * c;
				xy.y *= MyMath.Tan(lp.phi, ref pj_Error);
			} else {
				// In the sine form with phi = 1.5708, C_p*phi = 1.1507 and sin = 0.9131, so y ≈
				// 1.48875*0.9131 ≈ 1.359, and x is about 0 because cos(1.5708) is about 0.
				xy.x /= c;
				xy.y *= MyMath.Sin(lp.phi, ref pj_Error);
			}

			return xy;
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			xy.y /= C_y;
			if (tan_mode != 0) {
				lp.phi = MyMath.Atan(xy.y, ref pj_Error);
			} else {
				lp.phi = ComFunc.aasin(xy.y, ref pj_Error);
			}
			// c is the cosine of the scaled angle, taken before dividing by C_p, so it matches the
			// factor Fwd applied to x. The longitude step then removes both cosine factors.
			double c = MyMath.Cos(lp.phi, ref pj_Error);
			lp.phi /= C_p;
			lp.lam = xy.x / (C_x * MyMath.Cos(lp.phi, ref pj_Error));
			if (tan_mode != 0)
				lp.lam /= c * c;
			else
				lp.lam *= c;

			return lp;
		}
	}
}
