//PROJ_HEAD(mill, "Miller Cylindrical") "\n\tCyl, Sph";

namespace NorvoTix.MapKit.Layers
{
	class Pj_Mill : ProjType
	{
		/// <summary>
		/// Stores id and desc and gives the instance its own PJconsts with an unknown datum. Proj
		/// works on the PJconsts passed to it, not on this one.
		/// </summary>
		internal Pj_Mill(string id, string desc)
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


		/// <summary>
		/// Only makes sure a PJconsts exists and sets es to 0, so the sphere is assumed.
		/// </summary>
		internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
		{
			if (pjConsts == null) {
				pjConsts = new PJconsts();
			}
			pjConsts.es = 0;

			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			return new XY()
			{
				x = lp.lam,
				y = MyMath.Log(MyMath.Tan(DataConst.FORTPI + lp.phi * 0.4, ref pj_Error), ref pj_Error) * 1.25
			};
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{

			// Undoes Fwd with reciprocal factors: 0.8 = 1/1.25 before the exponential and 2.5 =
			// 1/0.4 after the arctangent. x comes back as lam unchanged.
			return new LP() { lam = xy.x, phi = 2.5 * (MyMath.Atan(MyMath.Exp(0.8 * xy.y, ref pj_Error), ref pj_Error) - DataConst.FORTPI) };
		}
	}
}
