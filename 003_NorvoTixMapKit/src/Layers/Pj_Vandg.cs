/*
 * Projects spherical latitude/longitude to a van der Grinten plane and back. Fwd handles the
 * equator, the central meridian and the poles by direct formulas and other points through a circle
 * construction; Inv solves a cubic for latitude and a quadratic for longitude. Proj only forces es
 * to 0, and the class keeps no state of its own between calls.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// van der Grinten (I); spherical.
	/// </summary>
	class Pj_Vandg : ProjType
	{
		private const double TOL = 1e-10;
		private const double THIRD = .33333333333333333333;
		private const double C2_27 = .07407407407407407407;
		private const double PI4_3 = 4.18879020478639098458;
		private const double PISQ = 9.86960440108935861869;
		private const double TPISQ = 19.73920880217871723738;
		private const double HPISQ = 4.93480220054467930934;

		internal Pj_Vandg(string id, string desc)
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
			LP lp = new LP();
			double t, c0, c1, c2, c3, al, r2, r, m, d, ay, x2, y2;

			x2 = xy.x * xy.x;
			if ((ay = MyMath.Abs(xy.y, ref pj_Error)) < TOL) {
				lp.phi = 0.0;
				// On the equator t = (x² + π²)², so lam = (x² − π² + x² + π²)/(2x) = x; for
				// example x 1 gives t = (1 + π²)² and lam 1, matching Fwd's x = lam.
				t = x2 * x2 + TPISQ * (x2 + HPISQ);
				lp.lam = MyMath.Abs(xy.x, ref pj_Error) <= TOL ? 0.0 :
					.5 * (x2 - PISQ + MyMath.Sqrt(t, ref pj_Error)) / xy.x;
				return lp;
			}
			// The latitude is a root of a cubic, solved by the trigonometric method.
			y2 = xy.y * xy.y;
			r = x2 + y2;
			r2 = r * r;
			c1 = -DataConst.PI * ay * (r + PISQ);
			c3 = r2 + DataConst.TWOPI * (ay * r + DataConst.PI * (y2 + DataConst.PI * (ay + DataConst.HALFPI)));
			c2 = c1 + PISQ * (r - 3.0 * y2);
			c0 = DataConst.PI * ay;
			c2 /= c3;
			al = c1 / c3 - THIRD * c2 * c2;
			m = 2.0 * MyMath.Sqrt(-THIRD * al, ref pj_Error);
			d = C2_27 * c2 * c2 * c2 + (c0 * c0 - THIRD * c2 * c1) / c3;
			// d is the cosine of three times the cubic's trigonometric angle; values past 1 by no
			// more than TOL are taken as exactly ±1, giving angle 0 or pi, and larger ones set
			// pj_Error -20.
			if (((t = MyMath.Abs(d = 3.0 * d / (al * m), ref pj_Error)) - TOL) <= 1.0) {
				d = t > 1.0 ? (d > 0.0 ? 0.0 : DataConst.PI) : MyMath.Acos(d, ref pj_Error);
				lp.phi = DataConst.PI * (m * MyMath.Cos(d * THIRD + PI4_3, ref pj_Error) - THIRD * c2);
				if (xy.y < 0.0)
					lp.phi = -lp.phi;
				t = r2 + TPISQ * (x2 - y2 + HPISQ);
				lp.lam = MyMath.Abs(xy.x, ref pj_Error) <= TOL ? 0.0 :
					.5 * (r - PISQ + (t <= 0.0 ? 0.0 : MyMath.Sqrt(t, ref pj_Error))) / xy.x;
			} else {
				pj_Error = -20;
			}
			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double al, al2, g, g2, p2;

			// p2 is |phi| as a fraction of half pi; a little past 1 from rounding is clamped,
			// while more than TOL past it sets pj_Error -20.
			p2 = MyMath.Abs(lp.phi / DataConst.HALFPI, ref pj_Error);
			if ((p2 - TOL) > 1.0) {
				pj_Error = -20;
				return xy;
			}
			if (p2 > 1.0)
				p2 = 1.0;
			if (MyMath.Abs(lp.phi, ref pj_Error) <= TOL) {
				xy.x = lp.lam;
				xy.y = 0.0;
			} else if (MyMath.Abs(lp.lam, ref pj_Error) <= TOL || MyMath.Abs(p2 - 1.0, ref pj_Error) < TOL) {
				// Central meridian and poles: y only.
				xy.x = 0.0;
				// At a pole p2 is 1, asin gives half pi and tan of a quarter pi is 1, so y is ±pi.
				xy.y = DataConst.PI * MyMath.Tan(.5 * MyMath.Asin(p2, ref pj_Error), ref pj_Error);
				if (lp.phi < 0.0)
					xy.y = -xy.y;
			} else {
				al = .5 * MyMath.Abs(DataConst.PI / lp.lam - lp.lam / DataConst.PI, ref pj_Error);
				al2 = al * al;
				g = MyMath.Sqrt(1.0 - p2 * p2, ref pj_Error);
				g = g / (p2 + g - 1.0);
				g2 = g * g;
				p2 = g * (2.0 / p2 - 1.0);
				p2 = p2 * p2;
				xy.x = g - p2;
				g = p2 + al2;
				xy.x = DataConst.PI * (al * xy.x + MyMath.Sqrt(al2 * xy.x * xy.x - g * (g2 - p2), ref pj_Error)) / g;
				if (lp.lam < 0.0)
					xy.x = -xy.x;
				xy.y = MyMath.Abs(xy.x / DataConst.PI, ref pj_Error);
				xy.y = 1.0 - xy.y * (xy.y + 2.0 * al);
				// A slightly negative radicand from rounding clamps y to 0; one below −TOL sets
				// pj_Error -20.
				if (xy.y < -TOL) {
					pj_Error = -20;
					return xy;
				}
				if (xy.y < 0.0)
					xy.y = 0.0;
				else
					xy.y = MyMath.Sqrt(xy.y, ref pj_Error) * (lp.phi < 0.0 ? -DataConst.PI : DataConst.PI);
			}
			return xy;
		}
	}
}
