/*
 * Maps points between a sphere and a perspective image seen from height dh above it, with the view
 * tilted by dtilt and turned by dazi (both read in degrees). Proj reads those parameters, sorts
 * phi0 into one of four cases, precomputes ratios of height to radius a, and forces es to 0. Fwd
 * and Inv read these fields, so Proj must run first. Fwd projects and then applies the tilt, while
 * Inv removes the tilt before inverting.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    internal class Pj_Tpers : ProjType
    {
        internal double height;
        internal double sinph0, cosph0;
        /// <summary>
        /// pn1 is height/a, p = 1 + pn1, rp = 1/p, h = 1/pn1 and pfact = (p + 1) * h; cg, sg and
        /// cw, sw are the cosine and sine of the azimuth and tilt angles.
        /// </summary>
        internal double p, rp, pn1, pfact, h, cg, sg, sw, cw;
        /// <summary>
        /// 0 when phi0 is at the north pole, 1 at the south pole, 2 at the equator, 3 otherwise,
        /// each within EPS10; only mode 3 sets sinph0 and cosph0.
        /// </summary>
        internal int mode;
        internal int tilt;

        internal Pj_Tpers(string id, string desc)
        {
            height = Double.MinValue;
            sinph0 = Double.MinValue;
            cosph0 = Double.MinValue;
            p = Double.MinValue;
            rp = Double.MinValue;
            pn1 = Double.MinValue;
            pfact = Double.MinValue;
            h = Double.MinValue;
            cg = Double.MinValue;
            sg = Double.MinValue;
            sw = Double.MinValue;
            cw = Double.MinValue;

            this.id = id;
            this.desc = desc;

            pjConsts = new PJconsts();

            _InitPJconsts();

        }

        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (pjConsts == null)
            pjConsts = new PJconsts();
            double beta = ComFunc.GetParam(pjConsts.paras, "dtilt", ref pj_Error).f * DataConst.DEG_TO_RAD;
            double omega = ComFunc.GetParam(pjConsts.paras, "dazi", ref pj_Error).f * DataConst.DEG_TO_RAD;
            // tilt is always set to 1 here, so the tilt steps in Fwd and Inv run whenever Proj has
            // been called.
            tilt = 1;
            cg = MyMath.Cos(omega,ref pj_Error); 
            sg = MyMath.Sin(omega,ref pj_Error);
            cw = MyMath.Cos(beta,ref pj_Error);
            sw = MyMath.Sin(beta,ref pj_Error);
            // A height of zero or less makes Proj set pj_Error to -30 and return null.
            if ((height = ComFunc.GetParam(pjConsts.paras, "dh", ref pj_Error).f) <= 0.0)
            {
                pj_Error = -30;
                return null;
            }
            if (MyMath.Abs(MyMath.Abs(pjConsts.phi0, ref pj_Error) - DataConst.HALFPI, ref pj_Error) < DataConst.EPS10)
            {
                if (pjConsts.phi0 < 0)
                    mode = 1;
                else mode = 0;
            }
            else if (MyMath.Abs(pjConsts.phi0, ref pj_Error) < DataConst.EPS10)
                mode = 2;
            else
            {
                mode = 3; sinph0 = MyMath.Sin(pjConsts.phi0, ref pj_Error); cosph0 = MyMath.Cos(pjConsts.phi0, ref pj_Error);
            }
            // Example: a = 6378137 and dh = 1000000 give pn1 ≈ 0.1568, p ≈ 1.1568, rp ≈ 0.8645, h
            // ≈ 6.378 and pfact ≈ 13.76.
            pn1 = height / pjConsts.a;
            p = 1 + pn1;
            rp = 1 / p;
            h = 1 / pn1;
            pfact = (p + 1) * h;
            pjConsts.es = 0.0;
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp=new LP();
            double lam;
            double r, s;
            if (tilt != 0)
            {
                double xt, yt;
                // Undoes the tilt that Fwd applies last, reassigning xy.x and xy.y to untilted
                // coordinates before the inverse.
                double t = 1 / (pn1 - (xy.y) * sw);
                xt = pn1 * (xy.x) * t;
                yt = pn1 * (xy.y) * cw * t;
                (xy.x) = xt * cg + yt * sg;
                (xy.y) = yt * cg - xt * sg;
            }
            r = MyMath.Sqrt(xy.x * xy.x + xy.y * xy.y, ref pj_Error);
            // A negative discriminant puts the point outside the visible disk; pj_Error becomes
            // -20 and lp is returned unset.
            if ((lam = 1 - r * r * pfact) < 0) { pj_Error = -20; return lp; }
            lam = (p - MyMath.Sqrt(lam, ref pj_Error)) / (pn1 / r + r / pn1);
            s = MyMath.Sqrt(1 - lam * lam, ref pj_Error);
            // At the image center r is about zero, so the point maps straight to longitude 0 and
            // latitude phi0, and the divisions by r in the switch are avoided.
            if (MyMath.Abs(r, ref pj_Error) <= DataConst.EPS10)
            {
                lp.lam = 0;
                lp.phi = pjConsts.phi0;
            }
            else
            {
                // Each mode rebuilds latitude and rewrites xy so that Atan2 yields longitude; mode
                // 0 negates y to match the sign flip in Fwd.
                switch (mode)
                {
                    case 3:
                        lp.phi = MyMath.Asin(s * (sinph0) + xy.y * lam * (cosph0) / r, ref pj_Error);
                        xy.y = (s - (sinph0) * MyMath.Sin(lp.phi, ref pj_Error)) * (r);
                        xy.x *= lam * (cosph0);
                        break;
                    case 2:
                        lp.phi = MyMath.Asin(xy.y * lam / r, ref pj_Error);
                        xy.y = s * r;
                        xy.x *= lam;
                        break;
                    case 0:
                        lp.phi = MyMath.Asin(s, ref pj_Error);
                        xy.y = -xy.y;
                        break;
                    case 1:
                        lp.phi = -MyMath.Asin(s, ref pj_Error);
                        break;
                }
                lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error);
            }
            return lp;
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY point=new XY();
           double  x,y;
          double lam = 0, phi;
         
          double cosphi;
          phi = lp.phi; lam =lp.lam;
        double sinphi= MyMath.Sin(phi,ref pj_Error);
		cosphi = MyMath.Cos(phi,ref pj_Error);
         x = MyMath.Cos(lam,ref pj_Error);
		switch (mode) {
		case 3:
			(point.y) = sinph0 * sinphi + (cosph0) * cosphi* (x);
			break;
		case 2:
			(point.y) = cosphi*x;
			break;
		case 1:
			(point.y) = -sinphi;
			break;
		case 0:
			(point.y) =  sinphi;
			break;
		}
		// A cosine below rp = 1/p lies beyond the horizon seen from that height, so pj_Error
		// becomes -20. With the example p ≈ 1.1568, that limit is about 30.2° from the center.
		if( (point.y) < rp) 
        {pj_Error=-20;return point;}
        (point.y) = pn1 / (p - (point.y));
		(point.x) = (point.y) * cosphi * MyMath.Sin(lam,ref pj_Error);
		switch (mode) {
		case 3:
			(point.y) *= (cosph0 * sinphi - sinph0 * cosphi * x);
			break;
		case 2:
			(point.y) *= sinphi;
			break;
		case 0:
			x = -x;
			(point.y) *= cosphi * x;
			break;
		case 1:
			(point.y) *= cosphi * x;
			break;
		}
		// Tilt: rotate by the azimuth, divide by y * sw * h + cw as a perspective step, and scale
		// x by cw.
		if(tilt!=0) { y = (point.y) * cg + (point.x) * sg; double xt = 1 / (y * sw * h + cw); (point.x) =((point.x)*cg-(point.y) *sg) * cw * xt; (point.y) = y*xt; }
        return point;
        }

        
    }
}
