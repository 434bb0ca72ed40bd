using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Wagner IV; spherical. The Mollweide construction with the parallel of the auxiliary angle pi/3 at the pole.
	/// </summary>
	class Pj_Wag4 : ProjType
	{
		private const int MAX_ITER = 30;

		internal double C_x;
		internal double C_y;
		internal double C_p;

		internal Pj_Wag4(string id, string desc)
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
			double r, sp, p = DataConst.PI / 3.0, p2 = p + p;

			sp = MyMath.Sin(p, ref pj_Error);
			r = MyMath.Sqrt(DataConst.TWOPI * sp / (p2 + MyMath.Sin(p2, ref pj_Error)), ref pj_Error);
			C_x = 2.0 * r / DataConst.PI;
			C_y = r / sp;
			C_p = p2 + MyMath.Sin(p2, ref pj_Error);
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

			lp.phi = ComFunc.aasin(xy.y / C_y, ref pj_Error);
			lp.lam = xy.x / (C_x * MyMath.Cos(lp.phi, ref pj_Error));
			lp.phi += lp.phi;
			lp.phi = ComFunc.aasin((lp.phi + MyMath.Sin(lp.phi, ref pj_Error)) / C_p, ref pj_Error);
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double k, V;
			int i;

			// Newton iteration for t in t + sin(t) = C_p sin(phi); the auxiliary angle is t/2.
			k = C_p * MyMath.Sin(lp.phi, ref pj_Error);
			for (i = MAX_ITER; i > 0; --i) {
				lp.phi -= V = (lp.phi + MyMath.Sin(lp.phi, ref pj_Error) - k) /
					(1.0 + MyMath.Cos(lp.phi, ref pj_Error));
				if (MyMath.Abs(V, ref pj_Error) < DataConst.EPS07)
					break;
			}
			if (i == 0)
				lp.phi = (lp.phi < 0.0) ? -DataConst.HALFPI : DataConst.HALFPI;
			else
				lp.phi *= 0.5;
			xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
			xy.y = C_y * MyMath.Sin(lp.phi, ref pj_Error);
			return xy;
		}
	}
}
