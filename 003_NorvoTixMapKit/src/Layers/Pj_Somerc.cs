/*
 * Forward and inverse Swiss Oblique Mercator projection. Proj derives the fields the other methods
 * read from phi0, e, es and k0: c, which scales longitude onto the sphere, K, hlf_e, sinp0, cosp0
 * and kR. Fwd goes from the ellipsoid to the sphere, rotates into the oblique system, then applies
 * Mercator; Inv reverses the chain. Getting back to geodetic latitude takes a Newton loop of at
 * most NITER steps, which sets pj_Error to -20 on failure.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Swiss Oblique Mercator; ellipsoidal (a sphere is the case e = 0). The ellipsoid is first
	/// mapped conformally onto a sphere, which is then projected by an oblique Mercator.
	/// </summary>
	class Pj_Somerc : ProjType
	{
		/// <summary>
		/// EPS is the latitude step at which Inv's loop stops.
		/// </summary>
		private const double EPS = 1e-10;
		private const int NITER = 6;

		internal double K;
		internal double c;
		internal double hlf_e;
		internal double kR;
		internal double cosp0;
		internal double sinp0;

		internal Pj_Somerc(string id, string desc)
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
			double cp, phip0, sp;

			hlf_e = 0.5 * pjConsts.e;
			cp = MyMath.Cos(pjConsts.phi0, ref pj_Error);
			cp *= cp;
			// c grows with es and cos⁴ phi0; with es = 0 it is 1. Fwd multiplies longitude by c,
			// and Inv divides by it.
			c = MyMath.Sqrt(1 + pjConsts.es * cp * cp * pjConsts.rone_es, ref pj_Error);
			sp = MyMath.Sin(pjConsts.phi0, ref pj_Error);
			// phip0 is the latitude of the origin on the sphere.
			cosp0 = MyMath.Cos(phip0 = ComFunc.aasin(sinp0 = sp / c, ref pj_Error), ref pj_Error);
			// sp now holds e·sin phi0, which is used by both K and kR.
			sp *= pjConsts.e;
			// K is chosen so that Fwd maps phi0 exactly to phip0. At phi = phi0 the exponent in
			// Fwd becomes ln tan(pi/4 + phip0/2), so phip comes out as phip0.
			K = MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phip0, ref pj_Error), ref pj_Error) - c * (
				MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * pjConsts.phi0, ref pj_Error), ref pj_Error) - hlf_e *
				MyMath.Log((1.0 + sp) / (1.0 - sp), ref pj_Error));
			// kR converts radians on the rotated sphere to output units. Fwd multiplies by it and
			// Inv divides by it, so k0 scales both directions.
			kR = pjConsts.k0 * MyMath.Sqrt(pjConsts.one_es, ref pj_Error) / (1.0 - sp * sp);
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double phip, lamp, phipp, lampp, cp, esp, con, delp;
			int i;

			// This inverts the Mercator step: y / kR gives phipp through 2·atan(exp) - pi/4·2, and
			// x / kR gives lampp.
			phipp = 2.0 * (MyMath.Atan(MyMath.Exp(xy.y / kR, ref pj_Error), ref pj_Error) - DataConst.FORTPI);
			lampp = xy.x / kR;
			cp = MyMath.Cos(phipp, ref pj_Error);
			// Rotating back to the unrotated sphere uses +sinp0 where Fwd used -sinp0.
			phip = ComFunc.aasin(cosp0 * MyMath.Sin(phipp, ref pj_Error) + sinp0 * cp * MyMath.Cos(lampp, ref pj_Error), ref pj_Error);
			lamp = ComFunc.aasin(cp * MyMath.Sin(lampp, ref pj_Error) / MyMath.Cos(phip, ref pj_Error), ref pj_Error);
			// Newton iteration from the sphere back to the ellipsoid.
			con = (K - MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phip, ref pj_Error), ref pj_Error)) / c;
			for (i = NITER; i > 0; --i) {
				esp = pjConsts.e * MyMath.Sin(phip, ref pj_Error);
				delp = (con + MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phip, ref pj_Error), ref pj_Error) - hlf_e *
					MyMath.Log((1.0 + esp) / (1.0 - esp), ref pj_Error)) *
					(1.0 - esp * esp) * MyMath.Cos(phip, ref pj_Error) * pjConsts.rone_es;
				phip -= delp;
				if (MyMath.Abs(delp, ref pj_Error) < EPS)
					break;
			}
			// i is 0 only after NITER steps with no step below EPS.
			if (i == 0) {
				pj_Error = -20;
				return lp;
			}
			lp.phi = phip;
			// Dividing by c undoes Fwd's lamp = c·lam.
			lp.lam = lamp / c;
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double phip, lamp, phipp, lampp, sp, cp;

			// phip, lamp: the point on the sphere; phipp, lampp: the same point in the oblique
			// system whose equator passes through the origin.
			sp = pjConsts.e * MyMath.Sin(lp.phi, ref pj_Error);
			// This is the conformal step onto the sphere. With e = 0, hlf_e is 0, c is 1 and K is
			// 0, so phip equals lp.phi.
			phip = 2.0 * MyMath.Atan(MyMath.Exp(c * (
				MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * lp.phi, ref pj_Error), ref pj_Error) - hlf_e * MyMath.Log((1.0 + sp) / (1.0 - sp), ref pj_Error))
				+ K, ref pj_Error), ref pj_Error) - DataConst.HALFPI;
			lamp = c * lp.lam;
			cp = MyMath.Cos(phip, ref pj_Error);
			phipp = ComFunc.aasin(cosp0 * MyMath.Sin(phip, ref pj_Error) - sinp0 * cp * MyMath.Cos(lamp, ref pj_Error), ref pj_Error);
			lampp = ComFunc.aasin(cp * MyMath.Sin(lamp, ref pj_Error) / MyMath.Cos(phipp, ref pj_Error), ref pj_Error);
			xy.x = kR * lampp;
			// Mercator on the rotated sphere: x runs along the oblique equator through the origin.
			xy.y = kR * MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * phipp, ref pj_Error), ref pj_Error);
			return xy;
		}
	}
}
