using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Wagner I (Kavraiskiy VI); spherical. Urmaev Flat-Polar Sinusoidal with n = sqrt(3)/2.
	/// </summary>
	class Pj_Wag1 : ProjType
	{
		private const double C_x = 0.8773826753;
		private const double Cy = 1.139753528477;
		private const double N = 0.8660254037844386467637231707;

		internal double C_y;

		internal Pj_Wag1(string id, string desc)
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
			// Before this runs C_y is 0. At a pole theta = asin(N) = pi/3, so y = C_y pi/3, about
			// 1.378, and x there is C_x lam / 2, a flat pole line.
			C_y = Cy / N;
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

			xy.y /= C_y;
			lp.phi = ComFunc.aasin(MyMath.Sin(xy.y, ref pj_Error) / N, ref pj_Error);
			lp.lam = xy.x / (C_x * MyMath.Cos(xy.y, ref pj_Error));
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();

			lp.phi = ComFunc.aasin(N * MyMath.Sin(lp.phi, ref pj_Error), ref pj_Error);
			xy.x = C_x * lp.lam * MyMath.Cos(lp.phi, ref pj_Error);
			xy.y = C_y * lp.phi;
			return xy;
		}
	}
}
