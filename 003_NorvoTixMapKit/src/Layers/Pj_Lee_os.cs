using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Lee oblated stereographic (sphere) for the Pacific: a stereographic projection centred at
	/// 165 W, 10 S, reshaped by a complex polynomial of degree 3. The maths is that of Pj_Mil_os,
	/// with other coefficients.
	/// </summary>
	class Pj_Lee_os : ProjType
	{
		// Coefficients of the complex polynomial, real and imaginary parts.
		private static readonly double[] AB_r = { 0.721316, 0.0, -0.0088162 };
		private static readonly double[] AB_i = { 0.0, 0.0, -0.00617325 };

		internal Pj_Mil_os mil_os;

		internal Pj_Lee_os(string id, string desc)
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
			// The centre is fixed; any lon_0/lat_0 given is replaced.
			pjConsts.lam0 = DataConst.DEG_TO_RAD * -165.0;
			pjConsts.phi0 = DataConst.DEG_TO_RAD * -10.0;
			mil_os = new Pj_Mil_os(id, desc);
			return mil_os.Setup(pjConsts, AB_r, AB_i, ref pj_Error);
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			return mil_os.Inv(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			return mil_os.Fwd(lp, pjConsts, ref pj_Error);
		}
	}
}
