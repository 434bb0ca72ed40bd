using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Eckert IV, spherical form only.
	/// </summary>
	class Pj_Eck4 : ProjType
	{
		const double C_x = .42223820031577120149;
		const double C_y = 1.32650042817700232218;
		const double RC_y = .75386330736002178205;
		const double C_p = 3.57079632679489661922;
		const double RC_p = .28004957675577868795;
		const int NITER = 6;

		internal Pj_Eck4(string id, string desc)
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
			double c;

			// lp.phi first holds the auxiliary angle theta; c keeps its cosine for the last line.
			lp.phi = ComFunc.aasin(xy.y * RC_y, ref pj_Error);
			lp.lam = xy.x / (C_x * (1.0 + (c = MyMath.Cos(lp.phi, ref pj_Error))));
			lp.phi = ComFunc.aasin((lp.phi + MyMath.Sin(lp.phi, ref pj_Error) * (c + 2.0)) * RC_p, ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double p, V, s, c;
			int i;

			// Newton solve of theta + sin(theta)(cos(theta) + 2) = C_p sin(phi), from a polynomial
			// first guess.
			p = C_p * MyMath.Sin(lp.phi, ref pj_Error);
			V = lp.phi * lp.phi;
			lp.phi *= 0.895168 + V * (0.0218849 + V * 0.00826809);
			for (i = NITER; i > 0; --i) {
				c = MyMath.Cos(lp.phi, ref pj_Error);
				s = MyMath.Sin(lp.phi, ref pj_Error);
				lp.phi -= V = (lp.phi + s * (c + 2.0) - p) / (1.0 + c * (c + 2.0) - s * s);
				if (MyMath.Abs(V, ref pj_Error) < DataConst.EPS07)
					break;
			}
			// Without convergence the point is put on the pole line.
			if (i == 0) {
				xy.x = C_x * lp.lam;
				xy.y = lp.phi < 0.0 ? -C_y : C_y;
			} else {
				xy.x = C_x * lp.lam * (1.0 + MyMath.Cos(lp.phi, ref pj_Error));
				xy.y = C_y * MyMath.Sin(lp.phi, ref pj_Error);
			}

			return xy;
		}
	}
}
