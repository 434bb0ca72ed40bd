using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Geographic coordinates (the "longlat" label): no projection. Proj marks the system as
	/// lat/long; Fwd and Inv pass lam and phi through, divided by and multiplied by a, so that
	/// the engine's scaling by a leaves them in radians.
	/// </summary>
	class Pj_Longlat : ProjType
	{
		internal Pj_Longlat(string id, string desc)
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
			pjConsts.isLatlong = true;
			pjConsts.x0 = 0.0;
			pjConsts.y0 = 0.0;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			lp.phi = xy.y * pjConsts.a;
			lp.lam = xy.x * pjConsts.a;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			xy.x = lp.lam / pjConsts.a;
			xy.y = lp.phi / pjConsts.a;

			return xy;
		}
	}
}
