/*
 * Wagner V on the sphere as a Mollweide-type projection: Proj creates a Pj_Moll and sets its three
 * constants directly rather than through setup, and Fwd and Inv delegate to it, so Proj must run
 * first; Fact throws.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Wagner V; spherical. The Mollweide construction of Pj_Moll with fixed constants.
	/// </summary>
	class Pj_Wag5 : ProjType
	{
		internal Pj_Moll moll;

		internal Pj_Wag5(string id, string desc)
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
			// Each Proj call replaces any earlier Pj_Moll.
			moll = new Pj_Moll(id, desc);
			moll.C_x = 0.90977;
			moll.C_y = 1.65014;
			moll.C_p = 3.00896;
			pjConsts.es = 0.0;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			return moll.Inv(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			return moll.Fwd(lp, pjConsts, ref pj_Error);
		}
	}
}
