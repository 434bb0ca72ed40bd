/*
 * Maps sphere longitude/latitude to plane coordinates through an auxiliary angle found by Newton
 * iteration. The north (N) or south (S) constants are chosen by the sign of latitude in Fwd and
 * the sign of y in Inv. Inv is closed form: an arcsine recovers the auxiliary angle, and the
 * defining equation is evaluated directly for latitude. Proj only forces a sphere.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Hatano asymmetrical equal-area (sphere): the northern and southern halves use different
	/// constants.
	/// </summary>
	class Pj_Hatano : ProjType
	{
		/// <summary>
		/// Fwd stops after NITER steps even if the step is still above EPS, using the last estimate
		/// without setting an error code.
		/// </summary>
		private const int NITER = 20;
		private const double EPS = 1.0e-7;
		private const double ONETOL = 1.000001;
		private const double CN = 2.67595;
		private const double CS = 2.43763;
		/// <summary>
		/// Each R-prefixed constant is the reciprocal of its partner (RCN = 1/CN, RYCS = 1/FYCS,
		/// RXC = 1/FXC), so Inv multiplies where Fwd divides.
		/// </summary>
		private const double RCN = 0.37369906014686373063;
		private const double RCS = 0.41023453108141924738;
		private const double FYCN = 1.75859;
		private const double FYCS = 1.93052;
		private const double RYCN = 0.56863737426006061674;
		private const double RYCS = 0.51799515156538134803;
		private const double FXC = 0.85;
		private const double RXC = 1.17647058823529411764;

		internal Pj_Hatano(string id, string desc)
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
			double th;

			th = xy.y * (xy.y < 0.0 ? RYCS : RYCN);
			// Values just past 1 are rounding and clamp to the pole; anything farther is -20.
			if (MyMath.Abs(th, ref pj_Error) > 1.0) {
				if (MyMath.Abs(th, ref pj_Error) > ONETOL) {
					pj_Error = -20;
					return lp;
				}
				th = th > 0.0 ? DataConst.HALFPI : -DataConst.HALFPI;
			} else
				th = MyMath.Asin(th, ref pj_Error);
			// Longitude uses the auxiliary angle before it is doubled on the next line.
			lp.lam = RXC * xy.x / MyMath.Cos(th, ref pj_Error);
			th += th;
			// Multiplying by 1/C turns 2t + sin(2t) back into sin(phi), which is then checked
			// against 1 in the same way as th.
			lp.phi = (th + MyMath.Sin(th, ref pj_Error)) * (xy.y < 0.0 ? RCS : RCN);
			if (MyMath.Abs(lp.phi, ref pj_Error) > 1.0) {
				if (MyMath.Abs(lp.phi, ref pj_Error) > ONETOL) {
					pj_Error = -20;
					return lp;
				}
				lp.phi = lp.phi > 0.0 ? DataConst.HALFPI : -DataConst.HALFPI;
			} else
				lp.phi = MyMath.Asin(lp.phi, ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double th1, c;
			int i;

			// Newton solve of 2t + sin(2t) = C sin(phi) for the auxiliary angle, held in lp.phi as 2t.
			c = MyMath.Sin(lp.phi, ref pj_Error) * (lp.phi < 0.0 ? CS : CN);
			// Newton starts from the latitude itself. For phi = 0, c = 0 and the first step is 0,
			// giving x = FXC lam and y = 0.
			for (i = NITER; i != 0; --i) {
				lp.phi -= th1 = (lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - c) / (1.0 + MyMath.Cos(lp.phi, ref pj_Error));
				if (MyMath.Abs(th1, ref pj_Error) < EPS)
					break;
			}
			// Halving turns 2t back into t. t has the latitude's sign, so the sign test on the
			// next line still picks the right half.
			xy.x = FXC * lp.lam * MyMath.Cos(lp.phi *= 0.5, ref pj_Error);
			xy.y = MyMath.Sin(lp.phi, ref pj_Error) * (lp.phi < 0.0 ? FYCS : FYCN);

			return xy;
		}
	}
}
