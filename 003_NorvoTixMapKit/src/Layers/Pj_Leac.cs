/*
 * Maps between geographic coordinates and the Lambert equal-area conic on a sphere or ellipsoid.
 * Proj must run first. It fixes one standard parallel at a pole (phi1) and reads the other from
 * lat_1 (phi2). It then stores n, c, dd = 1/n, rho0 and, on the ellipsoid, ec, all read by Fwd and
 * Inv. Fwd turns the authalic quantity q from Pj_Laea.pj_qsfn into the radius dd·sqrt(c − n q).
 * Inv reverses this, with phi1_ iterating q back to latitude.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Lambert equal-area conic (sphere and ellipsoid): the Albers cone with one standard
	/// parallel at lat_1 and the other at the north pole, or the south pole with +south.
	/// </summary>
	class Pj_Leac : ProjType
	{
		private const int N_ITER = 15;
		private const double TOL7 = 1.0e-7;
		private const double TOL = 1.0e-10;

		private double ec;
		private double n;
		private double c;
		private double dd;
		private double n2;
		private double rho0;
		private double phi1;
		private double phi2;
		private bool ellips;

		internal Pj_Leac(string id, string desc)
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
			double cosphi, sinphi;
			bool secant;

			phi2 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
			// A non-zero bsouth puts the polar parallel at the south pole. A lat_1 at the opposite
			// pole makes the sum about zero and fails with -21.
			phi1 = ComFunc.GetParam(pjConsts.paras, "bsouth", ref pj_Error).i != 0 ? -DataConst.HALFPI : DataConst.HALFPI;
			if (MyMath.Abs(phi1 + phi2, ref pj_Error) < DataConst.EPS10) {
				pj_Error = -21;
				return null;
			}
			n = sinphi = MyMath.Sin(phi1, ref pj_Error);
			cosphi = MyMath.Cos(phi1, ref pj_Error);
			secant = MyMath.Abs(phi1 - phi2, ref pj_Error) >= DataConst.EPS10;
			if (ellips = (pjConsts.es > 0.0)) {
				double ml1, m1, ml2, m2;

				m1 = pj_msfn(sinphi, cosphi, pjConsts.es, ref pj_Error);
				// At the pole m1 is 0, so n reduces to −m2² / (ml2 − ml1).
				ml1 = Pj_Laea.pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es, ref pj_Error);
				if (secant) {
					sinphi = MyMath.Sin(phi2, ref pj_Error);
					cosphi = MyMath.Cos(phi2, ref pj_Error);
					m2 = pj_msfn(sinphi, cosphi, pjConsts.es, ref pj_Error);
					ml2 = Pj_Laea.pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es, ref pj_Error);
					n = (m1 * m1 - m2 * m2) / (ml2 - ml1);
				}
				// Polar value of q, against which Inv tests its result.
				ec = 1.0 - 0.5 * pjConsts.one_es * MyMath.Log((1.0 - pjConsts.e) / (1.0 + pjConsts.e), ref pj_Error) / pjConsts.e;
				c = m1 * m1 + n * ml1;
				dd = 1.0 / n;
				rho0 = dd * MyMath.Sqrt(c - n * Pj_Laea.pj_qsfn(MyMath.Sin(pjConsts.phi0, ref pj_Error), pjConsts.e, pjConsts.one_es, ref pj_Error), ref pj_Error);
			} else {
				if (secant)
					n = 0.5 * (n + MyMath.Sin(phi2, ref pj_Error));
				n2 = n + n;
				c = cosphi * cosphi + n2 * sinphi;
				dd = 1.0 / n;
				rho0 = dd * MyMath.Sqrt(c - n2 * MyMath.Sin(pjConsts.phi0, ref pj_Error), ref pj_Error);
			}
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

			// Neither Fwd nor Inv here applies k0; y is measured from the apex.
			xy.y = rho0 - xy.y;
			if ((rho = MyMath.Hypot(xy.x, xy.y)) != 0.0) {
				if (n < 0.0) {
					rho = -rho;
					xy.x = -xy.x;
					xy.y = -xy.y;
				}
				// This is rho·n; squaring it and subtracting from c recovers n q, or 2n sin φ on
				// the sphere.
				lp.phi = rho / dd;
				if (ellips) {
					lp.phi = (c - lp.phi * lp.phi) / n;
					// Within TOL7 of the polar value of q the latitude is taken as the pole.
					if (MyMath.Abs(ec - MyMath.Abs(lp.phi, ref pj_Error), ref pj_Error) > TOL7) {
						if ((lp.phi = phi1_(lp.phi, pjConsts.e, pjConsts.one_es, ref pj_Error)) == Double.PositiveInfinity) {
							pj_Error = -20;
							return lp;
						}
					} else
						lp.phi = lp.phi < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
				} else if (MyMath.Abs(lp.phi = (c - lp.phi * lp.phi) / n2, ref pj_Error) <= 1.0)
					lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
				else
					lp.phi = lp.phi < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
				lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
			} else {
				lp.lam = 0.0;
				lp.phi = n > 0.0 ? DataConst.HALFPI : -DataConst.HALFPI;
			}

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double rho;

			// A negative radicand fails with -20. With n = 0.75 and c = 1.5 as above, φ = 90°
			// gives 0, which is the apex. φ = −90° gives 3, so rho = sqrt(3)/0.75 ≈ 2.31.
			if ((rho = c - (ellips ? n * Pj_Laea.pj_qsfn(MyMath.Sin(lp.phi, ref pj_Error), pjConsts.e, pjConsts.one_es, ref pj_Error) :
				n2 * MyMath.Sin(lp.phi, ref pj_Error))) < 0.0) {
				pj_Error = -20;
				return xy;
			}
			rho = dd * MyMath.Sqrt(rho, ref pj_Error);
			xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
			xy.y = rho0 - rho * MyMath.Cos(lp.lam, ref pj_Error);

			return xy;
		}


		double pj_msfn(double sinphi, double cosphi, double es, ref int pj_Error)
		{
			return (cosphi / MyMath.Sqrt(1.0 - es * sinphi * sinphi, ref pj_Error));
		}


		/// <summary>
		/// Inverts q to latitude by Newton steps from the spherical asin(q/2); a near-zero e
		/// returns that start unchanged. If N_ITER steps pass without one at or under TOL, it
		/// returns +∞, which Inv turns into -20.
		/// </summary>
		double phi1_(double qs, double Te, double Tone_es, ref int pj_Error)
		{
			int i;
			double Phi, sinpi, cospi, con, com, dphi;

			Phi = MyMath.Asin(0.5 * qs, ref pj_Error);
			if (Te < DataConst.EPSILON)
				return (Phi);
			i = N_ITER;
			do {
				sinpi = MyMath.Sin(Phi, ref pj_Error);
				cospi = MyMath.Cos(Phi, ref pj_Error);
				con = Te * sinpi;
				com = 1.0 - con * con;
				dphi = 0.5 * com * com / cospi * (qs / Tone_es - sinpi / com + 0.5 / Te * MyMath.Log((1.0 - con) / (1.0 + con), ref pj_Error));
				Phi += dphi;
			} while (MyMath.Abs(dphi, ref pj_Error) > TOL && --i != 0);
			return (i != 0 ? Phi : Double.PositiveInfinity);
		}
	}
}
