/*
 * Maps spherical longitude and latitude with y linear in latitude and x scaled by 1 + cos(phi).
 * Proj only zeroes es.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Eckert V, spherical form only.
	/// </summary>
	class Pj_Eck5 : ProjType
	{
		const double XF = 0.44101277172455148219;
		const double RXF = 2.26750802723822639137;
		const double YF = 0.88202554344910296438;
		const double RYF = 1.13375401361911319568;

		internal Pj_Eck5(string id, string desc)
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

			// RYF and RXF are the reciprocals of YF and XF, so Inv undoes Fwd exactly.
			lp.phi = RYF * xy.y;
			// The divisor uses the latitude just recovered, so phi must be computed first.
			lp.lam = RXF * xy.x / (1.0 + MyMath.Cos(lp.phi, ref pj_Error));

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// Example: at phi = 0, x is 2*XF*lam and y is 0.
			xy.x = XF * (1.0 + MyMath.Cos(lp.phi, ref pj_Error)) * lp.lam;
			xy.y = YF * lp.phi;

			return xy;
		}
	}
}
