/*
 * Converts between longitude/latitude on a sphere and plane coordinates with fixed constants. Proj
 * only forces a sphere (es = 0). Fwd and Inv are closed-form inverses of each other, and both work
 * on half the latitude.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Foucaut, spherical form only.
	/// </summary>
	class Pj_Fouc : ProjType
	{
		const double C_x = 1.0;
		const double C_y = 2.0;
		/// <summary>
		/// C_p halves the latitude before the cosine-squared and tangent terms, and Inv divides by
		/// it to get the full latitude back.
		/// </summary>
		const double C_p = 0.5;

		internal Pj_Fouc(string id, string desc)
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
			double c;

			// c is the cosine of the halved latitude, taken before it is doubled back.
			lp.phi = MyMath.Atan(xy.y / C_y, ref pj_Error);
			c = MyMath.Cos(lp.phi, ref pj_Error);
			lp.phi /= C_p;
			// Worked case: y = 0 gives phi = 0 and c = 1, so lam = x / C_x.
			lp.lam = xy.x / (C_x * MyMath.Cos(lp.phi, ref pj_Error) * c * c);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double c;

			// x takes the cosine of the full latitude before lp.phi is halved in place, so moving
			// the halving earlier would change x.
			xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
			lp.phi *= C_p;
			c = MyMath.Cos(lp.phi, ref pj_Error);
			xy.x *= c * c;
			xy.y = C_y * MyMath.Tan(lp.phi, ref pj_Error);

			return xy;
		}
	}
}
