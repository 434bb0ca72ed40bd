using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Winkel I; spherical. Parameter lat_ts, the latitude of true scale.
	/// </summary>
	class Pj_Wink1 : ProjType
	{
		internal double cosphi1;

		internal Pj_Wink1(string id, string desc)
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
			double rlat_ts = 0.0;

			// Without a non-empty lat_ts entry whose t lookup holds, rlat_ts stays 0 and cosphi1
			// is 1.
			if (pjConsts.paras.ContainsKey("lat_ts") && !string.IsNullOrEmpty(pjConsts.paras["lat_ts"])) {
				if (ComFunc.GetParam(pjConsts.paras, "tlat_ts", ref pj_Error).t)
					rlat_ts = ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f;
			}
			cosphi1 = MyMath.Cos(rlat_ts, ref pj_Error);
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
			lp.lam = 2.0 * xy.x / (cosphi1 + MyMath.Cos(lp.phi, ref pj_Error));
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// With cosphi1 1 the equator gives x = lam and a pole gives x = lam / 2.
			xy.x = .5 * lp.lam * (cosphi1 + MyMath.Cos(lp.phi, ref pj_Error));
			xy.y = lp.phi;
			return xy;
		}
	}
}
