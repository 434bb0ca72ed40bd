/*
 * Forward-only polynomial projection of a sphere. y is latitude plus a cubic term, and x is
 * longitude shrunk by a latitude factor and a quartic longitude factor. Proj only forces a sphere.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Ginsburg VIII (TsNIIGAiK), spherical form only; no inverse.
	/// </summary>
	class Pj_Gins8 : ProjType
	{
		const double Cl = 0.000952426;
		const double Cp = 0.162388;
		const double C12 = 0.08333333333333333;

		internal Pj_Gins8(string id, string desc)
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
			double t;

			t = lp.phi * lp.phi;
			// C12 is 1/12, so y = phi + phi^3 / 12.
			xy.y = lp.phi * (1.0 + t * C12);
			xy.x = lp.lam * (1.0 - Cp * t);
			t = lp.lam * lp.lam;
			// t now holds lam^2, so the factor is 0.87 - Cl lam^4. Example: phi = 0 and lam = 1
			// rad give x = 0.87 - Cl = 0.869047574.
			xy.x *= (0.87 - Cl * t * t);

			return xy;
		}
	}
}
