using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Universal Polar Stereographic: the ellipsoidal polar stereographic with k0 0.994 and false
	/// easting and northing of 2000 km, north or south (+south).
	/// </summary>
	class Pj_Ups : ProjType
	{
		internal Pj_Stere stere;

		internal Pj_Ups(string id, string desc)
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
			pjConsts.phi0 = ComFunc.GetParam(pjConsts.paras, "bsouth", ref pj_Error).i != 0 ? -DataConst.HALFPI : DataConst.HALFPI;
			// Only the ellipsoidal form is defined.
			if (0 == pjConsts.es) {
				pj_Error = -34;
				return null;
			}
			pjConsts.k0 = .994;
			pjConsts.x0 = 2000000.0;
			pjConsts.y0 = 2000000.0;
			pjConsts.lam0 = 0.0;
			stere = new Pj_Stere(id, desc);
			return stere.Setup(pjConsts, DataConst.HALFPI, ref pj_Error);
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			return stere.Inv(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			return stere.Fwd(lp, pjConsts, ref pj_Error);
		}
	}
}
