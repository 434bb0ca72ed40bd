/*
 * Maps longitude and latitude on a sphere to plane coordinates and back with a sine-family
 * pseudocylindrical formula. Proj fills the three scale fields from P and Q and zeroes es. Fwd and
 * Inv read those fields, so Proj must run first; until then the fields are zero.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Kavraisky V (sphere), a pseudocylindrical projection of the sine family with p = 1.50488
	/// and q = 1.35439.
	/// </summary>
	class Pj_Kav5 : ProjType
	{
		private const double P = 1.50488;
		private const double Q = 1.35439;

		private double C_x;
		private double C_y;
		private double C_p;

		internal Pj_Kav5(string id, string desc)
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
			// With the given P and Q, C_x = Q / P is about 0.9000, C_y equals P, and C_p = 1 / Q
			// is about 0.7383.
			C_x = Q / P;
			C_y = P;
			C_p = 1.0 / Q;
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

			// This undoes Fwd. asin(y / p) gives phi / q, c keeps its cosine for the final
			// longitude scaling, and dividing by C_p restores phi.
			xy.y /= C_y;
			c = MyMath.Cos(lp.phi = ComFunc.aasin(xy.y, ref pj_Error), ref pj_Error);
			lp.phi /= C_p;
			lp.lam = xy.x / (C_x * MyMath.Cos(lp.phi, ref pj_Error));
			lp.lam *= c;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
			xy.y = C_y;
			lp.phi *= C_p;
			// x = C_x lam cos(phi) / cos(phi / q), y = p sin(phi / q).
			xy.x /= MyMath.Cos(lp.phi, ref pj_Error);
			xy.y *= MyMath.Sin(lp.phi, ref pj_Error);

			return xy;
		}
	}
}
