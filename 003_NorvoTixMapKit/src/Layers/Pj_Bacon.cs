/*
 * Maps spherical coordinates forward only, reusing Pj_Apian.Globular for the meridians; Proj only
 * forces es to 0.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Bacon Globular, spherical form only; no inverse. The meridians are those of Pj_Apian.
	/// </summary>
	class Pj_Bacon : ProjType
	{
		internal Pj_Bacon(string id, string desc)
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
			// The height is (pi/2) sin phi rather than phi, so parallels crowd toward the poles,
			// while the poles still sit at ±pi/2 as in Pj_Apian.
			return Pj_Apian.Globular(lp.lam, DataConst.HALFPI * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
		}
	}
}
