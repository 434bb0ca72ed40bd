/*
 * Passes coordinates through unchanged. Proj flags the parameter object as geocentric and zeroes
 * its false easting and northing.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Geocentric: Fwd and Inv pass longitude and latitude through; the transform turns them into
	/// earth-centred coordinates.
	/// </summary>
	class Pj_Geocent : ProjType
	{
		internal Pj_Geocent(string id, string desc)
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
			// These values are written onto the object Proj returns, replacing any x0 and y0 the
			// caller gave, so the identity output is not shifted.
			pjConsts.isGeocent = true;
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

			lp.phi = xy.y;
			lp.lam = xy.x;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// x receives longitude and y latitude, in whatever units were passed in.
			xy.x = lp.lam;
			xy.y = lp.phi;

			return xy;
		}
	}
}
