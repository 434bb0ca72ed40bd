/*
 * Putnins P6' projection, implemented by delegating to Pj_Putp6. Proj builds a fresh Pj_Putp6,
 * overwrites its five constants and runs its Proj, and Fwd and Inv pass their calls on to that
 * instance. putp6 stays null until Proj runs, so Proj must come first.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Putnins P6'; spherical. Pj_Putp6 with other constants.
	/// </summary>
	class Pj_Putp6p : ProjType
	{
		/// <summary>
		/// Replaced on every Proj call. Fwd and Inv use whichever instance the latest Proj created.
		/// </summary>
		internal Pj_Putp6 putp6;

		internal Pj_Putp6p(string id, string desc)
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
			putp6 = new Pj_Putp6(id, desc);
			putp6.C_x = 0.44329;
			putp6.C_y = 0.80404;
			putp6.A = 6.0;
			putp6.B = 5.61125;
			putp6.D = 3.0;
			// The inner Proj sets es to 0 on the given pjConsts and returns it.
			return putp6.Proj(pjConsts, ref pj_Error);
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			return putp6.Inv(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			return putp6.Fwd(lp, pjConsts, ref pj_Error);
		}
	}
}
