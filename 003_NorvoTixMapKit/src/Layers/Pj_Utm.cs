using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Universal Transverse Mercator: the ellipsoidal Transverse Mercator of Pj_Tmerc with the
	/// central meridian of zone (or of the zone holding lon_0), k0 0.9996, false easting 500 km
	/// and, with +south, false northing 10000 km.
	/// </summary>
	class Pj_Utm : ProjType
	{
		internal Pj_Tmerc tmerc;

		internal Pj_Utm(string id, string desc)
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
			int zone;

			// Only the ellipsoidal form is defined.
			if (0 == pjConsts.es) {
				pj_Error = -34;
				return null;
			}
			pjConsts.y0 = ComFunc.GetParam(pjConsts.paras, "bsouth", ref pj_Error).i != 0 ? 10000000.0 : 0.0;
			pjConsts.x0 = 500000.0;
			if (ComFunc.GetParam(pjConsts.paras, "tzone", ref pj_Error).t) {
				// Zones are numbered 1 to 60 eastward from 180 degrees west.
				if ((zone = ComFunc.GetParam(pjConsts.paras, "izone", ref pj_Error).i) > 0 && zone <= 60) {
					--zone;
				} else {
					pj_Error = -35;
					return null;
				}
			} else {
				// Without a zone, the zone holding lon_0 is taken.
				zone = (int)MyMath.Floor((ComFunc.Adjlon(pjConsts.lam0, ref pj_Error) + DataConst.PI) * 30.0 / DataConst.PI);
				if (zone < 0)
					zone = 0;
				else if (zone >= 60)
					zone = 59;
			}
			pjConsts.lam0 = (zone + .5) * DataConst.PI / 30.0 - DataConst.PI;
			pjConsts.k0 = 0.9996;
			pjConsts.phi0 = 0.0;
			tmerc = new Pj_Tmerc(id, desc);
			return tmerc.Proj(pjConsts, ref pj_Error);
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			return tmerc.Inv(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			return tmerc.Fwd(lp, pjConsts, ref pj_Error);
		}
	}
}
