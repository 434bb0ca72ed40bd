/*
 * Projects spherical latitude/longitude forward only: Proj forces es to 0, and Fwd derives x from
 * b, the product of cosine latitude and sine longitude, and y as an angle along the central
 * meridian's great circle.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Transverse Central Cylindrical; spherical, forward only.
	/// </summary>
	class Pj_Tcc : ProjType
	{
		internal Pj_Tcc(string id, string desc)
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
			double b, bt;

			// Example: phi 0 and lam 30 degrees give b 0.5 and bt 0.75, so x is 0.5 over 0.866,
			// about 0.577, and y is atan2(0, cos 30°) = 0.
			b = MyMath.Cos(lp.phi, ref pj_Error) * MyMath.Sin(lp.lam, ref pj_Error);
			// Points 90 degrees from the central meridian go to infinity.
			if ((bt = 1.0 - b * b) < DataConst.EPS10) {
				pj_Error = -20;
				return xy;
			}
			xy.x = b / MyMath.Sqrt(bt, ref pj_Error);
			xy.y = MyMath.Atan2(MyMath.Tan(lp.phi, ref pj_Error), MyMath.Cos(lp.lam, ref pj_Error), ref pj_Error);
			return xy;
		}
	}
}
