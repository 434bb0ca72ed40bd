/*
 * Forward-only van der Grinten II on the sphere: Proj just sets es to 0, Inv and Fact throw, and
 * Fwd works on absolute values of lam and phi, then restores their signs at the end.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// van der Grinten II; spherical, forward only.
	/// </summary>
	class Pj_Vandg2 : ProjType
	{
		private const double TOL = 1e-10;
		/* 2 / pi */
		private const double TWORPI = 0.63661977236758134308;

		internal Pj_Vandg2(string id, string desc)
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
			double x1, at, bt, ct;

			// bt = |2 phi / pi| is 1 at a pole; beyond a pole ct is clamped to 0 instead of taking
			// the root of a negative number.
			bt = MyMath.Abs(TWORPI * lp.phi, ref pj_Error);
			if ((ct = 1.0 - bt * bt) < 0.0)
				ct = 0.0;
			else
				ct = MyMath.Sqrt(ct, ref pj_Error);
			// Near lam = 0 the pi / lam term below would blow up, so the central meridian is
			// handled apart; phi = pi/2 gives bt 1, ct 0 and y = pi.
			if (MyMath.Abs(lp.lam, ref pj_Error) < TOL) {
				xy.x = 0.0;
				xy.y = DataConst.PI * (lp.phi < 0.0 ? -bt : bt) / (1.0 + ct);
			} else {
				at = 0.5 * MyMath.Abs(DataConst.PI / lp.lam - lp.lam / DataConst.PI, ref pj_Error);
				x1 = (ct * MyMath.Sqrt(1.0 + at * at, ref pj_Error) - at * ct * ct) /
					(1.0 + at * at * bt * bt);
				xy.x = DataConst.PI * x1;
				// At phi 0, lam pi: at is 0 and x1 is 1, so x = pi, and the TOL term leaves the
				// root's argument at 1e-10, giving y of about 3.1e-5.
				xy.y = DataConst.PI * MyMath.Sqrt(1.0 - x1 * (x1 + 2.0 * at) + TOL, ref pj_Error);
				if (lp.lam < 0.0)
					xy.x = -xy.x;
				if (lp.phi < 0.0)
					xy.y = -xy.y;
			}
			return xy;
		}
	}
}
