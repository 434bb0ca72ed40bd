/*
 * Maps longitude and latitude on a sphere to x and y measured from phi0. Proj forces es to 0,
 * reads the absolute rlat_ts parameter into phi1 and picks mode 1 when phi1 exceeds EPS09. Fwd
 * then uses fxa and fxb from that mode.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	class Pj_Rpoly:ProjType
	{
		#region Fields
		internal double phi1;
		internal double fxa;
		internal double fxb;
		internal int mode;
		#endregion
		#region constructor
		/// <summary>
		/// Pj_Rpoly构造函数
		/// </summary>
		internal Pj_Rpoly(string id, string desc)
		{
			phi1 = System.Double.MinValue;
			fxa = System.Double.MinValue;
			fxb = System.Double.MinValue;

			this.id = id;
			this.desc = desc;
			this.pjConsts = new PJconsts();
			_InitPJconsts();
		}
		/// <summary>
		/// 初始化PJconst
		/// </summary>
		void _InitPJconsts()
		{
			pjConsts.datum_type = DatumType.PJD_UNKNOWN;
		}
		#endregion
		internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
		{
			if (pjConsts == null)
			{
				pjConsts = new PJconsts();
			}
			if ((phi1 = MyMath.Abs(ComFunc.GetParam(pjConsts.paras, "rlat_ts", ref pj_Error).f, ref pj_Error)) > DataConst.EPS09)
			{
				mode = 1;
			}
			else
			{
				mode = 0;
			}
			if (mode != 0)
			{
				// fxa·tan(lam·fxb) tends to lam/2 as phi1 shrinks, which is the mode-0 value; the
				// EPS09 cutoff keeps fxa = 0.5/fxb from growing without bound.
				fxb = 0.5 * MyMath.Sin(phi1, ref pj_Error);
				fxa = 0.5 / fxb;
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

			double t;
			if (mode != 0)
			{
				t = MyMath.Tan(lp.lam * fxb, ref pj_Error) * fxa;
			}
			else
			{
				t = 0.5 * lp.lam;
			}
			if (MyMath.Abs(lp.phi, ref pj_Error) < DataConst.EPS09)//判断两个小数是否相等
			{
				// On the equator x is 2t and y is −phi0; for example, mode 0 with lam 0.2 gives t
				// 0.1 and x 0.2.
				xy.x = t + t;
				xy.y = -pjConsts.phi0;
			}
			else
			{
				// xy.y first holds cot(phi); x is sin of the angle 2·atan(t·sin phi) times that,
				// and y adds (1 − cos of the angle)·cot(phi) to phi − phi0.
				xy.y = 1.0 / MyMath.Tan(lp.phi, ref pj_Error);
				xy.x = MyMath.Sin(t = 2.0 * MyMath.Atan(t * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error), ref pj_Error) * xy.y;
				xy.y = lp.phi - pjConsts.phi0 + (1.0 - MyMath.Cos(t, ref pj_Error)) * xy.y;
			}
			return xy;

		}
}
}
