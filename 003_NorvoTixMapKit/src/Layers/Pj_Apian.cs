using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Apian Globular I, spherical form only; no inverse. Pj_Bacon draws its meridians through
	/// Globular.
	/// </summary>
	class Pj_Apian : ProjType
	{
		const double HLFPI2 = 2.46740110027233965467;
		const double EPS = 1e-10;

		internal Pj_Apian(string id, string desc)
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
			return Globular(lp.lam, lp.phi, ref pj_Error);
		}


		/// <summary>
		/// The point of longitude lam at height y.
		/// </summary>
		internal static XY Globular(double lam, double y, ref int pj_Error)
		{
			XY xy = new XY();
			double ax, f;

			xy.y = y;
			// Each meridian is a circular arc through the poles; f is the offset of its centre.
			if ((ax = MyMath.Abs(lam, ref pj_Error)) >= EPS) {
				f = 0.5 * (HLFPI2 / ax + ax);
				xy.x = ax - f + MyMath.Sqrt(f * f - xy.y * xy.y, ref pj_Error);
				if (lam < 0.0)
					xy.x = -xy.x;
			} else {
				xy.x = 0.0;
			}

			return xy;
		}
	}
}
