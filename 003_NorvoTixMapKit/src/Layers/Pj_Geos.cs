/*
 * Projects longitude/latitude to the two view angles seen from a satellite at height h, scaled by
 * that height, and back. Proj reads h and the sweep axis and fills fields with the satellite
 * distance and polar-radius terms. Fwd and Inv choose the ellipsoidal or spherical routine by
 * whether es is nonzero. The forward routines build an earth-centred vector, reject hidden points
 * with -20, and turn the vector from the satellite into nested angles ordered by flip_axis. The
 * inverse routines intersect the ray for the given angles with the earth.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Geostationary Satellite View, spherical and ellipsoidal; h is the satellite height above the
	/// surface, sweep (x or y) the sweep angle axis.
	/// </summary>
	class Pj_Geos : ProjType
	{
		/// <summary>
		/// Polar radius in units of an equatorial radius of 1, together with its square and inverse
		/// square. All three are 1 on a sphere.
		/// </summary>
		double radius_p;
		double radius_p2;
		double radius_p_inv2;
		/// <summary>
		/// Satellite distance from the earth's centre in equatorial radii. radius_g_1, the height
		/// alone, scales the angles into x and y.
		/// </summary>
		double radius_g;
		double radius_g_1;
		/// <summary>
		/// C = radius_g^2 - 1 is the constant term of the ray-earth quadratic used by the inverse
		/// routines.
		/// </summary>
		double C;
		/// <summary>
		/// flip_axis is 1 for sweep x. In that case y is the plain angle and x is measured in the
		/// plane tilted by it; otherwise the nesting is reversed.
		/// </summary>
		int flip_axis;

		internal Pj_Geos(string id, string desc)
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
			double h;
			string sweep_axis;

			// The height must be positive (-30); sweep may only be x or y (-49).
			if ((h = ComFunc.GetParam(pjConsts.paras, "dh", ref pj_Error).f) <= 0.0) {
				pj_Error = -30;
				return null;
			}
			sweep_axis = ComFunc.GetParam(pjConsts.paras, "ssweep", ref pj_Error).s;
			if (sweep_axis == null) {
				flip_axis = 0;
			} else {
				if (sweep_axis != "x" && sweep_axis != "y") {
					pj_Error = -49;
					return null;
				}
				// A missing sweep parameter behaves like y.
				flip_axis = sweep_axis == "x" ? 1 : 0;
			}
			// Example: h equal to a gives radius_g_1 = 1, radius_g = 2 and C = 3.
			radius_g_1 = h / pjConsts.a;
			radius_g = 1.0 + radius_g_1;
			C = radius_g * radius_g - 1.0;
			if (0 != pjConsts.es) {
				radius_p = MyMath.Sqrt(pjConsts.one_es, ref pj_Error);
				radius_p2 = pjConsts.one_es;
				radius_p_inv2 = pjConsts.rone_es;
			} else {
				radius_p = radius_p2 = radius_p_inv2 = 1.0;
			}
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			if (0 != pjConsts.es)
				return e_inverse(xy, pjConsts, ref pj_Error);
			return s_inverse(xy, pjConsts, ref pj_Error);
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			if (0 != pjConsts.es)
				return e_forward(lp, pjConsts, ref pj_Error);
			return s_forward(lp, pjConsts, ref pj_Error);
		}


		XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double r, Vx, Vy, Vz, tmp;

			// Geocentric latitude and radius, then the view vector from the satellite.
			lp.phi = MyMath.Atan(radius_p2 * MyMath.Tan(lp.phi, ref pj_Error), ref pj_Error);
			// r is the ellipsoid's radius at the geocentric latitude, with an equatorial radius of
			// 1.
			r = radius_p / MyMath.Hypot(radius_p * MyMath.Cos(lp.phi, ref pj_Error), MyMath.Sin(lp.phi, ref pj_Error));
			Vx = r * MyMath.Cos(lp.lam, ref pj_Error) * MyMath.Cos(lp.phi, ref pj_Error);
			Vy = r * MyMath.Sin(lp.lam, ref pj_Error) * MyMath.Cos(lp.phi, ref pj_Error);
			Vz = r * MyMath.Sin(lp.phi, ref pj_Error);
			// Points on the far side of the earth are not visible.
			if (((radius_g - Vx) * Vx - Vy * Vy - Vz * Vz * radius_p_inv2) < 0.0) {
				pj_Error = -20;
				return xy;
			}
			tmp = radius_g - Vx;
			if (flip_axis != 0) {
				xy.x = radius_g_1 * MyMath.Atan(Vy / MyMath.Hypot(Vz, tmp), ref pj_Error);
				xy.y = radius_g_1 * MyMath.Atan(Vz / tmp, ref pj_Error);
			} else {
				xy.x = radius_g_1 * MyMath.Atan(Vy / tmp, ref pj_Error);
				xy.y = radius_g_1 * MyMath.Atan(Vz / MyMath.Hypot(Vy, tmp), ref pj_Error);
			}

			return xy;
		}


		XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double Vx, Vy, Vz, tmp;

			tmp = MyMath.Cos(lp.phi, ref pj_Error);
			Vx = MyMath.Cos(lp.lam, ref pj_Error) * tmp;
			Vy = MyMath.Sin(lp.lam, ref pj_Error) * tmp;
			Vz = MyMath.Sin(lp.phi, ref pj_Error);
			// (radius_g - Vx) Vx - Vy^2 - Vz^2 is the dot product of the surface vector with the
			// vector from that point to the satellite. A negative value puts the satellite below
			// the point's horizon, and xy is returned as constructed.
			if (((radius_g - Vx) * Vx - Vy * Vy - Vz * Vz) < 0.0) {
				pj_Error = -20;
				return xy;
			}
			tmp = radius_g - Vx;
			if (flip_axis != 0) {
				xy.x = radius_g_1 * MyMath.Atan(Vy / MyMath.Hypot(Vz, tmp), ref pj_Error);
				xy.y = radius_g_1 * MyMath.Atan(Vz / tmp, ref pj_Error);
			} else {
				xy.x = radius_g_1 * MyMath.Atan(Vy / tmp, ref pj_Error);
				xy.y = radius_g_1 * MyMath.Atan(Vz / MyMath.Hypot(Vy, tmp), ref pj_Error);
			}

			return xy;
		}


		LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double Vx, Vy, Vz, a, b, det, k;

			// The view direction from the satellite is intersected with the ellipsoid; k is the
			// nearer root of the quadratic.
			Vx = -1.0;
			// Vx = -1 points the ray from the satellite back toward the earth. Vy and Vz are
			// tangents of the scaled angles, and the nested one is multiplied by hypot(1, other)
			// to undo the forward nesting.
			if (flip_axis != 0) {
				Vz = MyMath.Tan(xy.y / radius_g_1, ref pj_Error);
				Vy = MyMath.Tan(xy.x / radius_g_1, ref pj_Error) * MyMath.Hypot(1.0, Vz);
			} else {
				Vy = MyMath.Tan(xy.x / radius_g_1, ref pj_Error);
				Vz = MyMath.Tan(xy.y / radius_g_1, ref pj_Error) * MyMath.Hypot(1.0, Vy);
			}
			// Dividing Vz by radius_p stretches the ellipsoid into a unit sphere, so the quadratic
			// a k^2 + b k + C = 0 matches s_inverse. A negative det means the ray misses the
			// earth.
			a = Vz / radius_p;
			a = Vy * Vy + a * a + Vx * Vx;
			b = 2 * radius_g * Vx;
			if ((det = (b * b) - 4 * a * C) < 0.0) {
				pj_Error = -20;
				return lp;
			}
			// The minus root is the smaller k, the first hit along the ray, which is the visible
			// side.
			k = (-b - MyMath.Sqrt(det, ref pj_Error)) / (2.0 * a);
			Vx = radius_g + k * Vx;
			Vy *= k;
			Vz *= k;
			lp.lam = MyMath.Atan2(Vy, Vx, ref pj_Error);
			// Vx / cos(lam) is the distance from the polar axis, so this arctangent is the
			// geocentric latitude.
			lp.phi = MyMath.Atan(Vz * MyMath.Cos(lp.lam, ref pj_Error) / Vx, ref pj_Error);
			// Turns geocentric latitude back into geodetic latitude, undoing the radius_p2 step in
			// e_forward.
			lp.phi = MyMath.Atan(radius_p_inv2 * MyMath.Tan(lp.phi, ref pj_Error), ref pj_Error);

			return lp;
		}


		LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double Vx, Vy, Vz, a, b, det, k;

			Vx = -1.0;
			if (flip_axis != 0) {
				Vz = MyMath.Tan(xy.y / radius_g_1, ref pj_Error);
				Vy = MyMath.Tan(xy.x / radius_g_1, ref pj_Error) * MyMath.Hypot(1.0, Vz);
			} else {
				Vy = MyMath.Tan(xy.x / radius_g_1, ref pj_Error);
				Vz = MyMath.Tan(xy.y / radius_g_1, ref pj_Error) * MyMath.Hypot(1.0, Vy);
			}
			a = Vy * Vy + Vz * Vz + Vx * Vx;
			b = 2 * radius_g * Vx;
			if ((det = (b * b) - 4 * a * C) < 0.0) {
				pj_Error = -20;
				return lp;
			}
			k = (-b - MyMath.Sqrt(det, ref pj_Error)) / (2 * a);
			Vx = radius_g + k * Vx;
			Vy *= k;
			Vz *= k;
			lp.lam = MyMath.Atan2(Vy, Vx, ref pj_Error);
			lp.phi = MyMath.Atan(Vz * MyMath.Cos(lp.lam, ref pj_Error) / Vx, ref pj_Error);

			return lp;
		}
	}
}
