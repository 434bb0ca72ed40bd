/*
 * Converts ellipsoidal longitude and latitude to Laborde oblique Mercator coordinates and back.
 * Proj must run first: it maps lat_0 onto a sphere of radius kRg, fixes A and C so that lat_0
 * lands on p0s, and turns the azimuth into the correction factors Ca, Cb, Cc and Cd. Fwd passes
 * latitude to the sphere, expands x and y as series in longitude, then bends the result toward the
 * azimuth. Inv removes that bend, iterates the latitude back to the ellipsoid and applies inverse
 * series in x.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Laborde oblique Mercator (ellipsoid), used for Madagascar. azi is the azimuth of the
	/// central line.
	/// </summary>
	class Pj_Labrd : ProjType
	{
		private const double EPS = 1.0e-10;

		/// <summary>
		/// Fwd and Inv share these, and only Proj fills them; all are zero before Proj runs.
		/// </summary>
		private double kRg, p0s, A, C, Ca, Cb, Cc, Cd;

		internal Pj_Labrd(string id, string desc)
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
			double Az, sinp, R, N, t;

			Az = ComFunc.GetParam(pjConsts.paras, "razi", ref pj_Error).f;
			sinp = MyMath.Sin(pjConsts.phi0, ref pj_Error);
			t = 1.0 - pjConsts.es * sinp * sinp;
			N = 1.0 / MyMath.Sqrt(t, ref pj_Error);
			R = pjConsts.one_es * N / t;
			// The sphere of radius sqrt(N R) at lat_0, with p0s the latitude on it that matches lat_0.
			kRg = pjConsts.k0 * MyMath.Sqrt(N * R, ref pj_Error);
			p0s = MyMath.Atan(MyMath.Sqrt(R / N, ref pj_Error) * MyMath.Tan(pjConsts.phi0, ref pj_Error), ref pj_Error);
			A = sinp / MyMath.Sin(p0s, ref pj_Error);
			t = pjConsts.e * sinp;
			// C makes Fwd give ps = p0s at phi = phi0, because there V1 - V2 + C reduces to ln
			// tan(pi/4 + p0s/2).
			C = 0.5 * pjConsts.e * A * MyMath.Log((1.0 + t) / (1.0 - t), ref pj_Error)
				- A * MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * pjConsts.phi0, ref pj_Error), ref pj_Error)
				+ MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * p0s, ref pj_Error), ref pj_Error);
			t = Az + Az;
			Cb = 1.0 / (12.0 * kRg * kRg);
			// When azi is 0, 1 - cos 0 and sin 0 are both 0, so Ca and Cb vanish. Cc, Cd and every
			// correction term are then 0 too, and the rotation steps do nothing.
			Ca = (1.0 - MyMath.Cos(t, ref pj_Error)) * Cb;
			Cb *= MyMath.Sin(t, ref pj_Error);
			Cc = 3.0 * (Ca * Ca - Cb * Cb);
			Cd = 6.0 * Ca * Cb;
			return pjConsts;
		}


		internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
		{
			LP lp = new LP();
			double x2, y2, V1, V2, V3, V4, t, t2, ps, pe, tpe, s;
			double I7, I8, I9, I10, I11, d, Re;
			int i;

			// Removes the cubic rotation correction that Fwd applies last.
			x2 = xy.x * xy.x;
			y2 = xy.y * xy.y;
			V1 = 3.0 * xy.x * y2 - xy.x * x2;
			V2 = xy.y * y2 - 3.0 * x2 * xy.y;
			V3 = xy.x * (5.0 * y2 * y2 + x2 * (-10.0 * y2 + x2));
			V4 = xy.y * (5.0 * x2 * x2 + y2 * (-10.0 * x2 + y2));
			xy.x += -Ca * V1 - Cb * V2 + Cc * V3 + Cd * V4;
			xy.y += Cb * V1 - Ca * V2 - Cd * V3 + Cc * V4;
			// ps comes from y alone through the sphere radius. pe starts as ps shifted by phi0 -
			// p0s, matching the offset at lat_0.
			ps = p0s + xy.y / kRg;
			pe = ps + pjConsts.phi0 - p0s;
			// Each pass moves pe by the gap between ps and the sphere latitude that Fwd's formula
			// gives for pe. If EPS is not reached within 20 passes, the loop ends and pe is used
			// as it stands, with no error set.
			for (i = 20; i != 0; --i) {
				V1 = A * MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * pe, ref pj_Error), ref pj_Error);
				tpe = pjConsts.e * MyMath.Sin(pe, ref pj_Error);
				V2 = 0.5 * pjConsts.e * A * MyMath.Log((1.0 + tpe) / (1.0 - tpe), ref pj_Error);
				t = ps - 2.0 * (MyMath.Atan(MyMath.Exp(V1 - V2 + C, ref pj_Error), ref pj_Error) - DataConst.FORTPI);
				pe += t;
				if (MyMath.Abs(t, ref pj_Error) < EPS)
					break;
			}
			t = pjConsts.e * MyMath.Sin(pe, ref pj_Error);
			t = 1.0 - t * t;
			Re = pjConsts.one_es / (t * MyMath.Sqrt(t, ref pj_Error));
			t = MyMath.Tan(ps, ref pj_Error);
			t2 = t * t;
			s = kRg * kRg;
			d = Re * pjConsts.k0 * kRg;
			I7 = t / (2.0 * d);
			I8 = t * (5.0 + 3.0 * t2) / (24.0 * d * s);
			d = MyMath.Cos(ps, ref pj_Error) * kRg * A;
			I9 = 1.0 / d;
			d *= s;
			I10 = (1.0 + 2.0 * t2) / (6.0 * d);
			I11 = (5.0 + t2 * (28.0 + 24.0 * t2)) / (120.0 * d * s);
			x2 = xy.x * xy.x;
			// Latitude takes even powers of x and longitude odd ones, mirroring Fwd, where y is
			// even in lam and x is odd.
			lp.phi = pe + x2 * (-I7 + I8 * x2);
			lp.lam = xy.x * (I9 + x2 * (-I10 + x2 * I11));

			return lp;
		}


		internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
		{
			XY xy = new XY();
			double V1, V2, ps, sinps, cosps, sinps2, cosps2;
			double I1, I2, I3, I4, I5, I6, x2, y2, t;

			V1 = A * MyMath.Log(MyMath.Tan(DataConst.FORTPI + 0.5 * lp.phi, ref pj_Error), ref pj_Error);
			t = pjConsts.e * MyMath.Sin(lp.phi, ref pj_Error);
			V2 = 0.5 * pjConsts.e * A * MyMath.Log((1.0 + t) / (1.0 - t), ref pj_Error);
			ps = 2.0 * (MyMath.Atan(MyMath.Exp(V1 - V2 + C, ref pj_Error), ref pj_Error) - DataConst.FORTPI);
			// I1 is 0 at lat_0, so lam = 0 there gives x = 0 and y = 0 before the rotation step.
			I1 = ps - p0s;
			cosps = MyMath.Cos(ps, ref pj_Error);
			cosps2 = cosps * cosps;
			sinps = MyMath.Sin(ps, ref pj_Error);
			sinps2 = sinps * sinps;
			I4 = A * cosps;
			I2 = 0.5 * A * I4 * sinps;
			I3 = I2 * A * A * (5.0 * cosps2 - sinps2) / 12.0;
			I6 = I4 * A * A;
			I5 = I6 * (cosps2 - sinps2) / 6.0;
			I6 *= A * A * (5.0 * cosps2 * cosps2 + sinps2 * (sinps2 - 18.0 * cosps2)) / 120.0;
			t = lp.lam * lp.lam;
			xy.x = kRg * lp.lam * (I4 + t * (I5 + t * I6));
			xy.y = kRg * (I1 + t * (I2 + t * I3));
			// Rotation of the central line to the azimuth azi, as a cubic correction.
			x2 = xy.x * xy.x;
			y2 = xy.y * xy.y;
			V1 = 3.0 * xy.x * y2 - xy.x * x2;
			V2 = xy.y * y2 - 3.0 * x2 * xy.y;
			xy.x += Ca * V1 + Cb * V2;
			xy.y += Ca * V2 - Cb * V1;

			return xy;
		}
	}
}
