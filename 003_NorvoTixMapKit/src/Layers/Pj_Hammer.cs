using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Hammer and Eckert-Greifendorff (sphere). W (default 0.5) and M (default 1) shape the
	/// projection; W = 0.25, M = 1 gives Eckert-Greifendorff.
	/// </summary>
	class Pj_Hammer : ProjType
	{
		private const double EPS = 1.0e-10;

		private double w;
		private double m;
		private double rm;

		internal Pj_Hammer(string id, string desc)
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
			// W and M are taken by magnitude; a zero value is rejected with -27.
			if (ComFunc.GetParam(pjConsts.paras, "tW", ref pj_Error).t) {
				if ((w = MyMath.Abs(ComFunc.GetParam(pjConsts.paras, "dW", ref pj_Error).f, ref pj_Error)) <= 0.0) {
					pj_Error = -27;
					return null;
				}
			} else
				w = 0.5;
			if (ComFunc.GetParam(pjConsts.paras, "tM", ref pj_Error).t) {
				if ((m = MyMath.Abs(ComFunc.GetParam(pjConsts.paras, "dM", ref pj_Error).f, ref pj_Error)) <= 0.0) {
					pj_Error = -27;
					return null;
				}
			} else
				m = 1.0;
			rm = 1.0 / m;
			m /= w;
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

			double z = MyMath.Sqrt(1.0 - 0.25 * w * w * xy.x * xy.x - 0.25 * xy.y * xy.y, ref pj_Error);
			// Points on the rim of the ellipse leave no direction and are refused with -14.
			if (MyMath.Abs(2.0 * z * z - 1.0, ref pj_Error) < EPS) {
				lp.lam = lp.phi = double.PositiveInfinity;
				pj_Error = -14;
				return lp;
			}
			lp.lam = ComFunc.aatan2(w * xy.x * z, 2.0 * z * z - 1.0, ref pj_Error) / w;
			lp.phi = ComFunc.aasin(z * xy.y, ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			double cosphi = MyMath.Cos(lp.phi, ref pj_Error);
			double d = MyMath.Sqrt(2.0 / (1.0 + cosphi * MyMath.Cos(lp.lam *= w, ref pj_Error)), ref pj_Error);
			xy.x = m * d * cosphi * MyMath.Sin(lp.lam, ref pj_Error);
			xy.y = rm * d * MyMath.Sin(lp.phi, ref pj_Error);

			return xy;
		}
	}
}
