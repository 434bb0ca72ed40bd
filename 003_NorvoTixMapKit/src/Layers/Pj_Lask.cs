/*
 * Projects spherical longitude and latitude to the plane in Fwd with fixed polynomials in both
 * angles. Proj only zeroes es, and Inv and Fact throw.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Laskowski tri-optimal (sphere), a polynomial in lam and phi; forward only.
	/// </summary>
	class Pj_Lask : ProjType
	{
		private const double a10 = 0.975534;
		private const double a12 = -0.119161;
		private const double a32 = -0.0143059;
		private const double a14 = -0.0547009;
		private const double b01 = 1.00384;
		private const double b21 = 0.0802894;
		private const double b03 = 0.0998909;
		private const double b41 = 0.000199025;
		private const double b23 = -0.0285500;
		private const double b05 = -0.0491032;

		internal Pj_Lask(string id, string desc)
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
			double l2, p2;

			// Only the squares of lam and phi enter the bracketed terms, so they are computed once
			// here.
			l2 = lp.lam * lp.lam;
			p2 = lp.phi * lp.phi;
			// x is odd in lam and y is odd in phi, so the map is symmetric about both axes. For
			// example, phi = 0 gives x = a10 lam and y = 0, and lam = 0 gives x = 0.
			xy.x = lp.lam * (a10 + p2 * (a12 + l2 * a32 + p2 * a14));
			xy.y = lp.phi * (b01 + l2 * (b21 + p2 * b23 + l2 * b41) + p2 * (b03 + p2 * b05));

			return xy;
		}
	}
}
