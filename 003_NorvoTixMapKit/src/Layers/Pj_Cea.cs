/*
 * Maps longitude linearly to x and latitude to y through its sine, or on an ellipsoid through
 * Pj_Laea's q function, with k0 stretching x and shrinking y by the same factor. Proj must run
 * first: it derives k0 from lat_ts and, when es is nonzero, fills apa and qp, which only the
 * ellipsoidal inverse reads.
 */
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

		/// <summary>
		/// q at sin(phi) = 1; the inverse divides by it so that its asin argument falls in [-1, 1].
		/// </summary>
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
				// Without lat_ts, t stays 0 and k0 keeps the value PJconsts already held; cos is
				// negative only for |t| past pi/2.
				pjConsts.k0 = MyMath.Cos(t = ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f, ref pj_Error);
				if (pjConsts.k0 < 0.0) {
					pj_Error = -24;
					return null;
				}
			}
			if (0 != pjConsts.es) {
				t = MyMath.Sin(t, ref pj_Error);
				// With t = 0 the divisor is 1, so k0 is unchanged on an ellipsoid when lat_ts is
				// absent.
				pjConsts.k0 /= MyMath.Sqrt(1.0 - pjConsts.es * t * t, ref pj_Error);
				apa = Pj_Laea.pj_authset(pjConsts.es);
				qp = Pj_Laea.pj_qsfn(1.0, pjConsts.e, pjConsts.one_es, ref pj_Error);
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
			xy.y = .5 * Pj_Laea.pj_qsfn(MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, pjConsts.one_es, ref pj_Error) / pjConsts.k0;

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
			lp.phi = Pj_Laea.pj_authlat(ComFunc.aasin(2.0 * xy.y * pjConsts.k0 / qp, ref pj_Error), apa, ref pj_Error);
			lp.lam = xy.x / pjConsts.k0;

			return lp;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double t;

			// Example with k0 = 1: y = 0.5 gives phi = pi/6; |y| up to 1 + EPS snaps to the
			// matching pole; anything larger sets -20 and leaves lp as created.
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
	}
}
