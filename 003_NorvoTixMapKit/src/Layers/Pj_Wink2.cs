/*
 * Winkel II on the sphere: y averages a Mollweide-style term from the auxiliary angle of Theta
 * with phi, and x averages the same kind of term with an equirectangular one set by lat_1. Proj
 * fixes cosphi1 before Fwd and Inv. Fwd calls Theta once; Inv has no closed form, so it runs
 * Newton on phi, calling Theta each step, then solves lam directly.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Winkel II; spherical. Parameter lat_1, the standard parallel of the equirectangular half.
	/// </summary>
	class Pj_Wink2 : ProjType
	{
		/// <summary>
		/// Iteration cap and step tolerance for Theta; INV_ITER and ITOL below serve Inv.
		/// </summary>
		private const int MAX_ITER = 10;
		private const double LOOP_TOL = 1e-7;
		private const int INV_ITER = 20;
		private const double ITOL = 1e-12;
		/* 2 / pi */
		private const double TWO_D_PI = 0.636619772367581343;

		internal double cosphi1;

		internal Pj_Wink2(string id, string desc)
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
			double rlat_1 = 0.0;

			if (pjConsts.paras.ContainsKey("lat_1") && !string.IsNullOrEmpty(pjConsts.paras["lat_1"])) {
				if (ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).t)
					rlat_1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
			}
			cosphi1 = MyMath.Cos(rlat_1, ref pj_Error);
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
			double theta, ct, f, dphi;
			int i;

			// More than EPS10 past a pole returns with error -20; within EPS10 of a pole the
			// latitude snaps to plus or minus pi/2.
			if (MyMath.Abs(xy.y, ref pj_Error) - DataConst.EPS10 > DataConst.HALFPI) {
				pj_Error = -20;
				return lp;
			}
			if (MyMath.Abs(xy.y, ref pj_Error) >= DataConst.HALFPI) {
				lp.phi = xy.y < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
			} else {
				// Newton iteration on y(phi) = (pi/4) sin(theta) + phi/2, with
				// dtheta/dphi = pi cos(phi) / (4 cos^2(theta)). Near the poles that term goes to
				// zero, and Theta returns the pole itself when it does not converge.
				lp.phi = xy.y;
				for (i = INV_ITER; i > 0; --i) {
					theta = Theta(lp.phi, ref pj_Error);
					ct = MyMath.Cos(theta, ref pj_Error);
					f = DataConst.FORTPI * MyMath.Sin(theta, ref pj_Error) + 0.5 * lp.phi - xy.y;
					// The curvature term is dropped when cos(theta) is below EPS10, which leaves
					// the step as f / 0.5.
					lp.phi -= dphi = f / (0.5 + (ct < DataConst.EPS10 ? 0.0 :
						DataConst.PI * DataConst.PI / 16.0 * MyMath.Cos(lp.phi, ref pj_Error) / ct));
					if (lp.phi > DataConst.HALFPI)
						lp.phi = DataConst.HALFPI;
					else if (lp.phi < -DataConst.HALFPI)
						lp.phi = -DataConst.HALFPI;
					if (MyMath.Abs(dphi, ref pj_Error) < ITOL)
						break;
				}
				// i reaches 0 only when no step fell below ITOL within INV_ITER tries.
				if (i == 0) {
					pj_Error = -20;
					return lp;
				}
			}
			// The x formula of Fwd solved for lam; with the default cosphi1 of 1 and phi 0 it
			// gives lam = x.
			lp.lam = 2.0 * xy.x / (MyMath.Cos(Theta(lp.phi, ref pj_Error), ref pj_Error) + cosphi1);
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double theta = Theta(lp.phi, ref pj_Error);

			xy.x = 0.5 * lp.lam * (MyMath.Cos(theta, ref pj_Error) + cosphi1);
			xy.y = DataConst.FORTPI * (MyMath.Sin(theta, ref pj_Error) + lp.phi * TWO_D_PI);
			return xy;
		}


		/// <summary>
		/// The auxiliary angle of the Mollweide half: 2 theta + sin(2 theta) = pi sin(phi).
		/// </summary>
		double Theta(double phi, ref int pj_Error)
		{
			double k, V;
			int i;

			k = DataConst.PI * MyMath.Sin(phi, ref pj_Error);
			// The loop solves v + sin v = pi sin phi for v = 2 theta, starting at 1.8 phi; phi 0
			// gives k 0 and a zero first step, so Theta returns 0.
			phi *= 1.8;
			for (i = MAX_ITER; i > 0; --i) {
				phi -= V = (phi + MyMath.Sin(phi, ref pj_Error) - k) /
					(1.0 + MyMath.Cos(phi, ref pj_Error));
				if (MyMath.Abs(V, ref pj_Error) < LOOP_TOL)
					break;
			}
			if (i == 0)
				return (phi < 0.0) ? -DataConst.HALFPI : DataConst.HALFPI;
			return phi * 0.5;
		}
	}
}
