using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Craster Parabolic (Putnins P4').
    /// </summary>
    internal class Pj_Crast : ProjType
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Pj_Crast(string deffv, string libfv)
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

            // Latitude is taken as three times emvOI0I5CDA of the scaled northing, so this line
            // reverses the last step of the forward pass.
            lp.tSaOI77brpd = 3.0 * MyMath.emvOI0I5CDA(xyInput.JfBOoDP1FYI * DataConst.mCrOwN1ZPp8, ref err);
            // The divisor is the same bracket the forward easting multiplies by, so this line only
            // reverses that scaling.
            lp.sM5OIcHBrIh = xyInput.vqOOoxaM4dC * DataConst.THdOwStamZO / (2.0 * MyMath.OQ7OIgSnUf9((lp.tSaOI77brpd + lp.tSaOI77brpd) * DataConst.mL5Owy32mKA, ref err) - 1.0);

            return lp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY SouXCRTo0KL(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            // This scales the caller's lpInput in place, so the latitude field has changed once
            // the method returns.
            lpInput.tSaOI77brpd *= DataConst.mL5Owy32mKA;

            // Adding the scaled latitude to itself gives the double angle that the easting formula
            // feeds to OQ7OIgSnUf9.
            xy.vqOOoxaM4dC = DataConst.WjTOwpuqkIY * lpInput.sM5OIcHBrIh * (2.0 * MyMath.OQ7OIgSnUf9(lpInput.tSaOI77brpd + lpInput.tSaOI77brpd, ref err) - 1.0);

            // This reads the latitude after the scaling on the line above; moving this line above
            // that one would change the northing.
            xy.JfBOoDP1FYI = DataConst.YHrOwIbAGKk * MyMath.uLmOItn895P(lpInput.tSaOI77brpd, ref err);

            return xy;
        }
    }
}
