using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Wagner IV; spherical. The Mollweide construction of Pj_Moll with the parallel of the auxiliary angle pi/3 at the pole.
	/// </summary>
	class Pj_Wag4 : ProjType
	{
		internal Pj_Moll moll;

		internal Pj_Wag4(string id, string desc)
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
			moll = new Pj_Moll(id, desc);
			return moll.setup(pjConsts, DataConst.PI / 3.0, ref pj_Error);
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
