using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Collignon.
    /// </summary>
    internal class Pj_Collg : ProjType
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Pj_Collg(string deffv, string libfv)
        {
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

            // Inverse starts by turning the northing back into a ratio: a northing of zero gives
            // -1 here, the value reached at the bottom of the map.
            lp.tSaOI77brpd = (xyInput.JfBOoDP1FYI / DataConst.o0POwlRfe4P) - 1.0;

            double t;
            t = 1.0 - lp.tSaOI77brpd * lp.tSaOI77brpd;
            lp.tSaOI77brpd = t;

            // Only a squared value below 1 in magnitude goes to emvOI0I5CDA; anything larger is
            // handled by the clamp branch below.
            if (MyMath.SJ3OISkmtoA(t, ref err) < 1)
            {
                lp.tSaOI77brpd = MyMath.emvOI0I5CDA(lp.tSaOI77brpd, ref err);
            }
            else
            {
                // A value past DataConst.xygOwaid06h is treated as off the map, so the method sets
                // err to -20 and hands back the partly filled lp.
                if (MyMath.SJ3OISkmtoA(lp.tSaOI77brpd, ref err) > DataConst.xygOwaid06h)
                {
                    err = -20;
                    return lp;
                }

                // Within the tolerance the latitude is pinned to plus or minus
                // DataConst.OgxOjLHGtM3, and the sign of the out-of-range value is kept.
                if (lp.tSaOI77brpd < 0.0)
                    lp.tSaOI77brpd = -DataConst.OgxOjLHGtM3;
                else
                    lp.tSaOI77brpd = DataConst.OgxOjLHGtM3;
            }

            t = 1.0 - MyMath.uLmOItn895P(lp.tSaOI77brpd, ref err);
            // When t is zero or below, the easting cannot be divided back out, so longitude is set
            // to 0 rather than dividing by zero.
            if (t <= 0.0)
                lp.sM5OIcHBrIh = 0;
            else
                lp.sM5OIcHBrIh = xyInput.vqOOoxaM4dC / (DataConst.gTbOwwbVEjB * MyMath.Ln0OINqFYGd(t, ref err));

            return lp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY SouXCRTo0KL(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            // The forward pass shares its first step with the inverse, and a non-positive result
            // is clamped to 0 before Ln0OINqFYGd is applied.
            xy.JfBOoDP1FYI = 1.0 - MyMath.uLmOItn895P(lpInput.tSaOI77brpd, ref err);
            if (xy.JfBOoDP1FYI <= 0.0)
                xy.JfBOoDP1FYI = 0.0;
            else
                xy.JfBOoDP1FYI = MyMath.Ln0OINqFYGd(xy.JfBOoDP1FYI, ref err);

            xy.vqOOoxaM4dC = DataConst.gTbOwwbVEjB * lpInput.sM5OIcHBrIh * xy.JfBOoDP1FYI;
            // The northing is worked out last because the easting on the line above still needs
            // the intermediate value held in this field.
            xy.JfBOoDP1FYI = DataConst.o0POwlRfe4P * (1.0 - xy.JfBOoDP1FYI);

            return xy;
        }
    }
}
