/*
 * Maps geographic coordinates by a stereographic projection of the conformal sphere, then passes
 * the complex result through a fixed polynomial; the inverse uses two iterations. Proj fixes the
 * centre and calls Setup, which picks ellipsoid or sphere coefficients by whether es is nonzero.
 * Setup overwrites a and ra, and on the ellipsoid also es and e, and stores the sine and cosine of
 * the centre's conformal latitude. Fwd and Inv read these fields afterwards.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Modified Stereographic of Alaska; centre and ellipsoid (Clarke 1866) or sphere are fixed.
	/// Pj_Gs48 and Pj_Gs50 set up their own centre and coefficients through Setup.
	/// </summary>
	class Pj_Alsk : ProjType
	{
		const double EPSLN = 1e-10;

		/// <summary>
		/// Coefficient tables that Setup installs as zcoeff: ABE on the ellipsoid and ABS on the
		/// sphere. Entry k multiplies z to the power k + 1.
		/// </summary>
		static readonly Complex[] ABE = { C(.9945303, 0.0), C(.0052083, -.0027404), C(.0072721, .0048181),
			C(-.0151089, -.1932526), C(.0642675, -.1381226), C(.3582802, -.2884586) };
		static readonly Complex[] ABS = { C(.9972523, 0.0), C(.0052513, -.0041175), C(.0074606, .0048125),
			C(-.0153783, -.1968253), C(.0636871, -.1408027), C(.3660976, -.2937382) };

		Complex[] zcoeff;
		double cchio;
		double schio;

		internal Pj_Alsk(string id, string desc)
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
			pjConsts.lam0 = DataConst.DEG_TO_RAD * -152.0;
			pjConsts.phi0 = DataConst.DEG_TO_RAD * 64.0;
			return Setup(pjConsts, ABE, ABS, ref pj_Error);
		}


		/// <summary>
		/// Fixes the ellipsoid (Clarke 1866) with coefficients abe, or the sphere with abs, and
		/// the conformal latitude of the centre phi0.
		/// </summary>
		internal PJconsts Setup(PJconsts pjConsts, Complex[] abe, Complex[] abs, ref int pj_Error)
		{
			double esphi, chio;

			// Only whether es is nonzero matters here, because the incoming a, es and e are
			// replaced.
			if (0 != pjConsts.es) {
				zcoeff = abe;
				pjConsts.a = 6378206.4;
				pjConsts.e = MyMath.Sqrt(pjConsts.es = 0.00676866, ref pj_Error);
				// The conformal latitude of the centre.
				esphi = pjConsts.e * MyMath.Sin(pjConsts.phi0, ref pj_Error);
				chio = 2.0 * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + pjConsts.phi0) * .5, ref pj_Error) *
					MyMath.Pow((1.0 - esphi) / (1.0 + esphi), pjConsts.e * .5, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
			} else {
				zcoeff = abs;
				pjConsts.a = 6370997.0;
				chio = pjConsts.phi0;
			}
			pjConsts.ra = 1.0 / pjConsts.a;
			schio = MyMath.Sin(chio, ref pj_Error);
			cchio = MyMath.Cos(chio, ref pj_Error);
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			Complex p, fxy, fpxy, dp;
			double den, rh, z, sinz, cosz, chi, phi, dphi, esphi;
			int nn;

			// Newton solve of the polynomial for the stereographic point p.
			p.r = xy.x;
			p.i = xy.y;
			// Newton's method on f(p) = zpoly1(p) - (x, y), starting at p = (x, y), for at most 20
			// steps. The step dp = -f / f' is a complex division written out through the conjugate
			// of f'.
			for (nn = 20; nn > 0; --nn) {
				fxy = zpolyd1(p, zcoeff, out fpxy);
				fxy.r -= xy.x;
				fxy.i -= xy.y;
				den = fpxy.r * fpxy.r + fpxy.i * fpxy.i;
				dp.r = -(fxy.r * fpxy.r + fxy.i * fpxy.i) / den;
				dp.i = -(fxy.i * fpxy.r - fxy.r * fpxy.i) / den;
				p.r += dp.r;
				p.i += dp.i;
				if ((MyMath.Abs(dp.r, ref pj_Error) + MyMath.Abs(dp.i, ref pj_Error)) <= EPSLN)
					break;
			}
			// nn reaches 0 only when every step ran without meeting EPSLN, which means the solve
			// did not converge.
			if (nn == 0) {
				pj_Error = -20;
				return lp;
			}
			rh = MyMath.Hypot(p.r, p.i);
			// Inverts the stereographic radius rh = 2 tan(z/2) to get the angular distance z from
			// the centre.
			z = 2.0 * MyMath.Atan(.5 * rh, ref pj_Error);
			sinz = MyMath.Sin(z, ref pj_Error);
			cosz = MyMath.Cos(z, ref pj_Error);
			if (MyMath.Abs(rh, ref pj_Error) <= EPSLN) {
				lp.phi = pjConsts.phi0;
				lp.lam = 0.0;
				return lp;
			}
			// Back from the conformal latitude chi to the geodetic one.
			chi = ComFunc.aasin(cosz * schio + p.i * sinz * cchio / rh, ref pj_Error);
			phi = chi;
			// Fixed-point iteration for phi from chi, at most 20 passes. With e = 0 the first pass
			// gives dphi = 0, so phi = chi.
			for (nn = 20; nn > 0; --nn) {
				esphi = pjConsts.e * MyMath.Sin(phi, ref pj_Error);
				dphi = 2.0 * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + chi) * .5, ref pj_Error) *
					MyMath.Pow((1.0 + esphi) / (1.0 - esphi), pjConsts.e * .5, ref pj_Error), ref pj_Error) - DataConst.HALFPI - phi;
				phi += dphi;
				if (MyMath.Abs(dphi, ref pj_Error) <= EPSLN)
					break;
			}
			if (nn == 0) {
				pj_Error = -20;
				return lp;
			}
			lp.phi = phi;
			lp.lam = MyMath.Atan2(p.r * sinz, rh * cchio * cosz - p.i * schio * sinz, ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			Complex p;
			double sinlon, coslon, esphi, chi, schi, cchi, s;

			// Oblique stereographic of the conformal sphere, then the complex polynomial.
			sinlon = MyMath.Sin(lp.lam, ref pj_Error);
			coslon = MyMath.Cos(lp.lam, ref pj_Error);
			esphi = pjConsts.e * MyMath.Sin(lp.phi, ref pj_Error);
			chi = 2.0 * MyMath.Atan(MyMath.Tan((DataConst.HALFPI + lp.phi) * .5, ref pj_Error) *
				MyMath.Pow((1.0 - esphi) / (1.0 + esphi), pjConsts.e * .5, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
			schi = MyMath.Sin(chi, ref pj_Error);
			cchi = MyMath.Cos(chi, ref pj_Error);
			// s = 2 / (1 + cos c), where c is the angular distance from the centre on the
			// conformal sphere. At the centre s = 1 and p = (0, 0).
			s = 2.0 / (1.0 + schio * schi + cchio * cchi * coslon);
			p.r = s * cchi * sinlon;
			p.i = s * (cchio * schi - schio * cchi * coslon);
			p = zpoly1(p, zcoeff);
			xy.x = p.r;
			xy.y = p.i;

			return xy;
		}


		/// <summary>
		/// z times the polynomial with coefficients C[0..n], by Horner's rule.
		/// </summary>
		Complex zpoly1(Complex z, Complex[] C)
		{
			Complex a;
			double t;
			int n = C.Length - 1;

			// Horner's rule: after the loop a = the sum of C[k] z^k, and the final multiply by z
			// raises every power by one. For C = {c0, c1}, a goes c1, then c0 + z c1, then z c0 +
			// z² c1.
			a = C[n];
			while (n-- > 0) {
				t = a.r;
				a.r = C[n].r + z.r * t - z.i * a.i;
				a.i = C[n].i + z.r * a.i + z.i * t;
			}
			t = a.r;
			a.r = z.r * t - z.i * a.i;
			a.i = z.r * a.i + z.i * t;
			return a;
		}


		/// <summary>
		/// As zpoly1, also giving the derivative in der.
		/// </summary>
		Complex zpolyd1(Complex z, Complex[] C, out Complex der)
		{
			Complex a, b;
			double t;
			int n = C.Length - 1;
			bool first = true;

			// b tracks the derivative alongside a. For C = {c0, c1}, after the loop a = c0 + z c1
			// and b = c1, and the last update makes b = c0 + 2 z c1, the derivative of z c0 + z²
			// c1.
			a = b = C[n];
			while (n-- > 0) {
				if (first) {
					first = false;
				} else {
					t = b.r;
					b.r = a.r + z.r * t - z.i * b.i;
					b.i = a.i + z.r * b.i + z.i * t;
				}
				t = a.r;
				a.r = C[n].r + z.r * t - z.i * a.i;
				a.i = C[n].i + z.r * a.i + z.i * t;
			}
			t = b.r;
			b.r = a.r + z.r * t - z.i * b.i;
			b.i = a.i + z.r * b.i + z.i * t;
			t = a.r;
			a.r = z.r * t - z.i * a.i;
			a.i = z.r * a.i + z.i * t;
			der = b;
			return a;
		}


		internal static Complex C(double r, double i)
		{
			Complex c;
			c.r = r;
			c.i = i;
			return c;
		}
	}
}
