/*
 * Forward and inverse Putnins P6 projection on the sphere. C_x, C_y, A, B and D are instance
 * fields, so Pj_Putp6p can reuse this code with its own values. Fwd solves for an auxiliary value
 * t by Newton iteration and maps t linearly to y and, through sqrt(1 + t²), to the x scale. Inv
 * gets t straight from y and evaluates the defining equation in closed form. Proj only sets es to
 * 0.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Putnins P6; spherical. Pj_Putp6p sets its own C_x, C_y, A, B and D.
	/// </summary>
	class Pj_Putp6 : ProjType
	{
		/// <summary>
		/// EPS is the Newton step at which Fwd stops, NITER bounds that loop, and CON_POLE is the t
		/// used when it does not converge.
		/// </summary>
		private const double EPS = 1e-10;
		private const int NITER = 10;
		private const double CON_POLE = 1.732050807568877;
		internal double C_x = 1.01346;
		internal double C_y = 0.91910;
		internal double A = 4.0;
		internal double B = 2.1471437182129378784;
		internal double D = 2.0;

		internal Pj_Putp6(string id, string desc)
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
			double r;

			lp.phi = xy.y / C_y;
			r = MyMath.Sqrt(1.0 + lp.phi * lp.phi, ref pj_Error);
			lp.lam = xy.x / (C_x * (D - r));
			// No iteration is needed here. With t = y / C_y, the forward equation yields B sin phi
			// directly, and the same r also gives the x divisor D - r.
			lp.phi = ComFunc.aasin(((A - r) * lp.phi - MyMath.Log(lp.phi + r, ref pj_Error)) / B, ref pj_Error);
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double p, r, V;
			int i;

			// Newton iteration for the auxiliary value t in (A - r) t - ln(t + r) = B sin(phi),
			// where r = sqrt(1 + t^2); lp.phi holds t.
			p = B * MyMath.Sin(lp.phi, ref pj_Error);
			// The starting guess for t is the latitude times a fixed factor.
			lp.phi *= 1.10265779;
			for (i = NITER; i > 0; --i) {
				r = MyMath.Sqrt(1.0 + lp.phi * lp.phi, ref pj_Error);
				// The divisor A - 2r is the derivative of (A - r)t - ln(t + r). Differentiating
				// r·t gives r + t²/r, and ln(t + r) gives 1/r, and together these sum to A - 2r.
				lp.phi -= V = ((A - r) * lp.phi - MyMath.Log(lp.phi + r, ref pj_Error) - p) /
					(A - 2.0 * r);
				if (MyMath.Abs(V, ref pj_Error) < EPS)
					break;
			}
			// After NITER steps with no step below EPS, t is set to ±CON_POLE, taking its sign
			// from B sin phi.
			if (i == 0)
				lp.phi = p < 0.0 ? -CON_POLE : CON_POLE;
			xy.x = C_x * lp.lam * (D - MyMath.Sqrt(1.0 + lp.phi * lp.phi, ref pj_Error));
			xy.y = C_y * lp.phi;
			return xy;
		}
	}
}
