/*
 * Converts spherical longitude/latitude to x/y and back, taking every coefficient from DataConst.
 * Proj only makes sure a PJconsts exists and sets es to 0, so the sphere is used. Fwd first solves
 * for an auxiliary angle by iteration and then builds x and y from it. Inv gets that angle back
 * from y in closed form and maps it to latitude.
 */
using System;
//PROJ_HEAD(mbt_fps, "McBryde-Thomas Flat-Pole Sine (No. 2)") "\n\tCyl, Sph\n\tFor world maps";

namespace NorvoTix.MapKit.Layers
{
	class Pj_Mbt_fps : ProjType
	{
		internal Pj_Mbt_fps(string id, string desc)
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

		/// <summary>
		/// The parameter shadows the pjConsts field, so the object changed and returned is the
		/// caller's, or a new one when null is passed.
		/// </summary>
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

			double k, V, t;
			int i;

			// Newton iteration on C1*sin(phi/C2) + sin(phi) = C3*sin(phi_in), running at most
			// MAX_ITER10 passes. Running out of passes raises no error.
			k = DataConst.C3_Mbt_fps * MyMath.Sin(lp.phi, ref pj_Error);
			for (i = DataConst.MAX_ITER10; i > 0; --i) {
				t = lp.phi / DataConst.C2_Mbt_fps;
				// Each pass subtracts the residual divided by the slope term C1_2_Mbt_fps*cos(t) +
				// cos(phi), and keeps the step in V for the EPS07 convergence test.
				lp.phi -= V = (DataConst.C1_Mbt_fps * MyMath.Sin(t, ref pj_Error) + MyMath.Sin(lp.phi, ref pj_Error) - k) /
					(DataConst.C1_2_Mbt_fps * MyMath.Cos(t, ref pj_Error) + MyMath.Cos(lp.phi, ref pj_Error));
				if (MyMath.Abs(V, ref pj_Error) < DataConst.EPS07)
					break;
			}
			// t is recomputed because inside the loop it came from phi before the last step, and x
			// and y must both use the final angle.
			t = lp.phi / DataConst.C2_Mbt_fps;
			xy.x = DataConst.C_x_Mbt_fps * lp.lam * (1.0 + 3.0 * MyMath.Cos(lp.phi, ref pj_Error) / MyMath.Cos(t, ref pj_Error));
			xy.y = DataConst.C_y_Mbt_fps * MyMath.Sin(t, ref pj_Error);

			return xy;
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			double t;

			// For now lp.phi holds the iteration angle, C2_Mbt_fps times t, where t inverts y =
			// C_y*sin(t); the longitude divisor on the next line needs it.
			lp.phi = DataConst.C2_Mbt_fps * (t = ComFunc.aasin(xy.y / DataConst.C_y_Mbt_fps, ref pj_Error));
			lp.lam = xy.x / (DataConst.C_x_Mbt_fps * (1.0 + 3.0 * MyMath.Cos(lp.phi, ref pj_Error) / MyMath.Cos(t, ref pj_Error)));
			// Only here is lp.phi replaced by the latitude, by solving C1*sin(t) + sin(angle) =
			// C3*sin(phi) for phi.
			lp.phi = ComFunc.aasin((DataConst.C1_Mbt_fps * MyMath.Sin(t, ref pj_Error) + MyMath.Sin(lp.phi, ref pj_Error)) / DataConst.C3_Mbt_fps, ref pj_Error);

			return lp;
		}
	}
}
