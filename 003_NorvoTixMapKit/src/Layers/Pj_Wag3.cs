/*
 * Wagner III on the sphere: Proj derives C_x from the true-scale latitude, then Fwd keeps y = phi
 * and narrows x by cos(2 phi / 3), and Inv divides that back out.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Wagner III; spherical. Parameter lat_ts, the latitude of true scale.
	/// </summary>
	class Pj_Wag3 : ProjType
	{
		private const double TWOTHIRD = 0.6666666666666666666667;

		/// <summary>
		/// Set only by Proj; Fwd and Inv read it.
		/// </summary>
		internal double C_x;

		internal Pj_Wag3(string id, string desc)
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
			double ts = 0.0;

			// The entry must exist and be non-empty, then the t lookup gates reading the f value;
			// otherwise ts stays 0.
			if (pjConsts.paras.ContainsKey("lat_ts") && !string.IsNullOrEmpty(pjConsts.paras["lat_ts"])) {
				if (ComFunc.GetParam(pjConsts.paras, "tlat_ts", ref pj_Error).t)
					ts = ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f;
			}
			// With ts 0 C_x is 1, and x at a pole is half of x at the equator since cos(pi/3) =
			// 0.5.
			C_x = MyMath.Cos(ts, ref pj_Error) / MyMath.Cos(2.0 * ts / 3.0, ref pj_Error);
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

			lp.phi = xy.y;
			lp.lam = xy.x / (C_x * MyMath.Cos(TWOTHIRD * lp.phi, ref pj_Error));
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			xy.x = C_x * lp.lam * MyMath.Cos(TWOTHIRD * lp.phi, ref pj_Error);
			xy.y = lp.phi;
			return xy;
		}
	}
}
