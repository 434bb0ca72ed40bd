/*
 * Projects longitude and latitude in radians to planar x, y and back with transverse Mercator
 * formulas: a series-based ellipsoidal path and a closed-form spherical path, chosen by whether
 * pjConsts.es is nonzero. Proj must run before Fwd or Inv, because it stores esp, ml0 and the en
 * coefficient array in fields that both directions read. One instance therefore holds the setup
 * for a single parameter set.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    internal class Pj_Tmerc : ProjType
    {
        /// <summary>
        /// In the ellipsoidal case esp is es/(1 - es) and ml0 is the meridian distance at phi0; in
        /// the spherical case Proj sets esp to k0 and ml0 to half of it. Both stay Double.MinValue
        /// until Proj runs.
        /// </summary>
        private double esp, ml0;
        /// <summary>
        /// Coefficients from ComFunc.pj_enfn, passed to pj_mlfn and pj_inv_mlfn; set only when es
        /// is nonzero.
        /// </summary>
        private double[] en;

        internal Pj_Tmerc(string id, string desc)
        {
            esp = Double.MinValue;
            ml0 = Double.MinValue;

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
            if (0.0 != pjConsts.es)
            {
                // If no coefficient array comes back, Proj returns null instead of the constants.
                if ((en = ComFunc.pj_enfn(pjConsts.es)) == null) { return null; }
                // ml0 is subtracted in the forward step and added back in the inverse, so northing
                // is measured from latitude phi0.
                ml0 = ComFunc.pj_mlfn(pjConsts.phi0, MyMath.Sin(pjConsts.phi0, ref pj_Error), MyMath.Cos(pjConsts.phi0, ref pj_Error), en);
                esp = pjConsts.es / (1.0 - pjConsts.es);
            }
            else
            {
                esp = pjConsts.k0;
                // With esp = k0, ml0 * log((1+b)/(1-b)) in s_forward equals k0 * atanh(b); for
                // example b = 0.5 gives 0.5 * k0 * ln 3 ≈ 0.549 * k0.
                ml0 = .5 * esp;
            }
            return pjConsts;
        }

        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            // Uses the same es test as Proj, so each path reads the fields set by its matching
            // branch.
            if (0.0 != pjConsts.es) { return e_inverse(xy, pjConsts, ref pj_Error); }
            else return s_inverse(xy, pjConsts, ref pj_Error);
        }

        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            if (0.0 != pjConsts.es)
                return e_forward(lp, pjConsts, ref pj_Error);
            else
                return s_forward(lp, pjConsts, ref pj_Error);
        }
        #region 正投影转换 2016-9-2

        private XY e_forward(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY point = new XY();
            // Longitudes more than a quarter turn from the central meridian are rejected: x and y
            // become positive infinity and pj_Error becomes -14.
            if (lp.lam < -DataConst.HALFPI || lp.lam > DataConst.HALFPI)
            {
                point.x = double.PositiveInfinity; point.y = double.PositiveInfinity;
                pj_Error = -14;
                return point;
            }
            double al,c,t,n;
            double s = MyMath.Sin(lp.phi, ref pj_Error);
            n=MyMath.Cos(lp.phi, ref pj_Error);
            double t0;
            // Near a pole cos phi is about zero and tan phi would blow up, so t0 is set to 0. This
            // is harmless because al = n * lam, and hence c, is then about zero too.
            if(MyMath.Abs(n, ref pj_Error) > 1e-10)
            {
                t0=s/n;
            }
            else
            {
                t0=0.0;
            }
            t0 *= t0;
            // c is taken before al is divided by sqrt(1 - es sin²phi), so c stays (lam cos phi)²
            // while al becomes that value times the radius factor.
            al = n * lp.lam;
            c = al * al;
            al /= MyMath.Sqrt(1.0 - pjConsts.es * s * s, ref pj_Error);
            // t = esp * cos²phi, the second-eccentricity term used throughout both series.
            t = esp * n * n;
            point.x = pjConsts.k0 * al * (DataConst.FC1 + DataConst.FC3 * c * (1.0 - t0 + t +
                DataConst.FC5 * c * (5.0 + t0 * (t0 - 18.0) + t * (14.0 - 58.0 * t0) +
                DataConst.FC7 * c * (61.0 + t0 * (t0 * (179.0 - t0) - 479.0 )))));
            // Northing is the meridian distance from phi0 (pj_mlfn minus ml0) plus the series
            // correction, all scaled by k0.
            point.y = pjConsts.k0 * (ComFunc.pj_mlfn(lp.phi, s, n, en) - ml0 + s * al * lp.lam * DataConst.FC2 * ( 1.0 + 
                DataConst.FC4 * c * (5.0 - t0 + t * (9.0 + 4.0 * t) + DataConst.FC6 * c * (61.0 + t0 * (t0 - 58.0) + t * (270.0 - 330.0 * t0) +
                DataConst.FC8 * c * (1385.0 + t0 * (t0 * (543.0 - t0) - 3111.0))))));
            return point;
         }

        private XY s_forward(LP lp, PJconsts pjConsts, ref int pj_Error)

        {
             XY point = new XY();
         if(lp.lam < -DataConst.HALFPI || lp.lam > DataConst.HALFPI)
         {
        point.x = double.PositiveInfinity; point.y = double.PositiveInfinity;
        pj_Error = -14;
        return point;
        }
         double b,cosphi;

         cosphi = MyMath.Cos(lp.phi, ref pj_Error);
         b = cosphi * MyMath.Sin(lp.lam, ref pj_Error);
         // b = cos phi * sin lam. When |b| is within EPS10 of 1, log((1+b)/(1-b)) is unbounded, so
         // pj_Error becomes -20 and point is returned without x or y set.
         if(MyMath.Abs(MyMath.Abs(b, ref pj_Error) - 1.0,ref pj_Error) <= DataConst.EPS10)
         {
            pj_Error = -20;
        return point;
        }
         point.x = ml0 * MyMath.Log((1.0 + b) / (1.0 - b), ref pj_Error);
         // point.y first holds the cosine of the projected angle. Rounding can push its magnitude
         // past 1: values at most EPS10 above 1 are clamped to angle 0, and larger ones fail with
         // -20.
         b = MyMath.Abs(point.y = cosphi * MyMath.Cos(lp.lam, ref pj_Error) / MyMath.Sqrt(1.0 - b * b, ref pj_Error), ref pj_Error);
         if(b >= 1.0)
         {
         if(b - 1.0 > DataConst.EPS10)
         {
            pj_Error = -20;
            return point;
            }
         else point.y = 0.0;
         }
         else
            point.y = MyMath.Acos(point.y,ref pj_Error);
         // Acos yields only non-negative angles, so the sign of phi is restored here.
         if (lp.phi < 0.0)
             point.y = -point.y;
         // Shifts by phi0 and scales by esp, which equals k0 in the spherical case.
         point.y = esp * (point.y - pjConsts.phi0);
        return point;
        }

        #endregion
        #region 逆投影 2016-9-2

        private LP e_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP st;
             st=new LP();

            // Footpoint latitude: the meridian distance at phi0 plus y/k0 is inverted back to a
            // latitude.
            st.phi = ComFunc.pj_inv_mlfn(ml0 + xy.y / pjConsts.k0, pjConsts.es, en, ref pj_Error);
            // At or beyond a pole the series is skipped: latitude is clamped to ±π/2 by the sign
            // of y and longitude is set to 0.
            if(MyMath.Abs(st.phi,ref pj_Error) >= DataConst.HALFPI)
            {
                if (xy.y < 0.0)
                    st.phi = -DataConst.HALFPI;
                else
                    st.phi = DataConst.HALFPI;
                st.lam = 0.0;
            }
            else
            {
                double b,c,n, d,ds, h = 1.0, di;
            double sinphi=MyMath.Sin(st.phi,ref pj_Error);
            n = MyMath.Cos(st.phi, ref pj_Error);
                if (MyMath.Abs(n, ref pj_Error) > 1e-10)
                {
                    d=sinphi/n;
                }
                else {
                    d=0.0;
                }
                b = esp * n* n;
                // di first holds 1 - es sin²phi and converts x into ds. The next line multiplies
                // di by tan phi, then squares d to tan²phi and sets h to ds², so the order of
                // these assignments matters.
                ds = xy.x * MyMath.Sqrt(di=1-pjConsts.es*sinphi*sinphi, ref pj_Error) / pjConsts.k0;
                di*=d;d*=d;h=ds*ds;
                st.phi -= di * h / (1-pjConsts.es) * DataConst.FC2 * (1-h * DataConst.FC4 * (5+d*(3-9*b) + b*(1-4*b) -h* DataConst.FC6 * (61 +d*(90-252*b+45*d) +46*b - h * DataConst.FC8 * (1385 + d*(3633 + d*(4095 + 1574 * d))))));
                st.lam = ds * (DataConst.FC1 - h * DataConst.FC3 * (1 + 2 * d + b - h *DataConst.FC5 * ( 5 + d * (28 + 24 * d + 8 * b) + 6 * b - h * DataConst.FC7 * (61 + d * (662 + d * (1320 + 720 * d))))));
                // Dividing by cos phi turns the series result into a longitude offset; n is
                // positive here because |phi| < π/2.
                st.lam /= n;

            }
            return st;
        }

        private LP s_inverse(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP sta=new  LP();
            // With b = e^(x/esp), di = sinh(x/esp); b is then reused for cos(phi0 + y/esp).
            double b = MyMath.Exp(xy.x / esp, ref pj_Error);
            double cosphi, di;
            di = 0.5 * (b - 1 / b);
            b = MyMath.Cos(pjConsts.phi0 + xy.y / esp, ref pj_Error);
            sta.phi = MyMath.Asin(MyMath.Sqrt((1 - b * b) / (1 + di * di), ref pj_Error),ref pj_Error);
            if (xy.y < 0) sta.phi = -sta.phi;
            // Atan2 is skipped when both arguments are zero, and longitude is set to 0 instead.
            if (0 != di || 0 != b) sta.lam = MyMath.Atan2(di, b, ref pj_Error);
            else sta.lam = 0;
            return sta;
        }

        #endregion
        

        
    }
}
