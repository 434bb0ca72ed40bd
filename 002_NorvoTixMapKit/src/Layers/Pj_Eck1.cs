using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Eckert I
    /// </summary>
    internal class Pj_Eck1 : ProjType
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Pj_Eck1(string deffv, string libfv)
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

            // Northing is linear in latitude, so latitude is recovered from it by a single
            // division.
            lp.tSaOI77brpd = xyInput.JfBOoDP1FYI / DataConst.rbYOwCt9Wj8;
            // The width factor uses SJ3OISkmtoA of latitude, which makes it the same for both
            // hemispheres; it is the same factor the forward pass multiplies by.
            lp.sM5OIcHBrIh = xyInput.vqOOoxaM4dC / (DataConst.rbYOwCt9Wj8 * (1.0 - DataConst.qloOwGxRf2b * MyMath.SJ3OISkmtoA(lp.tSaOI77brpd, ref err)));

            return lp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY SouXCRTo0KL(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            // The easting shrinks as the SJ3OISkmtoA of latitude grows, through the
            // DataConst.qloOwGxRf2b term.
            xy.vqOOoxaM4dC = DataConst.rbYOwCt9Wj8 * lpInput.sM5OIcHBrIh * (1.0 - DataConst.qloOwGxRf2b * MyMath.SJ3OISkmtoA(lpInput.tSaOI77brpd, ref err));
            xy.JfBOoDP1FYI = DataConst.rbYOwCt9Wj8 * lpInput.tSaOI77brpd;

            return xy;
        }
    }
}
