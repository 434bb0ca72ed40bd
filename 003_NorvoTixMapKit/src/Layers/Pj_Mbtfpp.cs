/*
 * Converts spherical longitude/latitude to x/y and back through an auxiliary angle, taking its
 * coefficients from DataConst. Proj only makes sure a PJconsts exists and sets es to 0. Fwd maps
 * latitude to the auxiliary angle with an arcsine and builds x and y from multiples of it. Inv
 * reverses those steps and twice checks an arcsine argument that may land just past ±1.
 */
using System;

//PROJ_HEAD(mbtfpp, "McBride-Thomas Flat-Polar Parabolic") "\n\tCyl, Sph&Ell\n\tFor world maps";

namespace NorvoTix.MapKit.Layers
{
	class Pj_Mbtfpp : ProjType
	{
		internal Pj_Mbtfpp(string id, string desc)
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
			pjConsts.es = 0;

			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// lp.phi is replaced by the auxiliary angle asin(CS_Mbtfpp*sin(phi)), so x and y then
			// depend only on it and on lam.
			lp.phi = MyMath.Asin(DataConst.CS_Mbtfpp * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
			xy.x = DataConst.FXC_Mbtfpp * lp.lam * (2.0 * MyMath.Cos(DataConst.C23_Mbtfpp * lp.phi, ref pj_Error) - 1.0);
			xy.y = DataConst.FYC_Mbtfpp * MyMath.Sin(DataConst.C13_Mbtfpp * lp.phi, ref pj_Error);

			return xy;
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			lp.phi = xy.y / DataConst.FYC_Mbtfpp;

			// A value at or past ±1 but within ONEEPS_Mbtfpp is treated as rounding and clamped to
			// ±HALFPI. Anything beyond that sets pj_Error to -20 and returns lp before lam is
			// computed.
			if (MyMath.Abs(lp.phi, ref pj_Error) >= 1) {
				if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.ONEEPS_Mbtfpp) {
					pj_Error = -20;
					return lp;
				} else
					lp.phi = lp.phi < 0 ? -DataConst.HALFPI : DataConst.HALFPI;
			} else
				lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
			// The assignment inside the call multiplies the recovered angle by 3 in place, so the
			// cosine here and the sine on the next line both see the tripled value.
			lp.lam = xy.x / (DataConst.FXC_Mbtfpp * (2.0 * MyMath.Cos(DataConst.C23_Mbtfpp * (lp.phi *= 3.0), ref pj_Error) - 1.0));
			// Dividing by CS_Mbtfpp undoes the forward sine scaling. The result gets the same
			// clamp-or-error test before the final arcsine gives latitude.
			if (MyMath.Abs(lp.phi = MyMath.Sin(lp.phi, ref pj_Error) / DataConst.CS_Mbtfpp, ref pj_Error) >= 1.0) {
				if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.ONEEPS_Mbtfpp) {
					pj_Error = -20;
					return lp;
				} else
					lp.phi = lp.phi < 0 ? -DataConst.HALFPI : DataConst.HALFPI;
			} else
				lp.phi = MyMath.Asin(lp.phi, ref pj_Error);

			return lp;
		}
	}
}
