/*
 * Maps longitude/latitude to x/y and back using four coefficients stored on the instance. The
 * constructor parks them at double.MinValue and Proj writes their working values, so Proj must run
 * before Fwd or Inv. Northing is cY times latitude. Easting is cX times longitude times coefA plus
 * ComFunc.asqrt of 1 minus coefB times latitude squared. Inv divides the latitude out of the
 * northing first, then rebuilds the same width factor to divide the easting. Fact throws.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    internal class Pj_Eck3 : ProjType
    {
        /// <summary>
        /// These fields stay at double.MinValue until Proj runs, so both projection
        /// directions need that setup call first.
        /// </summary>
        internal double cX;
        internal double cY;
        internal double coefA;
        internal double coefB;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Pj_Eck3(string deffv, string libfv)
        {
            cX = double.MinValue;
            cY = double.MinValue;
            coefA = double.MinValue;
            coefB = double.MinValue;

            id = deffv;
            desc = libfv;

            pjConsts = new PJconsts();

            InitDatum();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitDatum()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override PJconsts Proj(PJconsts consts, ref int err)
        {
            if (consts == null)
                consts = new PJconsts();

            cX = 0.42223820031577120148;
            // cY is twice cX (0.4222382… × 2 = 0.8444764…), so the northing scale is double the
            // easting scale.
            cY = 0.84447640063154240297;
            // coefA plus the asqrt term forms the width factor; coefB times latitude squared
            // is subtracted from 1 inside it.
            coefA = 1.0;
            coefB = 0.405284734569351134643;

            // Proj sets es to 0 on the consts it is given, apart from the coefficients it stores
            // on this instance.
            consts.es = 0.0;

            return consts;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override void Fact(LP lpInput, PJconsts consts, Factors factors, ref int err)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override LP Inv(XY xyInput, PJconsts consts, ref int err)
        {
            LP lp = new LP();

            lp.phi = xyInput.y / cY;
            // With y = 0 the latitude is 0, and the width factor reduces to coefA plus asqrt of 1.
            lp.lam = xyInput.x / (cX * (coefA + ComFunc.asqrt(1.0 - coefB * lp.phi * lp.phi, ref err)));

            return lp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY Fwd(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            xy.y = cY * lpInput.phi;
            xy.x = cX * lpInput.lam * (coefA + ComFunc.asqrt(1.0 - coefB * lpInput.phi * lpInput.phi, ref err));

            return xy;
        }
    }
}
