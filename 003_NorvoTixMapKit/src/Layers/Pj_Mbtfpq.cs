/*
 * Projects spherical longitude/latitude to x/y and back, with coefficients from DataConst. Proj
 * only makes sure a PJconsts exists and sets es to 0. Fwd uses iteration to find an auxiliary
 * angle theta with sin(theta/2) + sin(theta) = C_Mbtfpq*sin(phi), then builds x from lam and a
 * cosine ratio and y from sin(theta/2). Inv gets theta back from y in closed form. It returns
 * error -20 whenever an arcsine argument exceeds 1 by more than ONETOL_Mbtfpq.
 */
using System;
//PROJ_HEAD(mbtfpq,"McBryde-Thomas Flat-Polar Quartic") "\n\tCyl, Sph\n\tFor world maps";

namespace NorvoTix.MapKit.Layers
{
	class Pj_Mbtfpq : ProjType
	{
		internal Pj_Mbtfpq(string id, string desc)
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
			double th1, c;
			int i;

			c = DataConst.C_Mbtfpq * MyMath.Sin(lp.phi, ref pj_Error);
			// Runs up to NITER20 Newton passes, where the divisor is the derivative of the left
			// side. A step smaller than EPS07 ends the loop, and using all passes keeps the last
			// phi without setting an error.
			for (i = DataConst.NITER20; i > 0; --i) {
				lp.phi -= th1 = (MyMath.Sin(0.5 * lp.phi, ref pj_Error) + MyMath.Sin(lp.phi, ref pj_Error) - c) /
					(0.5 * MyMath.Cos(0.5 * lp.phi, ref pj_Error) + MyMath.Cos(lp.phi, ref pj_Error));
				if (MyMath.Abs(th1, ref pj_Error) < DataConst.EPS07)
					break;
			}
			xy.x = DataConst.FXC_Mbtfpq * lp.lam * (1.0 + 2.0 * MyMath.Cos(lp.phi, ref pj_Error) / MyMath.Cos(0.5 * lp.phi, ref pj_Error));
			xy.y = DataConst.FYC_Mbtfpq * MyMath.Sin(0.5 * lp.phi, ref pj_Error);

			return xy;
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			double t;
			LP lp = new LP();

			lp.phi = DataConst.RYC_Mbtfpq * xy.y;
			// t holds sin(theta/2). When it is past ±1 but within ONETOL_Mbtfpq it is clamped to
			// ±1, which gives theta = ±PI, the same as 2*asin(±1).
			if (MyMath.Abs(lp.phi, ref pj_Error) > 1) {
				if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.ONETOL_Mbtfpq) {
					pj_Error = -20;
					return lp;
				}
				if (lp.phi < 0) { t = -1.0; lp.phi = -DataConst.PI; }
				else { t = 1.0; lp.phi = DataConst.PI; }
			} else
				lp.phi = 2.0 * MyMath.Asin(t = lp.phi, ref pj_Error);
			// t has to be set on both branches above, because the latitude step below adds it to
			// sin(theta).
			lp.lam = DataConst.RXC_Mbtfpq * xy.x / (1.0 + 2.0 * MyMath.Cos(lp.phi, ref pj_Error) / MyMath.Cos(0.5 * lp.phi, ref pj_Error));
			// RC_Mbtfpq times (sin(theta/2) + sin(theta)) gives the sine of the latitude. For
			// example, theta = 0 gives t = 0 and phi = 0. The result is checked against ±1 the
			// same way as before.
			lp.phi = DataConst.RC_Mbtfpq * (t + MyMath.Sin(lp.phi, ref pj_Error));
			if (MyMath.Abs(lp.phi, ref pj_Error) > 1) {
				if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.ONETOL_Mbtfpq) {
					pj_Error = -20;
					return lp;
				}
				lp.phi = lp.phi < 0 ? -DataConst.HALFPI : DataConst.HALFPI;
			} else
				lp.phi = MyMath.Asin(lp.phi, ref pj_Error);

			return lp;
		}
	}
}
