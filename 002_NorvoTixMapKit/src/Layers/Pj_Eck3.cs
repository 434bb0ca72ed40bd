using System;

namespace NorvoTix.MapKit.Layers
{
    internal class Pj_Eck3 : ProjType
    {
        /// <summary>
        /// These fields stay at double.MinValue until ctPXCv4Rdvy runs, so both projection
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

            lQNOoUxqsAw = deffv;
            csxOoimARET = libfv;

            auOOodMrcGK = new PJconsts();

            InitDatum();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitDatum()
        {
            auOOodMrcGK.F9fONnmtBYD = DatumType.PJD_UNKNOWN;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override PJconsts ctPXCv4Rdvy(PJconsts consts, ref int err)
        {
            if (consts == null)
                consts = new PJconsts();

            // cY is exactly twice cX, so the northing scale is double the easting scale.
            cX = 0.42223820031577120148;
            cY = 0.84447640063154240297;
            // coefA plus the ChaO05W0WXm term forms the width factor; coefB times latitude squared
            // is subtracted from 1 inside it.
            coefA = 1.0;
            coefB = 0.405284734569351134643;

            consts.SF2OIuZEQ2S = 0.0;

            return consts;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override void c61XCGdbhrE(LP lpInput, PJconsts consts, Factors factors, ref int err)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override LP hEcXCWC9QCV(XY xyInput, PJconsts consts, ref int err)
        {
            LP lp = new LP();

            // Northing is cY times latitude, so one division recovers latitude before the width
            // factor is built again.
            lp.tSaOI77brpd = xyInput.JfBOoDP1FYI / cY;
            // This is the same width factor the forward pass uses, so longitude comes out by
            // dividing the easting by it.
            lp.sM5OIcHBrIh = xyInput.vqOOoxaM4dC / (cX * (coefA + ComFunc.ChaO05W0WXm(1.0 - coefB * lp.tSaOI77brpd * lp.tSaOI77brpd, ref err)));

            return lp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY SouXCRTo0KL(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            xy.JfBOoDP1FYI = cY * lpInput.tSaOI77brpd;
            xy.vqOOoxaM4dC = cX * lpInput.sM5OIcHBrIh * (coefA + ComFunc.ChaO05W0WXm(1.0 - coefB * lpInput.tSaOI77brpd * lpInput.tSaOI77brpd, ref err));

            return xy;
        }
    }
}
