using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Vitkovsky I (equidistant conic); spherical, standard parallels lat_1 and lat_2. Only the
	/// cone differs from Pj_Tissot.
	/// </summary>
	class Pj_Vitk1 : ProjType
	{
		/// <summary>
		/// Null until Proj runs; each Proj call replaces it.
		/// </summary>
		internal Pj_Tissot tissot;

		internal Pj_Vitk1(string id, string desc)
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
			double del = 0.0, cs;
			int error;

			tissot = new Pj_Tissot(id, desc);
			// A nonzero result from phi12 is copied into pj_Error and Proj returns null, leaving
			// the cone constants unset.
			if ((error = tissot.phi12(pjConsts, ref del, ref pj_Error)) != 0) {
				pj_Error = error;
				return null;
			}
			// cs keeps tan(del) for reuse in rho_c; n and rho_c come from del and tissot.sig
			// alone, and rho_0 moves rho_c by the origin latitude phi0.
			tissot.n = (cs = MyMath.Tan(del, ref pj_Error)) * MyMath.Sin(tissot.sig, ref pj_Error) / del;
			tissot.rho_c = del / (cs * MyMath.Tan(tissot.sig, ref pj_Error)) + tissot.sig;
			tissot.rho_0 = tissot.rho_c - pjConsts.phi0;
			pjConsts.es = 0.0;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			return tissot.Inv(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			return tissot.Fwd(lp, pjConsts, ref pj_Error);
		}
	}
}
