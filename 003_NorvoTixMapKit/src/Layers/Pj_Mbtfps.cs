/*
 * Converts spherical longitude/latitude to x/y and back for a form shaped by two parameters, m and
 * n. When m is 0 it uses closed forms, and otherwise it iterates. Proj must run first: it sets m =
 * 0.5 and n = 1.7853981633974483 and derives C_y and C_x from them, while the constructor leaves
 * these at Double.MinValue. With those values Fwd takes the iterative branch, and Inv is
 * closed-form in each branch.
 */
using System;
//PROJ_HEAD(mbtfps, "McBryde-Thomas Flat-Polar Sine (No. 1)") "\n\tCyl, Sph\n\tFor world maps";

namespace NorvoTix.MapKit.Layers
{
	class Pj_Mbtfps : ProjType
	{
		internal double[] en;

		internal double m;
		internal double n;
		internal double C_x;
		internal double C_y;

		internal Pj_Mbtfps(string id, string desc)
		{
			en = null;
			m = Double.MinValue;
			n = Double.MinValue;
			C_x = Double.MinValue;
			C_y = Double.MinValue;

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

			m = 0.5;
			n = 1.7853981633974483;

			pjConsts.es = 0;

			// C_y = sqrt((m+1)/n) and C_x = C_y/(m+1). With m = 0.5 and n = 1.78540, C_y =
			// sqrt(0.84015) ≈ 0.91660 and C_x ≈ 0.61106.
			C_x = (C_y = MyMath.Sqrt((m + 1.0) / n, ref pj_Error)) / (m + 1.0);
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			// When m is 0 the auxiliary angle is asin(n*sin(phi)), or phi itself when n is 1, so
			// no iteration is needed.
			if (0 == m)
				lp.phi = n != 1 ? ComFunc.aasin(n * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error) : lp.phi;
			else { /* make_mbtfps */
				double k, V;
				int i;

				k = n * MyMath.Sin(lp.phi, ref pj_Error);
				// Runs Newton's method on m*theta + sin(theta) = n*sin(phi) for at most NITER8
				// passes, stopping once a step is below EPS07.
				for (i = DataConst.NITER8; i > 0; --i) {
					lp.phi -= V = (m * lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) / (m + MyMath.Cos(lp.phi, ref pj_Error));
					if (MyMath.Abs(V, ref pj_Error) < DataConst.EPS07)
						break;
				}
				// i reaches 0 only when every pass ran without converging. That sets pj_Error to
				// -20 and returns xy with its default coordinates.
				if (i == 0) {
					pj_Error = -20;
					return xy;
				}
			}
			xy.x = C_x * lp.lam * (m + MyMath.Cos(lp.phi, ref pj_Error));
			xy.y = C_y * lp.phi;

			return xy;
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			// After this division xy.y is the auxiliary angle theta, which both the latitude and
			// the longitude formulas below use.
			xy.y /= C_y;
			if (0 != m)
				lp.phi = ComFunc.aasin((m * xy.y + MyMath.Sin(xy.y, ref pj_Error)) / n, ref pj_Error);
			else if (1 != n)
				lp.phi = ComFunc.aasin(MyMath.Sin(xy.y, ref pj_Error) / n, ref pj_Error);
			else
				lp.phi = xy.y;
			lp.lam = xy.x / (C_x * (m + MyMath.Cos(xy.y, ref pj_Error)));

			return lp;
		}
	}
}
