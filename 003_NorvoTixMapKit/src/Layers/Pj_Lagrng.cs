/*
 * Projects spherical longitude and latitude onto the Lagrange conformal circle and back. Proj
 * reads W (default 2) and lat_1 and stores the derived factors a1, a2, hrw, hw, rw and w. It
 * rejects W <= 0 with -27 and lat_1 at a pole with -22, returning null in both cases. Fwd and Inv
 * use only those fields, map the poles directly to y = +-2, and set -20 where their denominator
 * nears zero.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Lagrange conformal (sphere): the world in a circle of radius 2. W (default 2) sets the
	/// longitude spread and lat_1 the parallel that maps to a straight line.
	/// </summary>
	class Pj_Lagrng : ProjType
	{
		private const double TOL = 1.0e-10;

		private double a1;
		private double a2;
		private double hrw;
		private double hw;
		private double rw;
		private double w;

		internal Pj_Lagrng(string id, string desc)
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
			double sin_phi1;

			if (ComFunc.GetParam(pjConsts.paras, "tW", ref pj_Error).t)
				w = ComFunc.GetParam(pjConsts.paras, "dW", ref pj_Error).f;
			else
				w = 2.0;
			if (w <= 0.0) {
				pj_Error = -27;
				return null;
			}
			// With the default W = 2, hw = 1, rw = 0.5 and hrw = 0.25.
			hw = 0.5 * w;
			rw = 1.0 / w;
			hrw = 0.5 * rw;
			sin_phi1 = MyMath.Sin(ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f, ref pj_Error);
			if (MyMath.Abs(MyMath.Abs(sin_phi1, ref pj_Error) - 1.0, ref pj_Error) < TOL) {
				pj_Error = -22;
				return null;
			}
			// a1 cancels v's latitude term at lat_1, so v = 1 there and Fwd gives y = 0. lat_1 = 0
			// gives a1 = a2 = 1.
			a1 = MyMath.Pow((1.0 - sin_phi1) / (1.0 + sin_phi1), hrw, ref pj_Error);
			a2 = a1 * a1;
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
			double c, x2, y2p, y2m;

			// The poles sit at y = +-2 on the central meridian.
			if (MyMath.Abs(MyMath.Abs(xy.y, ref pj_Error) - 2.0, ref pj_Error) < TOL) {
				lp.phi = xy.y < 0 ? -DataConst.HALFPI : DataConst.HALFPI;
				lp.lam = 0;
			} else {
				x2 = xy.x * xy.x;
				y2p = 2.0 + xy.y;
				y2m = 2.0 - xy.y;
				// c = 4 - x^2 - y^2, which is zero on the bounding circle of radius 2.
				c = y2p * y2m - x2;
				if (MyMath.Abs(c, ref pj_Error) < TOL) {
					pj_Error = -20;
					return lp;
				}
				lp.phi = 2.0 * MyMath.Atan(MyMath.Pow((y2p * y2p + x2) / (a2 * (y2m * y2m + x2)), hw, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
				lp.lam = w * MyMath.Atan2(4.0 * xy.x, c, ref pj_Error);
			}

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double v, c, sin_phi;

			sin_phi = MyMath.Sin(lp.phi, ref pj_Error);
			if (MyMath.Abs(MyMath.Abs(sin_phi, ref pj_Error) - 1.0, ref pj_Error) < TOL) {
				xy.x = 0.0;
				xy.y = lp.phi < 0 ? -2.0 : 2.0;
			} else {
				v = a1 * MyMath.Pow((1.0 + sin_phi) / (1.0 - sin_phi), hrw, ref pj_Error);
				lp.lam *= rw;
				// Worked case with W = 2 and lat_1 = 0, at phi = 0 and lam = 0: v = 1, c = 1 + 1 =
				// 2, so x = 0 and y = 0.
				c = 0.5 * (v + 1.0 / v) + MyMath.Cos(lp.lam, ref pj_Error);
				if (c < TOL) {
					pj_Error = -20;
					return xy;
				}
				xy.x = 2.0 * MyMath.Sin(lp.lam, ref pj_Error) / c;
				xy.y = (v - 1.0 / v) / c;
			}

			return xy;
		}
	}
}
