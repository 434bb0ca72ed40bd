/*
 * Maps spherical longitude and latitude in radians to planar x and y. Proj only zeroes es on the
 * given or a fresh PJconsts, so Fwd depends on nothing but its input and the constants below.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Boggs Eumorphic, spherical form only; no inverse.
	/// </summary>
	class Pj_Boggs : ProjType
	{
		const int NITER = 20;
		const double EPS = 1e-7;
		const double FXC = 2.00276;
		const double FXC2 = 1.11072;
		const double FYC = 0.49931;
		const double FYC2 = 1.41421356237309504880;

		internal Pj_Boggs(string id, string desc)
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
			throw new Exception("The method or operation is not implemented.");
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double theta, th1, c;
			int i;

			theta = lp.phi;
			// Near a pole theta stays equal to phi and the 1/cos(phi) term is skipped, so x is 0
			// and y is FYC*(phi + FYC2*sin(phi)).
			if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < EPS) {
				xy.x = 0.0;
			} else {
				// Newton solve of the Mollweide angle: 2 theta + sin(2 theta) = pi sin(phi).
				c = MyMath.Sin(theta, ref pj_Error) * DataConst.PI;
				// theta here is the doubled angle, seeded with phi; if NITER steps never get under
				// EPS, the last value is used and no error is set.
				for (i = NITER; i > 0; --i) {
					theta -= th1 = (theta + MyMath.Sin(theta, ref pj_Error) - c) / (1.0 + MyMath.Cos(theta, ref pj_Error));
					if (MyMath.Abs(th1, ref pj_Error) < EPS)
						break;
				}
				theta *= 0.5;
				// At the equator phi and theta are both 0, so x reduces to FXC*lam/(1 + FXC2).
				xy.x = FXC * lp.lam / (1.0 / MyMath.Cos(lp.phi, ref pj_Error) + FXC2 / MyMath.Cos(theta, ref pj_Error));
			}
			xy.y = FYC * (lp.phi + FYC2 * MyMath.Sin(theta, ref pj_Error));

			return xy;
		}
	}
}
