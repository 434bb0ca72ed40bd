/*
 * Builds and evaluates a series projection about the origin latitude phi0. Proj makes a
 * meridian-distance table from es, stores the distance s0 to phi0, and derives the A/B
 * coefficients for Fwd and the C/D coefficients for Inv. Fwd expands in the meridian distance from
 * s0 and in a cosine-scaled longitude. Inv runs polynomials in x/k0 and y/k0, then solves for
 * latitude by Newton iteration on the same table. Proj must run before Fwd or Inv.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// 项目Pj_Rouss
	/// </summary>
	class Pj_Rouss:ProjType
	{
		internal double s0;
		internal double A1;
		internal double A2;
		internal double A3;
		internal double A4;
		internal double A5;
		internal double A6;
		internal double B1, B2, B3, B4, B5, B6, B7, B8;
		internal double C1, C2, C3, C4, C5, C6, C7, C8;
		internal double D1, D2, D3, D4, D5, D6, D7, D8, D9, D10, D11;
		internal MDIST en = new MDIST(0, 0, 0, null);

		#region constructor
		/// <summary>
		/// Caps both the series length in proj_mdist_ini and the number of Newton steps in
		/// proj_inv_mdist.
		/// </summary>
		readonly int MAX_ITER = 20;
		/// <summary>
		/// Pj_Rouss构造函数
		/// </summary>
		internal Pj_Rouss(string id, string desc)
		{
			// The coefficients stay at double.MinValue until Proj computes them.
			s0 = System.Double.MinValue;
			A1 = System.Double.MinValue;
			A2 = System.Double.MinValue;
			A3 = System.Double.MinValue;
			A4 = System.Double.MinValue;
			A5 = System.Double.MinValue;
			A6 = System.Double.MinValue;
			B1 = System.Double.MinValue;
			B2 = System.Double.MinValue;
			B3 = System.Double.MinValue;
			B4 = System.Double.MinValue;
			B5 = System.Double.MinValue;
			B6 = System.Double.MinValue;
			B7 = System.Double.MinValue;
			B8 = System.Double.MinValue;
			C1 = System.Double.MinValue;
			C2 = System.Double.MinValue;
			C3 = System.Double.MinValue;
			C4 = System.Double.MinValue;
			C5 = System.Double.MinValue;
			C6 = System.Double.MinValue;
			C7 = System.Double.MinValue;
			C8 = System.Double.MinValue;
			D1 = System.Double.MinValue;
			D2 = System.Double.MinValue;
			D3 = System.Double.MinValue;
			D4 = System.Double.MinValue;
			D5 = System.Double.MinValue;
			D6 = System.Double.MinValue;
			D7 = System.Double.MinValue;
			D8 = System.Double.MinValue;
			D9 = System.Double.MinValue;
			D10 = System.Double.MinValue;
			D11 = System.Double.MinValue;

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
		internal override PJconsts Proj(
			PJconsts pjConsts, ref int pj_Error)
		{
			if (pjConsts == null)
			{
				pjConsts = new PJconsts();
			}
			this.en = this.proj_mdist_ini(pjConsts.es);
			double R_Sqrt;
			double tempDouble = MyMath.Sin(pjConsts.phi0, ref pj_Error);
			s0 = this.proj_mdist(pjConsts.phi0, tempDouble, MyMath.Cos(pjConsts.phi0, ref pj_Error), this.en, ref pj_Error);
			// From here tempDouble holds es·sin²(phi0), which A2, B3 and D3 reuse; Q_sphi2 holds 1
			// − es·sin²(phi0), and R_Sqrt is its inverse square root.
			double Q_sphi2 = 1.0 - (tempDouble *= pjConsts.es * tempDouble);
			R_Sqrt = 1 / MyMath.Sqrt(Q_sphi2, ref pj_Error);

			double el, B;
			el = Q_sphi2 * Q_sphi2 / pjConsts.one_es;
			double el_square = el * el;
			// Q_sphi2 now holds tan(phi0) and B holds its square; every coefficient below is built
			// from these.
			Q_sphi2 = MyMath.Tan(pjConsts.phi0, ref pj_Error);
			B= (Q_sphi2 * Q_sphi2);
			// C1 and C2 share the values of A1 and A2. Example: with es 0, one_es 1 and phi0 0, el
			// is 1 and B is 0, so A1 = C1 = 0.25, A2 = C2 = −1/12 and A3 is 0.
			this.C1 =(this.A1 = el / 4.0);
			this.C2 =(this.A2 = el * (2.0 * B- 1.0 - 2.0 * tempDouble) / 12.0);
			this.A3 = el * Q_sphi2 * (1 + 4 * B) / (12 * R_Sqrt);
			this.A4 = el_square / 24.0;
			this.A5 = el_square * (-1 + B* (11 + 12 * B)) / 24.0;
			this.A6 = el_square * (-2 + B* (11 - 2 * B)) / 240.0;
			this.B1 = Q_sphi2 / (2 * R_Sqrt);
			this.B2 = el / 12.0;
			this.B3 = el * (1 + 2 * B- 2 * tempDouble) / 4.0;
			this.B4 = el * Q_sphi2 * (2.0 - B) / (24 * R_Sqrt);
			this.B5 = el * Q_sphi2 * (5 + 4 * B) / (8 * R_Sqrt);
			this.B6 = el_square * (-2 + B* (-5 + 6 * B)) / 48.0;
			this.B7 = el_square * (5 + B* (19 + 12 * B)) / 24.0;
			this.B8 = el_square / 120.0;
			this.C3 = el * Q_sphi2 * (1 + B) / (3 * R_Sqrt);
			this.C4 = el_square * (-3 + B* (34 + 22 * B)) / 240.0;
			this.C5 = el_square * (4 + B* (13 + 12 * B)) / 24.0;
			this.C6 = el_square / 16.0;
			this.C7 = el_square * Q_sphi2 * (11 + B* (33 + B* 16)) / (48.0 * R_Sqrt);
			this.C8 = el_square * Q_sphi2 * (1 + B* 4) / (36.0 * R_Sqrt);
			this.D1 = Q_sphi2 / (2.0 * R_Sqrt);
			this.D2 = el / 12.0;
			this.D3 = el * (2 * B+ 1 - 2 * tempDouble) / 4.0;
			this.D4 = el * Q_sphi2 * (1 + B) / (8 * R_Sqrt);
			this.D5 = el * Q_sphi2 * (1 + 2 * B) / (4 * R_Sqrt);
			this.D6 = el_square * (1 + B* (6 + B* 6)) / 16.0;
			this.D7 = el_square * B* (3 + 4 * B) / 8.0;
			this.D8 = el_square / 80.0;
			this.D9 = el_square * Q_sphi2 * (-21 + B* (178 - B* 26)) / 720.0;
			this.D10 = el_square * Q_sphi2 * (29 + B* (86 + B* 48)) / (96.0 * R_Sqrt);
			this.D11 = el_square * Q_sphi2 * (37 + 44 * B) / (96.0 * R_Sqrt);
			return pjConsts;
		}

		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();

			double y, Ce, Cn, Q_cosphi;
			Ce = xy.x / pjConsts.k0;
			Cn = xy.y / pjConsts.k0;
			double Ce_square = Ce * Ce;
			double Cn_square = Cn * Cn;
			// Recovers the cosine-scaled longitude that Fwd calls Q_N; the next statement recovers
			// a meridian distance, which proj_inv_mdist turns into a latitude.
			Q_cosphi = Ce * (1 - C1 * Cn_square + Ce_square * (C2 + C3 * Cn - C4 * Ce_square + C5 * Cn_square - C7 * Ce_square * Cn) + Cn_square * (C6 * Cn_square - C8 * Ce_square * Cn));
			y = s0 + Cn * (1 + Cn_square * (-D2 + D8 * Cn_square)) +
				Ce_square * (-D1 + Cn * (-D3 + Cn * (-D5 + Cn * (-D7 + Cn * D11))) +
							 Ce_square * (D4 + Cn * (D6 + Cn * D10) - Ce_square * D9));
			// If the iteration does not converge, pj_Error becomes -17 and the last estimate is
			// still used.
			lp.phi = this.proj_inv_mdist(y, this.en, ref pj_Error);
			y = MyMath.Sin(lp.phi, ref pj_Error);
			// Undoes Fwd's Q_N = lam·cos(phi)/sqrt(1 − es·sin²phi).
			lp.lam = Q_cosphi * MyMath.Sqrt(1.0 - pjConsts.es * y * y, ref pj_Error) / MyMath.Cos(lp.phi, ref pj_Error);
			return lp;
		}

		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double Q_N, Q_cosphi, Q_sinphi, L_S = 0.0d, Q_Rn;
			Q_cosphi = MyMath.Cos(lp.phi, ref pj_Error);
			Q_sinphi = MyMath.Sin(lp.phi, ref pj_Error);
			// L_S is the meridian distance from phi0, so a point on phi0 gives 0.
			L_S = this.proj_mdist(lp.phi, Q_sinphi, Q_cosphi, this.en, ref pj_Error) - s0;
			double L_S_power = L_S * L_S;
			Q_N = lp.lam * Q_cosphi / MyMath.Sqrt(1.0 - pjConsts.es * Q_sinphi * Q_sinphi, ref pj_Error);
			Q_Rn = Q_N * Q_N;
			// Both outputs are polynomials in L_S and Q_N² scaled by k0; with lam 0 and phi equal
			// to phi0, x and y both come out 0.
			xy.x = pjConsts.k0 * Q_N * (1.0 + L_S_power * (A1 + L_S_power * A4) - Q_Rn * (A2 + L_S * A3 + L_S_power * A5 + Q_Rn * A6));
			xy.y = pjConsts.k0 * (Q_Rn * (B1 + Q_Rn * B4) + L_S * (1.0 + Q_Rn * (B3 - Q_Rn * B6) + L_S_power * (B2 + L_S_power * B8) + L_S * Q_Rn * (B5 + L_S * B7)));
			return xy;
		}

		/// <summary>
		/// The first loop subtracts series terms from remain until a term no longer changes it or
		/// MAX_ITER is reached. E takes that remain, b[0] gets 1 − E, and each later b[i] gets the
		/// running remainder times 2·4·… over 3·5·…. Example: es 0 makes the first term 0, so the
		/// loop breaks at index 1, giving nb 0, E 1 and b[0] 0.
		/// </summary>
		MDIST proj_mdist_ini(double es)
		{
			double[] mdLocal = new double[this.MAX_ITER];
			double numf;
			numf = es;
			double n = 1.0;
			double denf = n;
			double comparer = n;
			double numerator = n;
			double fact = 1.0;
			double d = 1.0;
			double temp = n;
			double temp2 = 4.0;
			double remain = n;
			double last = mdLocal[0] = n;
			int index = 1;
			for (; index < this.MAX_ITER; index++)
			{
				numerator *= comparer * comparer;
				temp = temp2 * d * d * comparer;

				fact = numerator / temp;
				remain -= mdLocal[index] = fact * numf;
				numf *= es;
				temp2 *= 4.0;
				d *= denf = (denf + 1.0);
				comparer += 2.0;
				if (remain == last)
					break;
				last = remain;
			}
			MDIST mdist = new MDIST(0, 0, 0, null);

			mdist.nb = index - 1;
			mdist.es = es;
			mdist.E = remain;
			mdist.b[0] = remain = 1.0 - remain;
			numf = d = 1.0;
			temp = 2.0;
			comparer = 3.0;
			for (int i = 1; i < index; i++)
			{
				remain -= mdLocal[i];
				numf *= temp;
				d *= comparer;
				mdist.b[i] = remain * numf / d;
				temp += 2.0;
				comparer += 2.0;
			}
			return mdist;
		}
		/// <summary>
		/// Returns phi·E − es·sin·cos/sqrt(1 − es·sin²) plus sin·cos times the b polynomial in
		/// sin²phi, evaluated by Horner's rule from b[nb] down; the es-0 table gives back phi.
		/// </summary>
		double proj_mdist(double phi,
				double sphi,
				double cphi,
				MDIST b, ref int pj_Error)
		{
			double temp = sphi * cphi;
			double result;
			double sphi_square = sphi * sphi;
			double Q_mode_con = phi * b.E - b.es * temp / MyMath.Sqrt(1.0 - b.es * sphi_square, ref pj_Error);
			result = b.b[b.nb];
			for (int i = b.nb; i > 0; i--)
			{
				result = b.b[i - 1] + sphi_square * result;
			}
			return Q_mode_con + temp * result;
		}
		/// <summary>
		/// Newton iteration from phi = dist: each step is the distance error divided by the
		/// derivative (1 − es)/t^1.5, with t = 1 − es·sin²phi, and t is then reused to hold the
		/// step. Returns once a step is under EPS14; otherwise it sets pj_Error to -17 after
		/// MAX_ITER steps.
		/// </summary>
		double proj_inv_mdist(double dist, MDIST b, ref int pj_Error)
		{
			double temp = 1.0 / (1.0 - b.es);
			int iter = this.MAX_ITER;
			double s, t;
			double arcPhi = dist;
			while (iter-- > 0)
			{
				s = MyMath.Sin(arcPhi, ref pj_Error);
				t = 1.0 - b.es * s * s;
				arcPhi -=
					(t =
					(this.proj_mdist(arcPhi, s, MyMath.Cos(arcPhi, ref pj_Error), b, ref pj_Error) - dist) *
					(t * MyMath.Sqrt(t, ref pj_Error)) * temp);
				if (MyMath.Abs(t, ref pj_Error) < DataConst.EPS14)
					return arcPhi;
			}
			pj_Error = -17;
			return arcPhi;
		}

	}

}
