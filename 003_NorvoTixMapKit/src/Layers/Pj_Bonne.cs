/*
 * Projects longitude and latitude onto arcs of circles about a common apex, and back. Proj must
 * run first: it reads lat_1, refuses an equatorial one, and fills phi1 plus either the ellipsoidal
 * fields en, m1 and am1 or the spherical cot(phi1) in cphi1. Fwd and Inv then branch on es to
 * matching pairs of private methods that read only those fields.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Bonne (Werner when lat_1 = 90), spherical and ellipsoidal; lat_1 is required.
	/// </summary>
	class Pj_Bonne : ProjType
	{
		/// <summary>
		/// Standard parallel in radians; it stays 0 when lat_1 is missing or empty, which Proj then
		/// refuses with -23.
		/// </summary>
		double phi1;
		double cphi1;
		/// <summary>
		/// Ellipsoidal only: the arc radius at phi1, cos/(sqrt(1 - es sin^2)*sin); m1 is the
		/// meridian distance there.
		/// </summary>
		double am1;
		double m1;
		double[] en;

		internal Pj_Bonne(string id, string desc)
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
			double c;

			phi1 = 0.0;
			if (pjConsts.paras.ContainsKey("lat_1") && !string.IsNullOrEmpty(pjConsts.paras["lat_1"]))
				phi1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
			// A standard parallel on the equator makes the cone a cylinder, refused with -23.
			if (MyMath.Abs(phi1, ref pj_Error) < DataConst.EPS10) {
				pj_Error = -23;
				return null;
			}
			if (0 != pjConsts.es) {
				en = ComFunc.pj_enfn(pjConsts.es);
				// am1 briefly holds sin(phi1), which the next line squares before overwriting it
				// with the arc radius.
				m1 = ComFunc.pj_mlfn(phi1, am1 = MyMath.Sin(phi1, ref pj_Error), c = MyMath.Cos(phi1, ref pj_Error), en);
				am1 = c / (MyMath.Sqrt(1.0 - pjConsts.es * am1 * am1, ref pj_Error) * am1);
			} else {
				// With phi1 at a pole cot(phi1) is 0, so the apex lies on the pole; phi1 = pi/4
				// gives cphi1 = 1.
				if (MyMath.Abs(phi1, ref pj_Error) + DataConst.EPS10 >= DataConst.HALFPI)
					cphi1 = 0.0;
				else
					cphi1 = 1.0 / MyMath.Tan(phi1, ref pj_Error);
			}
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			if (0 != pjConsts.es)
				return e_inverse(xy, pjConsts, ref pj_Error);
			return s_inverse(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			if (0 != pjConsts.es)
				return e_forward(lp, pjConsts, ref pj_Error);
			return s_forward(lp, pjConsts, ref pj_Error);
		}


		XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double rh, E, c;

			// rh is the radius of the parallel's arc; E its angle, so that the parallel keeps its
			// true length.
			rh = am1 + m1 - ComFunc.pj_mlfn(lp.phi, E = MyMath.Sin(lp.phi, ref pj_Error), c = MyMath.Cos(lp.phi, ref pj_Error), en);
			E = c * lp.lam / (rh * MyMath.Sqrt(1.0 - pjConsts.es * E * E, ref pj_Error));
			xy.x = rh * MyMath.Sin(E, ref pj_Error);
			xy.y = am1 - rh * MyMath.Cos(E, ref pj_Error);

			return xy;
		}


		XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double rh, E;

			// Example with phi1 = pi/4: at phi = pi/4, rh = 1 and E = lam*cos(phi), so lam = 0
			// lands on x = 0, y = 0. Where rh is near 0 the apex is returned as the origin.
			rh = cphi1 + phi1 - lp.phi;
			if (MyMath.Abs(rh, ref pj_Error) > DataConst.EPS10) {
				xy.x = rh * MyMath.Sin(E = lp.lam * MyMath.Cos(lp.phi, ref pj_Error) / rh, ref pj_Error);
				xy.y = cphi1 - rh * MyMath.Cos(E, ref pj_Error);
			} else {
				xy.x = xy.y = 0.0;
			}

			return xy;
		}


		LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double s, rh;

			rh = MyMath.Hypot(xy.x, xy.y = am1 - xy.y);
			lp.phi = ComFunc.pj_inv_mlfn(am1 + m1 - rh, pjConsts.es, en, ref pj_Error);
			// A latitude inside the poles gets its longitude scaled back by the parallel's radius;
			// one just past a pole snaps lam to 0; anything further sets -20 and keeps the
			// out-of-range phi.
			if ((s = MyMath.Abs(lp.phi, ref pj_Error)) < DataConst.HALFPI) {
				s = MyMath.Sin(lp.phi, ref pj_Error);
				lp.lam = rh * MyMath.Atan2(xy.x, xy.y, ref pj_Error) * MyMath.Sqrt(1.0 - pjConsts.es * s * s, ref pj_Error) / MyMath.Cos(lp.phi, ref pj_Error);
			} else if (MyMath.Abs(s - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10) {
				lp.lam = 0.0;
			} else {
				pj_Error = -20;
			}

			return lp;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double rh;

			rh = MyMath.Hypot(xy.x, xy.y = cphi1 - xy.y);
			lp.phi = cphi1 + phi1 - rh;
			// The returned lp keeps the out-of-range phi and its initial lam.
			if (MyMath.Abs(lp.phi, ref pj_Error) > DataConst.HALFPI) {
				pj_Error = -20;
				return lp;
			}
			if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) <= DataConst.EPS10)
				lp.lam = 0.0;
			else
				lp.lam = rh * MyMath.Atan2(xy.x, xy.y, ref pj_Error) / MyMath.Cos(lp.phi, ref pj_Error);

			return lp;
		}
	}
}
