using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Winkel Tripel: the mean of Aitoff and the equirectangular projection with standard
	/// parallel lat_1 (default acos(2/pi)); spherical.
	/// </summary>
	class Pj_Wintri : ProjType
	{
		private const int MAX_ITER = 30;
		private const double ITOL = 1e-12;
		/* 2 / pi, the cosine of 50d28' */
		private const double COSPHI1_DEFAULT = 0.636619772367581343;

		internal double cosphi1;

		internal Pj_Wintri(string id, string desc)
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
			cosphi1 = COSPHI1_DEFAULT;
			if (pjConsts.paras.ContainsKey("lat_1") && !string.IsNullOrEmpty(pjConsts.paras["lat_1"])) {
				if (ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).t) {
					if ((cosphi1 = MyMath.Cos(ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f, ref pj_Error)) == 0.0) {
						pj_Error = -22;
						return null;
					}
				}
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
			int i;

			if (MyMath.Abs(xy.x, ref pj_Error) < ITOL && MyMath.Abs(xy.y, ref pj_Error) < ITOL)
				return lp;
			// Newton iteration on both equations, started from the point itself. With w the
			// cosine of the Aitoff distance d from the centre, al = d / sin(d) and dal its
			// derivative by w.
			lp.phi = xy.y;
			lp.lam = xy.x;
			for (i = MAX_ITER; i > 0; --i) {
				double sp = MyMath.Sin(lp.phi, ref pj_Error);
				double cp = MyMath.Cos(lp.phi, ref pj_Error);
				double sl = MyMath.Sin(0.5 * lp.lam, ref pj_Error);
				double cl = MyMath.Cos(0.5 * lp.lam, ref pj_Error);
				double w = cp * cl;
				double d = MyMath.Acos(w, ref pj_Error);
				double sd = MyMath.Sin(d, ref pj_Error);
				double al = d == 0.0 ? 1.0 : d / sd;
				double dal = d < 1e-3 ? -1.0 / 3.0 : (w * al - 1.0) / (sd * sd);
				double wp = -sp * cl;
				double wl = -0.5 * cp * sl;
				double fx = al * cp * sl + 0.5 * lp.lam * cosphi1 - xy.x;
				double fy = 0.5 * (al * sp + lp.phi) - xy.y;
				double xp = sl * (dal * wp * cp - al * sp);
				double xl = cp * (dal * wl * sl + 0.5 * al * cl) + 0.5 * cosphi1;
				double yp = 0.5 * (dal * wp * sp + al * cp + 1.0);
				double yl = 0.5 * dal * wl * sp;
				double det = xp * yl - xl * yp;
				double dphi = (yl * fx - xl * fy) / det;
				double dlam = (xp * fy - yp * fx) / det;
				lp.phi -= dphi;
				lp.lam -= dlam;
				if (lp.phi > DataConst.HALFPI)
					lp.phi = DataConst.HALFPI;
				else if (lp.phi < -DataConst.HALFPI)
					lp.phi = -DataConst.HALFPI;
				if (MyMath.Abs(dphi, ref pj_Error) < ITOL && MyMath.Abs(dlam, ref pj_Error) < ITOL)
					return lp;
			}
			pj_Error = -20;
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double c, d;

			// Aitoff: d is the angular distance from the centre of the point with half its
			// longitude.
			if ((d = MyMath.Acos(MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Cos(c = 0.5 * lp.lam, ref pj_Error), ref pj_Error)) != 0.0) {
				xy.x = 2.0 * d * MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Sin(c, ref pj_Error) * (xy.y = 1.0 / MyMath.Sin(d, ref pj_Error));
				xy.y *= d * MyMath.Sin(lp.phi, ref pj_Error);
			} else {
				xy.x = xy.y = 0.0;
			}
			xy.x = (xy.x + lp.lam * cosphi1) * 0.5;
			xy.y = (xy.y + lp.phi) * 0.5;
			return xy;
		}
	}
}
