using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Equal Area Cylindrical (Lambert, Behrmann, Gall-Peters with lat_ts), spherical and
	/// ellipsoidal.
	/// </summary>
	class Pj_Cea : ProjType
	{
		const double EPS = 1e-10;
		const double P00 = .33333333333333333333;
		const double P01 = .17222222222222222222;
		const double P02 = .10257936507936507936;
		const double P10 = .06388888888888888888;
		const double P11 = .06640211640211640211;
		const double P20 = .01641501294219154443;

		double qp;
		double[] apa;

		internal Pj_Cea(string id, string desc)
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
			double t = 0.0;

			// A true-scale latitude replaces k0 by its cosine.
			if (pjConsts.paras.ContainsKey("lat_ts") && !string.IsNullOrEmpty(pjConsts.paras["lat_ts"])) {
				pjConsts.k0 = MyMath.Cos(t = ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f, ref pj_Error);
				if (pjConsts.k0 < 0.0) {
					pj_Error = -24;
					return null;
				}
			}
			if (0 != pjConsts.es) {
				t = MyMath.Sin(t, ref pj_Error);
				pjConsts.k0 /= MyMath.Sqrt(1.0 - pjConsts.es * t * t, ref pj_Error);
				apa = authset(pjConsts.es);
				qp = qsfn(1.0, pjConsts.e, pjConsts.one_es, ref pj_Error);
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

			xy.x = pjConsts.k0 * lp.lam;
			xy.y = .5 * qsfn(MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, pjConsts.one_es, ref pj_Error) / pjConsts.k0;

			return xy;
		}


		XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			xy.x = pjConsts.k0 * lp.lam;
			xy.y = MyMath.Sin(lp.phi, ref pj_Error) / pjConsts.k0;

			return xy;
		}


		LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			// The authalic latitude comes from y; the series turns it back into the geodetic one.
			lp.phi = authlat(ComFunc.aasin(2.0 * xy.y * pjConsts.k0 / qp, ref pj_Error), apa, ref pj_Error);
			lp.lam = xy.x / pjConsts.k0;

			return lp;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double t;

			if ((t = MyMath.Abs(xy.y *= pjConsts.k0, ref pj_Error)) - EPS <= 1.0) {
				if (t >= 1.0)
					lp.phi = xy.y < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
				else
					lp.phi = MyMath.Asin(xy.y, ref pj_Error);
				lp.lam = xy.x / pjConsts.k0;
			} else {
				pj_Error = -20;
			}

			return lp;
		}


		double qsfn(double sinphi, double e, double one_es, ref int pj_Error)
		{
			double con;

			if (e >= DataConst.EPSILON) {
				con = e * sinphi;
				return (one_es * (sinphi / (1.0 - con * con) - (.5 / e) * MyMath.Log((1.0 - con) / (1.0 + con), ref pj_Error)));
			}
			return (sinphi + sinphi);
		}


		double[] authset(double es)
		{
			double t;
			double[] APA = new double[3];

			APA[0] = es * P00;
			t = es * es;
			APA[0] += t * P01;
			APA[1] = t * P10;
			t *= es;
			APA[0] += t * P02;
			APA[1] += t * P11;
			APA[2] = t * P20;
			return APA;
		}


		double authlat(double beta, double[] APA, ref int pj_Error)
		{
			double t = beta + beta;

			return (beta + APA[0] * MyMath.Sin(t, ref pj_Error) + APA[1] * MyMath.Sin(t + t, ref pj_Error) + APA[2] * MyMath.Sin(t + t + t, ref pj_Error));
		}
	}
}
