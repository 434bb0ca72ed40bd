/*
 * Maps between geographic coordinates and the loximuthal plane on the sphere. Proj must run first:
 * it reads lat_1 into phi1, keeps cos φ1 and tan(π/4 + φ1/2) in fields, and sets es to 0. Fwd
 * takes y as the latitude difference from phi1 and scales longitude by y over the difference in
 * isometric latitude. Inv divides that scaling back out.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Loximuthal (sphere): loxodromes from the central point at lat_1 are straight and true to
	/// length.
	/// </summary>
	class Pj_Loxim : ProjType
	{
		private const double EPS = 1.0e-8;

		private double phi1;
		private double cosphi1;
		private double tanphi1;

		internal Pj_Loxim(string id, string desc)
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
			phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
			// A lat_1 at a pole makes cos φ1 about 0 and fails with -22.
			if ((cosphi1 = MyMath.Cos(phi1, ref pj_Error)) < EPS) {
				pj_Error = -22;
				return null;
			}
			tanphi1 = MyMath.Tan(DataConst.FORTPI + 0.5 * phi1, ref pj_Error);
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

			lp.phi = xy.y + phi1;
			if (MyMath.Abs(xy.y, ref pj_Error) < EPS)
				lp.lam = xy.x / cosphi1;
			else if (MyMath.Abs(lp.lam = DataConst.FORTPI + 0.5 * lp.phi, ref pj_Error) < EPS ||
				MyMath.Abs(MyMath.Abs(lp.lam, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < EPS)
				lp.lam = 0.0;
			else
				lp.lam = xy.x * MyMath.Log(MyMath.Tan(lp.lam, ref pj_Error) / tanphi1, ref pj_Error) / xy.y;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			// On the central parallel the loxodrome is the parallel itself.
			xy.y = lp.phi - phi1;
			if (MyMath.Abs(xy.y, ref pj_Error) < EPS)
				xy.x = lp.lam * cosphi1;
			else if (MyMath.Abs(xy.x = DataConst.FORTPI + 0.5 * lp.phi, ref pj_Error) < EPS ||
				MyMath.Abs(MyMath.Abs(xy.x, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < EPS)
				xy.x = 0.0;
			else
				xy.x = lp.lam * xy.y / MyMath.Log(MyMath.Tan(xy.x, ref pj_Error) / tanphi1, ref pj_Error);

			return xy;
		}
	}
}
