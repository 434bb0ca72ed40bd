using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Robinson; spherical. Length and distance of the parallels are interpolated in 5 degree
	/// steps from Robinson's table, here as cubic coefficients per step (single precision).
	/// </summary>
	class Pj_Robin : ProjType
	{
		private const double FXC = 0.8487;
		private const double FYC = 1.3523;
		/* 180 / (5 pi) and 5 pi / 180 */
		private const double C1 = 11.45915590261646417544;
		private const double RC1 = 0.08726646259971647884;
		private const int NODES = 18;
		private const double ONEEPS = 1.000001;
		private const double EPS = 1e-8;
		private const int MAX_ITER = 100;
		private const double RAD_TO_DEG = 57.295779513082321;

		/* length of the parallel, by 5 degree step: c0, c1, c2, c3 */
		private static readonly float[,] X = {
			{ 1.0f, 2.2199e-17f, -7.15515e-05f, 3.1103e-06f },
			{ 0.9986f, -0.000482243f, -2.4897e-05f, -1.3309e-06f },
			{ 0.9954f, -0.00083103f, -4.48605e-05f, -9.86701e-07f },
			{ 0.99f, -0.00135364f, -5.9661e-05f, 3.6777e-06f },
			{ 0.9822f, -0.00167442f, -4.49547e-06f, -5.72411e-06f },
			{ 0.973f, -0.00214868f, -9.03571e-05f, 1.8736e-08f },
			{ 0.96f, -0.00305085f, -9.00761e-05f, 1.64917e-06f },
			{ 0.9427f, -0.00382792f, -6.53386e-05f, -2.6154e-06f },
			{ 0.9216f, -0.00467746f, -0.00010457f, 4.81243e-06f },
			{ 0.8962f, -0.00536223f, -3.23831e-05f, -5.43432e-06f },
			{ 0.8679f, -0.00609363f, -0.000113898f, 3.32484e-06f },
			{ 0.835f, -0.00698325f, -6.40253e-05f, 9.34959e-07f },
			{ 0.7986f, -0.00755338f, -5.00009e-05f, 9.35324e-07f },
			{ 0.7597f, -0.00798324f, -3.5971e-05f, -2.27626e-06f },
			{ 0.7186f, -0.00851367f, -7.01149e-05f, -8.6303e-06f },
			{ 0.6732f, -0.00986209f, -0.000199569f, 1.91974e-05f },
			{ 0.6213f, -0.010418f, 8.83923e-05f, 6.24051e-06f },
			{ 0.5722f, -0.00906601f, 0.000182f, 6.24051e-06f },
			{ 0.5322f, -0.00677797f, 0.000275608f, 6.24051e-06f }
		};

		/* distance of the parallel from the equator, by 5 degree step: c0, c1, c2, c3 */
		private static readonly float[,] Y = {
			{ -5.20417e-18f, 0.0124f, 1.21431e-18f, -8.45284e-11f },
			{ 0.062f, 0.0124f, -1.26793e-09f, 4.22642e-10f },
			{ 0.124f, 0.0124f, 5.07171e-09f, -1.60604e-09f },
			{ 0.186f, 0.0123999f, -1.90189e-08f, 6.00152e-09f },
			{ 0.248f, 0.0124002f, 7.10039e-08f, -2.24e-08f },
			{ 0.31f, 0.0123992f, -2.64997e-07f, 8.35986e-08f },
			{ 0.372f, 0.0124029f, 9.88983e-07f, -3.11994e-07f },
			{ 0.434f, 0.0123893f, -3.69093e-06f, -4.35621e-07f },
			{ 0.4958f, 0.0123198f, -1.02252e-05f, -3.45523e-07f },
			{ 0.5571f, 0.0121916f, -1.54081e-05f, -5.82288e-07f },
			{ 0.6176f, 0.0119938f, -2.41424e-05f, -5.25327e-07f },
			{ 0.6769f, 0.011713f, -3.20223e-05f, -5.16405e-07f },
			{ 0.7346f, 0.0113541f, -3.97684e-05f, -6.09052e-07f },
			{ 0.7903f, 0.0109107f, -4.89042e-05f, -1.04739e-06f },
			{ 0.8435f, 0.0103431f, -6.4615e-05f, -1.40374e-09f },
			{ 0.8936f, 0.00969686f, -6.4636e-05f, -8.547e-06f },
			{ 0.9394f, 0.00840947f, -0.000192841f, -4.2106e-06f },
			{ 0.9761f, 0.00616527f, -0.000256f, -4.2106e-06f },
			{ 1.0f, 0.00328947f, -0.000319159f, -4.2106e-06f }
		};

		internal Pj_Robin(string id, string desc)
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
			double t, t1;
			int i, iters;

			lp.lam = xy.x / FXC;
			lp.phi = MyMath.Abs(xy.y / FYC, ref pj_Error);
			if (lp.phi >= 1.0) {
				if (lp.phi > ONEEPS) {
					pj_Error = -20;
					return lp;
				}
				lp.phi = xy.y < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
				lp.lam /= X[NODES, 0];
				return lp;
			}
			// Find the table step whose y range holds the point.
			i = (int)MyMath.Floor(lp.phi * NODES);
			if (i < 0 || i >= NODES) {
				pj_Error = -20;
				return lp;
			}
			for (;;) {
				if (Y[i, 0] > lp.phi)
					--i;
				else if (Y[i + 1, 0] <= lp.phi)
					++i;
				else
					break;
			}
			// Linear first guess of the degrees into the step, then Newton on the cubic.
			t = 5.0 * (lp.phi - Y[i, 0]) / (Y[i + 1, 0] - Y[i, 0]);
			for (iters = MAX_ITER; iters > 0; --iters) {
				t -= t1 = (v(Y, i, t) - lp.phi) / dv(Y, i, t);
				if (MyMath.Abs(t1, ref pj_Error) < EPS)
					break;
			}
			if (iters == 0)
				pj_Error = -17;
			lp.phi = (5 * i + t) * DataConst.DEG_TO_RAD;
			if (xy.y < 0.0)
				lp.phi = -lp.phi;
			lp.lam /= v(X, i, t);
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double dphi;
			int i;

			// The small offset keeps a latitude on a table node (30 degrees, say) from falling
			// into the step below by rounding; the pole uses the last node.
			i = (int)MyMath.Floor((dphi = MyMath.Abs(lp.phi, ref pj_Error)) * C1 + 1e-15);
			if (i < 0) {
				pj_Error = -20;
				return xy;
			}
			if (i > NODES)
				i = NODES;
			dphi = RAD_TO_DEG * (dphi - RC1 * i);
			xy.x = v(X, i, dphi) * FXC * lp.lam;
			xy.y = v(Y, i, dphi) * FYC;
			if (lp.phi < 0.0)
				xy.y = -xy.y;
			return xy;
		}


		double v(float[,] c, int i, double z)
		{
			return c[i, 0] + z * (c[i, 1] + z * (c[i, 2] + z * c[i, 3]));
		}


		double dv(float[,] c, int i, double z)
		{
			return c[i, 1] + z * (c[i, 2] + c[i, 2] + z * 3.0 * c[i, 3]);
		}
	}
}
