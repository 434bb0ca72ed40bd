/*
 * Projects the sphere from its centre onto the plane tangent at latitude phi0, and back. Proj
 * sorts phi0 into one of four aspects stored in mode, plus its sine and cosine for the oblique
 * case. Fwd and Inv both switch on mode, so Proj must run first. Fwd computes the cosine of the
 * angular distance from the centre, rejects distant points and scales by its reciprocal. Inv
 * recovers that distance as the arctangent of the radius.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Gnomonic, spherical form only.
	/// </summary>
	class Pj_Gnom : ProjType
	{
		double sinph0;
		double cosph0;
		int mode;

		internal Pj_Gnom(string id, string desc)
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
			// mode 0 is the north pole, 1 the south pole, 2 the equator and 3 oblique.
			if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10) {
				mode = pjConsts.phi0 < 0.0 ? 1 : 0;
			} else if (MyMath.Abs(pjConsts.phi0, ref pj_Error) < DataConst.EPS10) {
				mode = 2;
			} else {
				mode = 3;
				sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
				cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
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
			LP lp = new LP();
			double rh, cosz, sinz;

			rh = MyMath.Hypot(xy.x, xy.y);
			// lp.phi first holds the angular distance z from the centre.
			sinz = MyMath.Sin(lp.phi = MyMath.Atan(rh, ref pj_Error), ref pj_Error);
			cosz = MyMath.Sqrt(1.0 - sinz * sinz, ref pj_Error);
			// At the origin the direction is undefined, so the centre, latitude phi0 with
			// longitude 0, is returned.
			if (MyMath.Abs(rh, ref pj_Error) <= DataConst.EPS10) {
				lp.phi = pjConsts.phi0;
				lp.lam = 0.0;
				return lp;
			}
			switch (mode) {
			case 3:
				// Asin of the rotated sine of latitude. Rounding that pushes the value to ±1 or
				// beyond is clamped to the pole.
				lp.phi = cosz * sinph0 + xy.y * sinz * cosph0 / rh;
				if (MyMath.Abs(lp.phi, ref pj_Error) >= 1.0)
					lp.phi = lp.phi > 0.0 ? DataConst.HALFPI : -DataConst.HALFPI;
				else
					lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
				// xy.y and xy.x are reused to hold the two arguments of the final atan2.
				xy.y = (cosz - sinph0 * MyMath.Sin(lp.phi, ref pj_Error)) * rh;
				xy.x *= sinz * cosph0;
				break;
			case 2:
				lp.phi = xy.y * sinz / rh;
				if (MyMath.Abs(lp.phi, ref pj_Error) >= 1.0)
					lp.phi = lp.phi > 0.0 ? DataConst.HALFPI : -DataConst.HALFPI;
				else
					lp.phi = MyMath.Asin(lp.phi, ref pj_Error);
				xy.y = cosz * rh;
				xy.x *= sinz;
				break;
			case 1:
				// At a pole lp.phi still holds z, so latitude is z - 90 degrees for south and 90 -
				// z for north. The north case negates y to match Fwd's y = -cosphi coslam /
				// sinphi.
				lp.phi -= DataConst.HALFPI;
				break;
			case 0:
				lp.phi = DataConst.HALFPI - lp.phi;
				xy.y = -xy.y;
				break;
			}
			lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error);

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double coslam, cosphi, sinphi;

			sinphi = MyMath.Sin(lp.phi, ref pj_Error);
			cosphi = MyMath.Cos(lp.phi, ref pj_Error);
			coslam = MyMath.Cos(lp.lam, ref pj_Error);
			// xy.y first holds the cosine of the distance from the centre.
			switch (mode) {
			case 2:
				xy.y = cosphi * coslam;
				break;
			case 3:
				xy.y = sinph0 * sinphi + cosph0 * cosphi * coslam;
				break;
			case 1:
				xy.y = -sinphi;
				break;
			case 0:
				xy.y = sinphi;
				break;
			}
			// Points 90 degrees or more from the centre have no image.
			if (xy.y <= DataConst.EPS10) {
				pj_Error = -20;
				return xy;
			}
			// xy.y becomes 1 / cos z and scales both coordinates. Equatorial example: lam = 45
			// degrees and phi = 0 give cos z = 0.7071, so x = 1.4142 * 0.7071 = 1 and y = 0.
			xy.x = (xy.y = 1.0 / xy.y) * cosphi * MyMath.Sin(lp.lam, ref pj_Error);
			switch (mode) {
			case 2:
				xy.y *= sinphi;
				break;
			case 3:
				xy.y *= cosph0 * sinphi - sinph0 * cosphi * coslam;
				break;
			case 0:
				xy.y *= -cosphi * coslam;
				break;
			case 1:
				xy.y *= cosphi * coslam;
				break;
			}

			return xy;
		}
	}
}
