/*
 * Sets up and evaluates a conic projection with one or two standard parallels, lat_1 and lat_2, on
 * a sphere or, when es > 0, on an ellipsoid. Proj reads the parallels and stores the cone constant
 * n, c, dd = 1/n, rho0 and the ellipsoid flag in instance fields. Fwd and Inv read those fields,
 * so Proj must run first, and one instance serves one parameter set. Fwd maps longitude and
 * latitude in radians to x and y through a radius rho and an angle n·lam; Inv reverses this, using
 * pj_qsfn and the iterative phi1_ for the ellipsoidal latitude.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Pj_aea.
	/// </summary>
	class Pj_Aea : ProjType
	{
		/// <summary>
		/// Projection state filled by Proj and read by Fwd and Inv; rho is scratch space that each
		/// Fwd and Inv call overwrites.
		/// </summary>
		internal double ec;
		internal double n;
		internal double c;
		internal double dd;
		internal double n2;
		internal double rho0;
		internal double rho;
		internal double phi1;
		internal double phi2;
		internal double[] en;
		internal int ellips;

		/// <summary>
		/// TOL is the convergence limit for the latitude step in phi1_.
		/// </summary>
		double TOL = 1.0e-9;
		internal Pj_Aea(string id,string desc)
		{
			// Until Proj runs, the coefficients hold double.MinValue.
			ec = double.MinValue;
			n = double.MinValue;
			c = double.MinValue;
			dd = double.MinValue;
			n2 = double.MinValue;
			rho0 = double.MinValue;
			rho = double.MinValue;
			phi1 = double.MinValue;
			phi2 = double.MinValue;

			this.id = id;
			this.desc = desc;

			pjConsts = new PJconsts ();
			_InitPJconsts ();

		}

		private void _InitPJconsts()
		{
			pjConsts.datum_type = DatumType.PJD_UNKNOWN;
		}

		internal override PJconsts Proj(PJconsts pjConsts,ref int pj_Error)
		{

			if(pjConsts == null)
			{
				pjConsts = new PJconsts ();
			}
			double cosphi, sinphi;
			int secant;
			phi1 = 0.0;
			phi2 = 0.0;

			// A parallel that is missing or empty in paras stays 0.
			if (pjConsts.paras.ContainsKey("lat_1") && !string.IsNullOrEmpty(pjConsts.paras["lat_1"]))	/* standard parallels */
			{
				if(ComFunc.GetParam(pjConsts.paras,"tlat_1",ref pj_Error).t)
					phi1 = ComFunc.GetParam(pjConsts.paras,"rlat_1",ref pj_Error).f;
			}

			if (pjConsts.paras.ContainsKey("lat_2") && !string.IsNullOrEmpty(pjConsts.paras["lat_2"]))
			{
				if(ComFunc.GetParam(pjConsts.paras,"tlat_2",ref pj_Error).t)
					phi2 = ComFunc.GetParam(pjConsts.paras,"rlat_2",ref pj_Error).f;
			}

			// Equal and opposite parallels, such as 30° and −30° or both 0, make phi1 + phi2 ≈ 0,
			// which would give n = 0 and an undefined dd = 1/n; they fail with −21 and a null
			// result.
			if (MyMath.Abs(phi1+phi2,ref pj_Error) < DataConst.EPS10) {
				pj_Error=-21;
				return null;
			}

			n = sinphi = MyMath.Sin(phi1,ref pj_Error);

			cosphi = MyMath.Cos(phi1,ref pj_Error);

			// The cone is secant when the parallels differ by at least EPS10; otherwise it is
			// tangent and n keeps sin phi1.
			if (MyMath.Abs(phi1-phi2,ref pj_Error) >= DataConst.EPS10)
				secant = 1;
			else
				secant = 0;

			if (pjConsts.es > 0) {
				ellips = 1;
			} else {
				ellips = 0;
			}
			if (1 == ellips) {
				en = ComFunc.pj_enfn (pjConsts.es);

				double ml1;

				// m is cosφ/√(1 − es·sin²φ) and ml is pj_qsfn at the parallel; with two parallels,
				// n = (m1² − m2²)/(ml2 − ml1).
				double m1 = cosphi / MyMath.Sqrt(1.0 - pjConsts.es * sinphi * sinphi,ref pj_Error);

				ml1 = pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es,ref pj_Error);

				if (1 == secant) {
					/* secant cone */
					sinphi = MyMath.Sin(phi2,ref pj_Error);
					cosphi = MyMath.Cos(phi2,ref pj_Error);
					double m2 = cosphi / MyMath.Sqrt(1.0 - pjConsts.es * sinphi * sinphi,ref pj_Error);
					double ml2 = pj_qsfn(sinphi, pjConsts.e, pjConsts.one_es,ref pj_Error);

					n = (m1 * m1 - m2 * m2) / (ml2 - ml1);
				}
				// ec equals pj_qsfn's value at the pole, which Inv uses to recognise polar points.
				ec = 1.0 - .5 * pjConsts.one_es * MyMath.Log((1.0 - pjConsts.e) / (1.0 + pjConsts.e),ref pj_Error) / pjConsts.e;
				c = m1 * m1 + n * ml1;
				dd = 1.0 / n;
				rho0 = dd * MyMath.Sqrt(c - n * pj_qsfn(MyMath.Sin(pjConsts.phi0,ref pj_Error), pjConsts.e, pjConsts.one_es,ref pj_Error),ref pj_Error);
			} else {
				// Sphere example: parallels of 30° and 60° (0.5236 and 1.0472 rad) give n = ½(0.5
				// + 0.8660) ≈ 0.6830, n2 ≈ 1.3660, c = cos²30° + n2·sin30° ≈ 1.4330 and dd ≈
				// 1.4641.
				if (1 == secant)
					n = .5 * (n + MyMath.Sin(phi2,ref pj_Error));
				n2 = n + n;
				c = cosphi * cosphi + n2 * sinphi;
				dd = 1.0 / n;
				rho0 = dd * MyMath.Sqrt(c - n2 * MyMath.Sin(pjConsts.phi0,ref pj_Error),ref pj_Error);
			}
			return pjConsts;


		}

		internal XY FwdOperator(LP lp,PJconsts pjConsts)
		{
			return new XY ();
		}

		internal LP InvOperator(XY xy,PJconsts pjConsts)
		{
			return new LP ();
		}

		internal void SpcOperator(LP lp,PJconsts pjConsts,Factors factors)
		{ 
		}

		internal void PFreeOperator(PJconsts pjConsts)
		{
		}

		internal override LP Inv(XY xy,PJconsts pjConsts,ref int pj_Error)
		{
			LP lp = new LP ();

			// y is measured from the cone apex as rho0 − y; for n < 0, the signs of rho, x and y
			// are flipped so that radius and angle come out as for a positive cone.
			xy.y = rho0 - xy.y;
			double rho2 = xy.x * xy.x + xy.y * xy.y;
			rho = MyMath.Sqrt (rho2,ref pj_Error);
			if (rho != 0) {
				if (n < 0.0) {
					rho = -rho;
					xy.x = -xy.x;
					xy.y = -xy.y;
				}
				lp.phi = rho / dd;
				if (1 == ellips) {
					// Ellipsoid case: q = (c − (rho/dd)²)/n. If |q| is within TOL7 of the polar
					// value ec, the latitude is ±90°; otherwise phi1_ solves for it, and an
					// infinite result means it did not converge, which sets −20.
					lp.phi = (c - lp.phi * lp.phi) / n;
					if (MyMath.Abs(ec - MyMath.Abs(lp.phi,ref pj_Error),ref pj_Error) > DataConst.TOL7) {
						if ((lp.phi = phi1_(lp.phi, pjConsts.e, pjConsts.one_es,ref pj_Error)) == double.PositiveInfinity) {
							pj_Error = -20;
							return lp;
						}
					} else
						lp.phi = lp.phi < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
				} else
				{
					// Sphere case: the same expression divided by n2 is sinφ, and values beyond ±1
					// are clamped to ±HALFPI.
					if (MyMath.Abs(lp.phi = (c - lp.phi * lp.phi) / n2,ref pj_Error) <= 1.0)
						lp.phi = MyMath.Asin(lp.phi,ref pj_Error);
					else
						lp.phi = lp.phi < 0.0 ? -DataConst.HALFPI : DataConst.HALFPI;
				}
				lp.lam = MyMath.Atan2(xy.x, xy.y,ref pj_Error) / n;
			} else {
				// rho = 0 is the cone apex, giving longitude 0 and the pole on the side of n's
				// sign.
				lp.lam = 0.0;
				lp.phi = n > 0.0 ? DataConst.HALFPI : -DataConst.HALFPI;
			}
			return lp;
		}

		internal override XY Fwd(LP lp,PJconsts pjConsts,ref int pj_Error)
		{
			XY xy = new XY ();


			// rho = dd·√(c − n·q(φ)); on a sphere, q = 2·sinφ, which is why n2 is used there.
			if (1 == ellips) {
				rho = c - n * pj_qsfn(MyMath.Sin(lp.phi,ref pj_Error), pjConsts.e, pjConsts.one_es,ref pj_Error);
			} else {
				rho = c - n2 * MyMath.Sin(lp.phi,ref pj_Error);
			}

			rho = dd * MyMath.Sqrt(rho,ref pj_Error);

			// The longitude is scaled by n before sin and cos are taken, and subtracting from rho0
			// puts y = 0 at latitude phi0 on the central meridian.
			xy.x = rho * MyMath.Sin(lp.lam *= n,ref pj_Error);
			xy.y = rho0 - rho * MyMath.Cos(lp.lam,ref pj_Error);

			return xy;

		}


		internal override void Fact(LP lp,PJconsts pjConsts,Factors fac,ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		private double pj_qsfn(double sinphi, double e, double one_es,ref int pj_Error)
		{
			// When the eccentricity is below EPSILON, the spherical limit 2·sinφ is returned.
			if (e >= DataConst.EPSILON) {
				double con = e * sinphi;

				return ((one_es * (sinphi / (1.0 - con * con) - (.5 / e) * MyMath.Log((1.0 - con) / (1.0 + con),
					ref pj_Error))));
			} else {
				return (sinphi + sinphi);
			}
		}

		private double phi1_(double qs, double Te, double Tone_es,ref int pj_Error)
		{

			int i;
			double phi;
			// Starts from the spherical guess asin(q/2) and returns it directly when the
			// eccentricity is near zero.
			phi = MyMath.Asin(.5 * qs,ref pj_Error);
			if (Te < DataConst.EPSILON) {
				return phi;
			}
			// Runs up to N_ITER corrections and breaks once a step is at most TOL (1e-9 rad).
			// Breaking leaves i above 0, so only running out of iterations reaches the infinity
			// return, which Inv treats as error −20.
			i = DataConst.N_ITER;
			do {
				double sinpi = MyMath.Sin(phi,ref pj_Error);
				double cospi = MyMath.Cos(phi,ref pj_Error);
				double con = Te * sinpi;
				double com = 1.0 - con * con;
				double dphi = .5 * com * com / cospi * (qs / Tone_es -
					sinpi / com + .5 / Te * MyMath.Log((1.0 - con) /
						(1.0 + con),ref pj_Error));
				phi += dphi;
				if (MyMath.Abs(dphi,ref pj_Error) <= TOL ) {
					break;}
			} while (--i>0);

			if (i != 0) {
				return (phi);
            }
            else
            {
                return (double.PositiveInfinity);
            }
        }

	}
}
