/*
 * Maps spherical geographic coordinates with two oblique conic projections, choosing one by
 * azimuth in Fwd and by the sign of x in Inv. Near the line shared by the cones the radius is
 * adjusted: Fwd divides it by a cosine, and Inv iterates up to NITER times to undo that. Proj only
 * reads the ns flag and forces es to 0. The fixed geometry is held in the constants.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Bipolar Conic of Western Hemisphere, spherical form only; ns leaves the result unskewed.
	/// </summary>
	class Pj_Bipc : ProjType
	{
		const double EPS = 1e-10;
		/// <summary>
		/// z and al values up to this magnitude are clamped to ±1 before Acos; larger ones refuse
		/// the point with -20.
		/// </summary>
		const double ONEEPS = 1.000000001;
		const int NITER = 10;
		const double lamB = -.34894976726250681539;
		const double n = .63055844881274687180;
		const double F = 1.89724742567461030582;
		const double Azab = .81650043674686363166;
		const double Azba = 1.82261843856185925133;
		const double T = 1.27246578267089012270;
		const double rhoc = 1.20709121521568721927;
		const double cAzc = .69691523038678375519;
		const double sAzc = .71715351331143607555;
		const double C45 = .70710678118654752469;
		const double S45 = .70710678118654752410;
		const double C20 = .93969262078590838411;
		const double S20 = -.34202014332566873287;
		const double R110 = 1.91986217719376253360;
		const double R104 = 1.81514242207410275904;

		/// <summary>
		/// When nonzero, Fwd ends with a rotation by the angle whose cosine is cAzc and sine is
		/// sAzc, and Inv undoes it first.
		/// </summary>
		int noskew;

		internal Pj_Bipc(string id, string desc)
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
			noskew = ComFunc.GetParam(pjConsts.paras, "bns", ref pj_Error).i;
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
			double t, r, rp, rl, al, z = 0.0, fAz, Az, s, c, Av;
			bool neg;
			int i;

			// Applies the transpose of the rotation at the end of Fwd, which is its inverse.
			if (noskew != 0) {
				t = xy.x;
				xy.x = -xy.x * cAzc + xy.y * sAzc;
				xy.y = -xy.y * cAzc - t * sAzc;
			}
			// Negative x lies in the cone about the southern pole, positive x in the northern one.
			if (neg = (xy.x < 0.0)) {
				xy.y = rhoc - xy.y;
				s = S20;
				c = C20;
				Av = Azab;
			} else {
				xy.y += rhoc;
				s = S45;
				c = C45;
				Av = Azba;
			}
			// r is the distance from the chosen cone's apex after y has been shifted by rhoc. rl
			// keeps the previous pass for the EPS test.
			rl = rp = r = MyMath.Hypot(xy.x, xy.y);
			fAz = MyMath.Abs(Az = MyMath.Atan2(xy.x, xy.y, ref pj_Error), ref pj_Error);
			// The radius is corrected near the cones' common line until it settles.
			for (i = NITER; i > 0; --i) {
				z = 2.0 * MyMath.Atan(MyMath.Pow(r / F, 1 / n, ref pj_Error), ref pj_Error);
				al = MyMath.Acos((MyMath.Pow(MyMath.Tan(.5 * z, ref pj_Error), n, ref pj_Error) +
				                  MyMath.Pow(MyMath.Tan(.5 * (R104 - z), ref pj_Error), n, ref pj_Error)) / T, ref pj_Error);
				if (fAz < al)
					r = rp * MyMath.Cos(al + (neg ? Az : -Az), ref pj_Error);
				if (MyMath.Abs(rl - r, ref pj_Error) < EPS)
					break;
				rl = r;
			}
			// i reaches 0 only when all NITER passes ran without settling.
			if (i == 0) {
				pj_Error = -20;
				return lp;
			}
			// The map angle is divided by n to give the azimuth about the cone's pole. phi and lam
			// then follow from the spherical triangle, and the fixed longitude offsets restore the
			// geographic longitude.
			Az = Av - Az / n;
			lp.phi = MyMath.Asin(s * MyMath.Cos(z, ref pj_Error) + c * MyMath.Sin(z, ref pj_Error) * MyMath.Cos(Az, ref pj_Error), ref pj_Error);
			lp.lam = MyMath.Atan2(MyMath.Sin(Az, ref pj_Error), c / MyMath.Tan(z, ref pj_Error) - s * MyMath.Cos(Az, ref pj_Error), ref pj_Error);
			if (neg)
				lp.lam -= R110;
			else
				lp.lam = lamB - lp.lam;

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double cphi, sphi, tphi, t, al, Az, z, Av, cdlam, sdlam, r;
			bool tag;

			cphi = MyMath.Cos(lp.phi, ref pj_Error);
			sphi = MyMath.Sin(lp.phi, ref pj_Error);
			cdlam = MyMath.Cos(sdlam = lamB - lp.lam, ref pj_Error);
			sdlam = MyMath.Sin(sdlam, ref pj_Error);
			if (MyMath.Abs(MyMath.Abs(lp.phi, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10) {
				// At a pole tphi is set to infinity and Az is fixed at 0 or pi. The southern
				// branch checks tphi so it does not recompute Az there.
				Az = lp.phi < 0.0 ? DataConst.PI : 0.0;
				tphi = Double.PositiveInfinity;
			} else {
				tphi = sphi / cphi;
				Az = MyMath.Atan2(sdlam, C45 * (tphi - cdlam), ref pj_Error);
			}
			// Az is the azimuth from the northern pole; past Azba the southern cone takes over and
			// z becomes the distance from the southern pole.
			if (tag = (Az > Azba)) {
				cdlam = MyMath.Cos(sdlam = lp.lam + R110, ref pj_Error);
				sdlam = MyMath.Sin(sdlam, ref pj_Error);
				z = S20 * sphi + C20 * cphi * cdlam;
				if (MyMath.Abs(z, ref pj_Error) > 1.0) {
					if (MyMath.Abs(z, ref pj_Error) > ONEEPS) {
						pj_Error = -20;
						return xy;
					}
					z = z < 0.0 ? -1.0 : 1.0;
				} else {
					z = MyMath.Acos(z, ref pj_Error);
				}
				if (tphi != Double.PositiveInfinity)
					Az = MyMath.Atan2(sdlam, (C20 * tphi - S20 * cdlam), ref pj_Error);
				Av = Azab;
				xy.y = rhoc;
			} else {
				z = S45 * (sphi + cphi * cdlam);
				if (MyMath.Abs(z, ref pj_Error) > 1.0) {
					if (MyMath.Abs(z, ref pj_Error) > ONEEPS) {
						pj_Error = -20;
						return xy;
					}
					z = z < 0.0 ? -1.0 : 1.0;
				} else {
					z = MyMath.Acos(z, ref pj_Error);
				}
				Av = Azba;
				xy.y = -rhoc;
			}
			if (z < 0.0) {
				pj_Error = -20;
				return xy;
			}
			// r = F tan(z/2)^n is the cone radius for distance z. A negative al means z lies
			// beyond R104, and the point is refused.
			r = F * (t = MyMath.Pow(MyMath.Tan(.5 * z, ref pj_Error), n, ref pj_Error));
			if ((al = .5 * (R104 - z)) < 0.0) {
				pj_Error = -20;
				return xy;
			}
			// As in PROJ the second term here is the half angle itself, not its tangent as in Inv,
			// so points near the line between the cones do not return exactly.
			al = (t + MyMath.Pow(al, n, ref pj_Error)) / T;
			if (MyMath.Abs(al, ref pj_Error) > 1.0) {
				if (MyMath.Abs(al, ref pj_Error) > ONEEPS) {
					pj_Error = -20;
					return xy;
				}
				al = al < 0.0 ? -1.0 : 1.0;
			} else {
				al = MyMath.Acos(al, ref pj_Error);
			}
			// t = n(Av - Az) is the map angle. Within al of the line shared by the cones, the
			// radius is divided by cos(al ± t).
			if (MyMath.Abs(t = n * (Av - Az), ref pj_Error) < al)
				r /= MyMath.Cos(al + (tag ? t : -t), ref pj_Error);
			xy.x = r * MyMath.Sin(t, ref pj_Error);
			// xy.y started at ±rhoc, so adding ∓r cos t measures the point from the apex.
			xy.y += (tag ? -r : r) * MyMath.Cos(t, ref pj_Error);
			if (noskew != 0) {
				t = xy.x;
				xy.x = -xy.x * cAzc - xy.y * sAzc;
				xy.y = -xy.y * cAzc + t * sAzc;
			}

			return xy;
		}
	}
}
