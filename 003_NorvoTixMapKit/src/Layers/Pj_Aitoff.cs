using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Aitoff, spherical form only.
	/// </summary>
	class Pj_Aitoff : ProjType
	{
		internal Pj_Aitoff(string id, string desc)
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
			double c_rh, sinc, cosc;

			// Halving x gives the equatorial azimuthal equidistant of the half-longitude globe,
			// whose inverse is closed; c_rh is the angular distance from the centre. The map is
			// the disc c_rh <= pi/2 there, and points outside it are refused.
			xy.x *= 0.5;
			if ((c_rh = MyMath.Hypot(xy.x, xy.y)) > DataConst.HALFPI) {
				if (c_rh - DataConst.EPS10 > DataConst.HALFPI) {
					pj_Error = -20;
					return lp;
				}
				c_rh = DataConst.HALFPI;
			} else if (c_rh < DataConst.EPS10) {
				return lp;
			}
			sinc = MyMath.Sin(c_rh, ref pj_Error);
			cosc = MyMath.Cos(c_rh, ref pj_Error);
			lp.phi = ComFunc.aasin(xy.y * sinc / c_rh, ref pj_Error);
			lp.lam = 2.0 * MyMath.Atan2(xy.x * sinc, cosc * c_rh, ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double c, d;

			// d is the angular distance from the centre of the half-longitude globe.
			if ((d = MyMath.Acos(MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Cos(c = 0.5 * lp.lam, ref pj_Error), ref pj_Error)) != 0.0) {
				xy.y = 1.0 / MyMath.Sin(d, ref pj_Error);
				xy.x = 2.0 * d * MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Sin(c, ref pj_Error) * xy.y;
				xy.y *= d * MyMath.Sin(lp.phi, ref pj_Error);
			} else {
				xy.x = xy.y = 0.0;
			}

			return xy;
		}
	}
}
