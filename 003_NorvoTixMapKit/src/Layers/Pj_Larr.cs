/*
 * Projects spherical longitude and latitude to the plane with the Larrivee formulas in Fwd. Proj
 * only zeroes es, and Inv and Fact throw.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Larrivee (sphere), forward only.
	/// </summary>
	class Pj_Larr : ProjType
	{
		private const double SIXTH = 0.16666666666666666;

		internal Pj_Larr(string id, string desc)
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

			// On the equator the square root is 1, so x = lam and y = 0. Away from it, y grows
			// with latitude and, through cos(lam / 6), with |lam|.
			xy.x = 0.5 * lp.lam * (1.0 + MyMath.Sqrt(MyMath.Cos(lp.phi, ref pj_Error), ref pj_Error));
			xy.y = lp.phi / (MyMath.Cos(0.5 * lp.phi, ref pj_Error) * MyMath.Cos(SIXTH * lp.lam, ref pj_Error));

			return xy;
		}
	}
}
