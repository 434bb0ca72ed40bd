using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Miller oblated stereographic (sphere) for Europe and Africa: a stereographic projection
	/// centred at 20 E, 18 N, reshaped by a complex polynomial of degree 3. Pj_Lee_os sets up
	/// its own centre and coefficients through Setup; Pj_Nzmg uses the polynomial.
	/// </summary>
	class Pj_Mil_os : ProjType
	{
		private const double EPSLN = 1.0e-12;
		// Coefficients of the complex polynomial, real and imaginary parts.
		private static readonly double[] AB_r = { 0.924500, 0.0, 0.019430 };
		private static readonly double[] AB_i = { 0.0, 0.0, 0.0 };

		private double[] coef_r;
		private double[] coef_i;
		private double cchio;
		private double schio;

		internal Pj_Mil_os(string id, string desc)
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
			// The centre is fixed; any lon_0/lat_0 given is replaced. es is cleared but e is kept,
			// so Fwd and Inv still use the conformal latitude of the ellipsoid given, while the
			// centre itself is taken as on the sphere.
			pjConsts.lam0 = DataConst.DEG_TO_RAD * 20.0;
			pjConsts.phi0 = DataConst.DEG_TO_RAD * 18.0;
			return Setup(pjConsts, AB_r, AB_i, ref pj_Error);
		}


		/// <summary>
		/// Takes the polynomial with coefficients ab_r + i ab_i and the centre phi0 on the sphere.
		/// </summary>
		internal PJconsts Setup(PJconsts pjConsts, double[] ab_r, double[] ab_i, ref int pj_Error)
		{
			coef_r = ab_r;
			coef_i = ab_i;
			pjConsts.es = 0.0;
			schio = MyMath.Sin(pjConsts.phi0, ref pj_Error);
			cchio = MyMath.Cos(pjConsts.phi0, ref pj_Error);
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			int nn;
			double pr, pi, fr, fi, fpr, fpi, dpr, dpi;
			double den, rh = 0.0, z, sinz = 0.0, cosz = 0.0, chi, phi = 0.0, esphi, dphi;

			// Newton's method on the complex polynomial gives the stereographic point.
			pr = xy.x;
			pi = xy.y;
			for (nn = 20; nn != 0; --nn) {
				pj_zpolyd1(pr, pi, coef_r, coef_i, out fr, out fi, out fpr, out fpi);
				fr -= xy.x;
				fi -= xy.y;
				den = fpr * fpr + fpi * fpi;
				pr += dpr = -(fr * fpr + fi * fpi) / den;
				pi += dpi = -(fi * fpr - fr * fpi) / den;
				if ((MyMath.Abs(dpr, ref pj_Error) + MyMath.Abs(dpi, ref pj_Error)) <= EPSLN)
					break;
			}
			if (nn != 0) {
				rh = MyMath.Hypot(pr, pi);
				z = 2.0 * MyMath.Atan(0.5 * rh, ref pj_Error);
				sinz = MyMath.Sin(z, ref pj_Error);
				cosz = MyMath.Cos(z, ref pj_Error);
				if (MyMath.Abs(rh, ref pj_Error) <= EPSLN) {
					lp.lam = 0.0;
					lp.phi = pjConsts.phi0;
					return lp;
				}
				chi = ComFunc.aasin(cosz * schio + pi * sinz * cchio / rh, ref pj_Error);
				phi = chi;
				for (nn = 20; nn != 0; --nn) {
					esphi = pjConsts.e * MyMath.Sin(phi, ref pj_Error);
					dphi = 2.0 * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + chi) * 0.5, ref pj_Error) *
						MyMath.Pow((1.0 + esphi) / (1.0 - esphi), pjConsts.e * 0.5, ref pj_Error), ref pj_Error) - DataConst.HALFPI - phi;
					phi += dphi;
					if (MyMath.Abs(dphi, ref pj_Error) <= EPSLN)
						break;
				}
			}
			if (nn != 0) {
				lp.phi = phi;
				lp.lam = MyMath.Atan2(pr * sinz, rh * cchio * cosz - pi * schio * sinz, ref pj_Error);
			} else {
				lp.lam = lp.phi = Double.PositiveInfinity;
				pj_Error = -20;
			}

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double sinlon, coslon, esphi, chi, schi, cchi, s, denom, pr, pi;

			sinlon = MyMath.Sin(lp.lam, ref pj_Error);
			coslon = MyMath.Cos(lp.lam, ref pj_Error);
			esphi = pjConsts.e * MyMath.Sin(lp.phi, ref pj_Error);
			chi = 2.0 * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + lp.phi) * 0.5, ref pj_Error) *
				MyMath.Pow((1.0 - esphi) / (1.0 + esphi), pjConsts.e * 0.5, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
			schi = MyMath.Sin(chi, ref pj_Error);
			cchi = MyMath.Cos(chi, ref pj_Error);
			// The antipode of the centre has no stereographic image.
			denom = 1.0 + schio * schi + cchio * cchi * coslon;
			if (denom == 0.0) {
				pj_Error = -20;
				return xy;
			}
			s = 2.0 / denom;
			pr = s * cchi * sinlon;
			pi = s * (cchio * schi - schio * cchi * coslon);
			pj_zpoly1(pr, pi, coef_r, coef_i, out xy.x, out xy.y);

			return xy;
		}


		// z (C[0] + z (C[1] + ... + z C[n])) for the complex z = zr + i zi and C = C_r + i C_i.
		internal static void pj_zpoly1(double zr, double zi, double[] C_r, double[] C_i, out double ar, out double ai)
		{
			double t;
			int n = C_r.Length - 1;

			ar = C_r[n];
			ai = C_i[n];
			while (n-- > 0) {
				t = ar;
				ar = C_r[n] + zr * t - zi * ai;
				ai = C_i[n] + zr * ai + zi * t;
			}
			t = ar;
			ar = zr * t - zi * ai;
			ai = zr * ai + zi * t;
		}


		// The same polynomial together with its derivative (br, bi).
		internal static void pj_zpolyd1(double zr, double zi, double[] C_r, double[] C_i, out double ar, out double ai,
			out double br, out double bi)
		{
			double t;
			int n = C_r.Length - 1;
			bool first = true;

			ar = br = C_r[n];
			ai = bi = C_i[n];
			while (n-- > 0) {
				if (first)
					first = false;
				else {
					t = br;
					br = ar + zr * t - zi * bi;
					bi = ai + zr * bi + zi * t;
				}
				t = ar;
				ar = C_r[n] + zr * t - zi * ai;
				ai = C_i[n] + zr * ai + zi * t;
			}
			t = br;
			br = ar + zr * t - zi * bi;
			bi = ai + zr * bi + zi * t;
			t = ar;
			ar = zr * t - zi * ai;
			ai = zr * ai + zi * t;
		}
	}
}
