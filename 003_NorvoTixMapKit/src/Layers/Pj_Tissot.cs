using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Tissot Conic; spherical, standard parallels lat_1 and lat_2. Pj_Vitk1 sets n, rho_c and
	/// rho_0 its own way and projects through Fwd and Inv.
	/// </summary>
	class Pj_Tissot : ProjType
	{
		internal double n;
		internal double rho_c;
		internal double rho_0;
		internal double sig;

		internal Pj_Tissot(string id, string desc)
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

			if ((error = phi12(pjConsts, ref del, ref pj_Error)) != 0) {
				pj_Error = error;
				return null;
			}
			// rho_0 has the form of an equal-area cone's radius at lat_0, while Fwd and Inv use a
			// radius linear in latitude, rho_c - phi (as PROJ does).
			n = MyMath.Sin(sig, ref pj_Error);
			cs = MyMath.Cos(del, ref pj_Error);
			rho_c = n / cs + cs / n;
			rho_0 = MyMath.Sqrt((rho_c - 2 * MyMath.Sin(pjConsts.phi0, ref pj_Error)) / n, ref pj_Error);
			pjConsts.es = 0.0;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double rho;

			rho = MyMath.Hypot(xy.x, xy.y = rho_0 - xy.y);
			if (n < 0.0) {
				rho = -rho;
				xy.x = -xy.x;
				xy.y = -xy.y;
			}
			lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
			lp.phi = rho_c - rho;
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double rho = rho_c - lp.phi;

			xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
			xy.y = rho_0 - rho * MyMath.Cos(lp.lam, ref pj_Error);
			return xy;
		}


		/// <summary>
		/// Reads lat_1 and lat_2: del is half their difference and sig their mean. Returns -41
		/// when one is missing and -42 when del or sig is zero, else 0.
		/// </summary>
		internal int phi12(PJconsts pjConsts, ref double del, ref int pj_Error)
		{
			double p1, p2;

			if (!ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).t ||
				!ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).t)
				return -41;
			p1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
			p2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
			del = 0.5 * (p2 - p1);
			sig = 0.5 * (p2 + p1);
			return (MyMath.Abs(del, ref pj_Error) < DataConst.EPS10 || MyMath.Abs(sig, ref pj_Error) < DataConst.EPS10) ? -42 : 0;
		}
	}
}
