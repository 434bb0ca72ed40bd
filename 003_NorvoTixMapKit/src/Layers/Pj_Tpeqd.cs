/*
 * Projects spherical latitude/longitude so that distances to two control points are kept. Proj
 * reads the points, fails with pj_Error -25 when they coincide, and stores trigonometric products,
 * their angular distance z0 and rotation terms in fields. Fwd measures the point's angular
 * distances z1 and z2 from both points and places it on the plane triangle whose base z0 is
 * centred on the origin; Inv recovers the point from those distances and rotates it back. Proj
 * must run before either direction.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Two Point Equidistant; spherical. The control points lat_1/lon_1 and lat_2/lon_2 are
	/// mapped at their true distance; the central meridian is set midway between them.
	/// </summary>
	class Pj_Tpeqd : ProjType
	{
		internal double cp1;
		internal double sp1;
		internal double cp2;
		internal double sp2;
		internal double ccs;
		internal double cs;
		internal double sc;
		internal double r2z0;
		internal double z02;
		internal double dlam2;
		internal double hz0;
		internal double thz0;
		internal double rhshz0;
		internal double ca;
		internal double sa;
		internal double lamp;
		internal double lamc;

		internal Pj_Tpeqd(string id, string desc)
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
			double lam_1, lam_2, phi_1, phi_2, A12, pp;

			phi_1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
			lam_1 = ComFunc.GetParam(pjConsts.paras, "rlon_1", ref pj_Error).f;
			phi_2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
			lam_2 = ComFunc.GetParam(pjConsts.paras, "rlon_2", ref pj_Error).f;
			// The two control points must differ.
			if (phi_1 == phi_2 && lam_1 == lam_2) {
				pj_Error = -25;
				return null;
			}
			// The central meridian lam0 is the mean of the two longitudes, so after the halving
			// below each control point lies dlam2 from it.
			pjConsts.lam0 = ComFunc.Adjlon(0.5 * (lam_1 + lam_2), ref pj_Error);
			dlam2 = ComFunc.Adjlon(lam_2 - lam_1, ref pj_Error);
			cp1 = MyMath.Cos(phi_1, ref pj_Error);
			cp2 = MyMath.Cos(phi_2, ref pj_Error);
			sp1 = MyMath.Sin(phi_1, ref pj_Error);
			sp2 = MyMath.Sin(phi_2, ref pj_Error);
			// cs, sc and ccs feed the sign test in Fwd that decides on which side of the line
			// through the control points y falls.
			cs = cp1 * sp2;
			sc = sp1 * cp2;
			ccs = cp1 * cp2 * MyMath.Sin(dlam2, ref pj_Error);
			// z02 is the angular distance between the control points, A12 the azimuth from the
			// first to the second.
			z02 = ComFunc.aacos(sp1 * sp2 + cp1 * cp2 * MyMath.Cos(dlam2, ref pj_Error), ref pj_Error);
			hz0 = .5 * z02;
			A12 = MyMath.Atan2(cp2 * MyMath.Sin(dlam2, ref pj_Error),
				cp1 * sp2 - sp1 * cp2 * MyMath.Cos(dlam2, ref pj_Error), ref pj_Error);
			ca = MyMath.Cos(pp = ComFunc.aasin(cp1 * MyMath.Sin(A12, ref pj_Error), ref pj_Error), ref pj_Error);
			sa = MyMath.Sin(pp, ref pj_Error);
			lamp = ComFunc.Adjlon(MyMath.Atan2(cp1 * MyMath.Cos(A12, ref pj_Error), sp1, ref pj_Error) - hz0, ref pj_Error);
			// dlam2 is halved only after A12, ccs and z02 have used the full difference; Fwd adds
			// and subtracts the half from lp.lam to get each control point's longitude offset.
			dlam2 *= .5;
			lamc = DataConst.HALFPI - MyMath.Atan2(MyMath.Sin(A12, ref pj_Error) * sp1, MyMath.Cos(A12, ref pj_Error), ref pj_Error) - dlam2;
			thz0 = MyMath.Tan(hz0, ref pj_Error);
			rhshz0 = .5 / MyMath.Sin(hz0, ref pj_Error);
			// r2z0 is taken from the unsquared z02, which is then squared for the triangle formula
			// in Fwd.
			r2z0 = 0.5 / z02;
			z02 *= z02;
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
			double cz1, cz2, s, d, cp, sp;

			// cz1 and cz2 are cosines of the plane distances from the control points at x = −hz0
			// and +hz0, which Fwd made equal to the angular distances on the sphere.
			cz1 = MyMath.Cos(MyMath.Hypot(xy.y, xy.x + hz0), ref pj_Error);
			cz2 = MyMath.Cos(MyMath.Hypot(xy.y, xy.x - hz0), ref pj_Error);
			s = cz1 + cz2;
			d = cz1 - cz2;
			lp.lam = -MyMath.Atan2(d, (s * thz0), ref pj_Error);
			lp.phi = ComFunc.aacos(MyMath.Hypot(thz0 * s, d) * rhshz0, ref pj_Error);
			// The distances alone cannot tell the two sides apart, so the sign of y chooses the
			// sign of latitude.
			if (xy.y < 0.0)
				lp.phi = -lp.phi;
			// lp is now relative to the great circle through both control points; rotate back.
			sp = MyMath.Sin(lp.phi, ref pj_Error);
			cp = MyMath.Cos(lp.phi, ref pj_Error);
			lp.phi = ComFunc.aasin(sa * sp + ca * cp * (s = MyMath.Cos(lp.lam -= lamp, ref pj_Error)), ref pj_Error);
			lp.lam = MyMath.Atan2(cp * MyMath.Sin(lp.lam, ref pj_Error), sa * cp * s - ca * sp, ref pj_Error) + lamc;
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double t, z1, z2, dl1, dl2, sp, cp;

			// z1, z2: angular distances of the point from the two control points.
			sp = MyMath.Sin(lp.phi, ref pj_Error);
			cp = MyMath.Cos(lp.phi, ref pj_Error);
			z1 = ComFunc.aacos(sp1 * sp + cp1 * cp * MyMath.Cos(dl1 = lp.lam + dlam2, ref pj_Error), ref pj_Error);
			z2 = ComFunc.aacos(sp2 * sp + cp2 * cp * MyMath.Cos(dl2 = lp.lam - dlam2, ref pj_Error), ref pj_Error);
			z1 *= z1;
			z2 *= z2;
			// x = (z1² − z2²)/(2z0) puts the control points at x = −z0/2 and +z0/2; y is the
			// triangle's height. Example: at the first control point z1 = 0 and z2 = z0, so x =
			// −z0/2, t = 2z0² and the root argument 4z0⁴ − 4z0⁴ is 0, giving y 0.
			xy.x = r2z0 * (t = z1 - z2);
			t = z02 - t;
			xy.y = r2z0 * ComFunc.asqrt(4.0 * z02 * z2 - t * t, ref pj_Error);
			if ((ccs * sp - cp * (cs * MyMath.Sin(dl1, ref pj_Error) - sc * MyMath.Sin(dl2, ref pj_Error))) < 0.0)
				xy.y = -xy.y;
			return xy;
		}
	}
}
