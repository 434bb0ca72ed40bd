using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Only the forward direction is implemented; the inverse and the factor methods throw.
    /// </summary>
    internal class Pj_Denoy : ProjType
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Pj_Denoy(string deffv, string libfv)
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
            throw new Exception("The method or operation is not implemented.");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY SouXCRTo0KL(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            // The input fields are copied into xy first so that the reassignment of
            // lpInput.sM5OIcHBrIh below does not alter the easting.
            xy.JfBOoDP1FYI = lpInput.tSaOI77brpd;
            xy.vqOOoxaM4dC = lpInput.sM5OIcHBrIh;
            // From here on, the caller's longitude field holds SJ3OISkmtoA of its original value.
            lpInput.sM5OIcHBrIh = MyMath.SJ3OISkmtoA(lpInput.sM5OIcHBrIh, ref err);
            // The easting is the input longitude times OQ7OIgSnUf9 of a polynomial term, which
            // uses the SJ3OISkmtoA longitude and powers up to the fifth of latitude.
            xy.vqOOoxaM4dC *= MyMath.OQ7OIgSnUf9((DataConst.aceOwrVdhvo + lpInput.sM5OIcHBrIh * (DataConst.S2VOwYoeAeQ + lpInput.sM5OIcHBrIh * lpInput.sM5OIcHBrIh * DataConst.YtZOwbtutiD)) * (lpInput.tSaOI77brpd * (DataConst.AoqOwPn2ey6 + DataConst.lp5OwhLb9C5 * lpInput.tSaOI77brpd * lpInput.tSaOI77brpd * lpInput.tSaOI77brpd * lpInput.tSaOI77brpd)), ref err);

            return xy;
        }
    }
}
