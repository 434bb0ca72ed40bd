/*
 * Maps longitude and latitude linearly to x and y, with x scaled by rc and y measured from phi0.
 * Proj must run first: it sets rc = cos(lat_ts) and zeroes es, and Fwd and Inv then undo each
 * other.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Equidistant Cylindrical (Plate Carree), spherical form only.
	/// </summary>
	class Pj_Eqc : ProjType
	{
		double rc;

		internal Pj_Eqc(string id, string desc)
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
			// A missing or empty lat_ts leaves 0, so rc = 1 and x equals lam.
			double lat_ts = 0.0;
			if (pjConsts.paras.ContainsKey("lat_ts") && !string.IsNullOrEmpty(pjConsts.paras["lat_ts"]))
				lat_ts = ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f;
			// A true-scale latitude at or past a pole has no positive scale and is refused with -24.
			if ((rc = MyMath.Cos(lat_ts, ref pj_Error)) <= 0.0) {
				pj_Error = -24;
				return null;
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

			lp.lam = xy.x / rc;
			lp.phi = xy.y + pjConsts.phi0;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// Example with lat_ts = pi/3: rc = 0.5, so lam = 1 gives x = 0.5, and Inv divides it
			// back to 1.
			xy.x = rc * lp.lam;
			xy.y = lp.phi - pjConsts.phi0;

			return xy;
		}
	}
}
