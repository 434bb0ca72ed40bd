/*
 * Converts between latitude and longitude and the New Zealand Map Grid by a real series in
 * latitude followed by a complex polynomial. Proj overwrites the axis, origin and false offsets
 * with fixed values. Fwd turns the latitude offset from phi0 into units of 1e5 arc seconds, sums
 * the tpsi series, and passes that with longitude as a complex number to Pj_Mil_os.pj_zpoly1. Inv
 * inverts the polynomial by Newton's method and sums the tphi series back to latitude. The
 * coefficient tables are static and shared by all instances.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// New Zealand Map Grid (ellipsoid). The grid is fixed: International major axis, origin
	/// 41 S 173 E, false easting 2510000 and northing 6023150, whatever the parameters say.
	/// </summary>
	class Pj_Nzmg : ProjType
	{
		private const double EPSLN = 1.0e-10;
		// Latitudes in the series are counted in units of 1e5 arc seconds.
		private const double SEC5_TO_RAD = 0.4848136811095359935899141023;
		private const double RAD_TO_SEC5 = 2.062648062470963551564733573;
		/// <summary>
		/// Highest index of tpsi and tphi, where Horner's scheme in Fwd and Inv starts.
		/// </summary>
		private const int Ntpsi = 9;
		private const int Ntphi = 8;

		private static readonly double[] bf_r = { 0.7557853228, 0.249204646, -0.001541739, -0.10162907, -0.26623489, -0.6870983 };
		private static readonly double[] bf_i = { 0.0, 0.003371507, 0.041058560, 0.01727609, -0.36249218, -1.1651967 };
		private static readonly double[] tphi = { 1.5627014243, 0.5185406398, -0.03333098, -0.1052906, -0.0368594, 0.007317, 0.01220, 0.00394, -0.0013 };
		private static readonly double[] tpsi = { 0.6399175073, -0.1358797613, 0.063294409, -0.02526853, 0.0117879, -0.0055161, 0.0026906, -0.001333, 0.00067, -0.00034 };

		internal Pj_Nzmg(string id, string desc)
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
			pjConsts.ra = 1.0 / (pjConsts.a = 6378388.0);
			pjConsts.lam0 = DataConst.DEG_TO_RAD * 173.0;
			pjConsts.phi0 = DataConst.DEG_TO_RAD * -41.0;
			pjConsts.x0 = 2510000.0;
			pjConsts.y0 = 6023150.0;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			int nn, i;
			double pr, pi, fr, fi, fpr, fpi, dpr, dpi, den;

			// Newton's method on the complex polynomial, with y as the real part.
			pr = xy.y;
			pi = xy.x;
			// The loop runs at most 20 steps. nn is zero afterwards only when no step met EPSLN,
			// because break leaves it at one or more.
			for (nn = 20; nn != 0; --nn) {
				Pj_Mil_os.pj_zpolyd1(pr, pi, bf_r, bf_i, out fr, out fi, out fpr, out fpi);
				fr -= xy.y;
				fi -= xy.x;
				den = fpr * fpr + fpi * fpi;
				// dpr, dpi is minus the complex quotient (fr + i fi) / (fpr + i fpi), worked out
				// as the numerator times the conjugate, divided by den.
				pr += dpr = -(fr * fpr + fi * fpi) / den;
				pi += dpi = -(fi * fpr - fr * fpi) / den;
				if ((MyMath.Abs(dpr, ref pj_Error) + MyMath.Abs(dpi, ref pj_Error)) <= EPSLN)
					break;
			}
			if (nn != 0) {
				lp.lam = pi;
				// Horner's scheme from tphi[8] down to tphi[0]; the sum times pr gives the
				// latitude offset in 1e5 arc seconds.
				for (lp.phi = tphi[i = Ntphi]; i != 0; --i)
					lp.phi = tphi[i - 1] + pr * lp.phi;
				lp.phi = pjConsts.phi0 + pr * lp.phi * SEC5_TO_RAD;
			} else {
				lp.lam = lp.phi = Double.PositiveInfinity;
				pj_Error = -20;
			}

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double pr, pi;
			int i;

			lp.phi = (lp.phi - pjConsts.phi0) * RAD_TO_SEC5;
			// The series is multiplied by the latitude term and so has no constant part, which
			// maps phi0 to real part zero.
			for (pr = tpsi[i = Ntpsi]; i != 0; --i)
				pr = tpsi[i - 1] + lp.phi * pr;
			pr *= lp.phi;
			pi = lp.lam;
			Pj_Mil_os.pj_zpoly1(pr, pi, bf_r, bf_i, out xy.y, out xy.x);

			return xy;
		}
	}
}
