/*
 * Projects a sphere as seen from a point at height dh above the centre lat_0, lon_0, without tilt.
 * Proj checks the height, sorts lat_0 into one of four aspects, and stores that aspect and the
 * derived distances in instance fields, so it must run before Fwd or Inv on the same instance. Fwd
 * rotates the point into the view and scales it by perspective, and Inv reverses both steps. Each
 * refuses points past the horizon with error -20.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Near-sided perspective (sphere): the view from height h (metres) above the point lat_0,
	/// lon_0, without tilt (see Pj_Tpers for the tilted form).
	/// </summary>
	class Pj_Nsper : ProjType
	{
		private const int N_POLE = 0;
		private const int S_POLE = 1;
		private const int EQUIT = 2;
		private const int OBLIQ = 3;

		private double sinph0;
		private double cosph0;
		/// <summary>
		/// p is the distance from the sphere's centre to the viewpoint in radii, and rp is its
		/// reciprocal, the cosine of the horizon's angular radius. pn1 is the height in radii, and
		/// pfact is the factor in Inv's visible-disk test.
		/// </summary>
		private double p;
		private double rp;
		private double pn1;
		private double pfact;
		private int mode;

		internal Pj_Nsper(string id, string desc)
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
			double height;

			// A height of zero or less sets error -30 and returns null instead of the constants.
			if ((height = ComFunc.GetParam(pjConsts.paras, "dh", ref pj_Error).f) <= 0.0) {
				pj_Error = -30;
				return null;
			}
			if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10)
				mode = pjConsts.phi0 < 0.0 ? S_POLE : N_POLE;
			else if (MyMath.Abs(pjConsts.phi0, ref pj_Error) < DataConst.EPS10)
				mode = EQUIT;
			else {
				mode = OBLIQ;
				sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error);
				cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
			}
			// The height is taken in units of the sphere's radius.
			pn1 = height / pjConsts.a;
			// With a height of one radius, pn1 = 1, p = 2, rp = 0.5 and pfact = 3, so the horizon
			// lies 60 degrees from the centre.
			p = 1.0 + pn1;
			rp = 1.0 / p;
			pfact = (p + 1.0) / pn1;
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
			if (rh <= DataConst.EPS10) {
				lp.lam = 0.0;
				lp.phi = pjConsts.phi0;
				return lp;
			}
			// Outside the visible disk there is no point on the sphere.
			sinz = 1.0 - rh * rh * pfact;
			if (sinz < 0.0) {
				pj_Error = -20;
				return lp;
			}
			sinz = (p - MyMath.Sqrt(sinz, ref pj_Error)) / (pn1 / rh + rh / pn1);
			cosz = MyMath.Sqrt(1.0 - sinz * sinz, ref pj_Error);
			// Each aspect turns the plane point into components whose Atan2 at the end gives the
			// longitude from lon_0; the north polar case flips y to match the sign Fwd gives it.
			switch (mode) {
				case OBLIQ:
					lp.phi = MyMath.Asin(cosz * sinph0 + xy.y * sinz * cosph0 / rh, ref pj_Error);
					xy.y = (cosz - sinph0 * MyMath.Sin(lp.phi, ref pj_Error)) * rh;
					xy.x *= sinz * cosph0;
					break;
				case EQUIT:
					lp.phi = MyMath.Asin(xy.y * sinz / rh, ref pj_Error);
					xy.y = cosz * rh;
					xy.x *= sinz;
					break;
				case N_POLE:
					lp.phi = MyMath.Asin(cosz, ref pj_Error);
					xy.y = -xy.y;
					break;
				case S_POLE:
					lp.phi = -MyMath.Asin(cosz, ref pj_Error);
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
			switch (mode) {
				case OBLIQ:
					xy.y = sinph0 * sinphi + cosph0 * cosphi * coslam;
					break;
				case EQUIT:
					xy.y = cosphi * coslam;
					break;
				case S_POLE:
					xy.y = -sinphi;
					break;
				case N_POLE:
					xy.y = sinphi;
					break;
			}
			// xy.y holds the cosine of the distance from the centre; points beyond the horizon
			// are refused.
			if (xy.y < rp) {
				pj_Error = -20;
				return xy;
			}
			// pn1 / (p - cos z) is the radial scale: at the centre cos z = 1, and since p - 1 =
			// pn1 the scale is exactly 1.
			xy.y = pn1 / (p - xy.y);
			xy.x = xy.y * cosphi * MyMath.Sin(lp.lam, ref pj_Error);
			switch (mode) {
				case OBLIQ:
					xy.y *= (cosph0 * sinphi - sinph0 * cosphi * coslam);
					break;
				case EQUIT:
					xy.y *= sinphi;
					break;
				case N_POLE:
					xy.y *= -cosphi * coslam;
					break;
				case S_POLE:
					xy.y *= cosphi * coslam;
					break;
			}

			return xy;
		}
	}
}
