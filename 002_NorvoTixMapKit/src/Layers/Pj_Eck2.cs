using System;

namespace NorvoTix.MapKit.Layers
{
    internal class Pj_Eck2 : ProjType
    {
        /// <summary>
        /// These work fields are set to placeholders in the constructor and are not read anywhere
        /// in this class.
        /// </summary>
        internal XY workXY;
        internal double workValue1;
        internal double workValue2;
        internal double workValue3;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Pj_Eck2(string deffv, string libfv)
        {
            workXY = null;
            workValue1 = double.MinValue;
            workValue2 = double.MinValue;
            workValue3 = double.MinValue;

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

            // The assignment inside the expression stores an intermediate value in the latitude
            // field, which the next line reads back.
            lp.sM5OIcHBrIh = xyInput.vqOOoxaM4dC / (DataConst.cv9OwfIvgl6 * (lp.tSaOI77brpd = 2.0 - MyMath.SJ3OISkmtoA(xyInput.JfBOoDP1FYI, ref err) / DataConst.fr0OwWOLfqs));
            // The ratio is rebuilt as (4 - t^2) times DataConst.KqaOwRZ7EwB, where t is the value
            // saved on the line above.
            lp.tSaOI77brpd = (4.0 - lp.tSaOI77brpd * lp.tSaOI77brpd) * DataConst.KqaOwRZ7EwB;
            
            // A magnitude of 1 or more is clamped, or rejected with err -20 once it is past
            // DataConst.aJ3OwoTcCni.
            if (MyMath.SJ3OISkmtoA(lp.tSaOI77brpd, ref err) >= 1)
            {
                if (MyMath.SJ3OISkmtoA(lp.tSaOI77brpd, ref err) > DataConst.aJ3OwoTcCni)
                {
                    err = -20;
                    return lp;
                }
                if (lp.tSaOI77brpd < 0.0)
                    lp.tSaOI77brpd = -DataConst.OgxOjLHGtM3;
                else
                    lp.tSaOI77brpd = DataConst.OgxOjLHGtM3;
            }
            else
            {
                lp.tSaOI77brpd = MyMath.emvOI0I5CDA(lp.tSaOI77brpd, ref err);
            }

            // The working value came from SJ3OISkmtoA of the northing, so the sign of the latitude
            // is restored from the northing here.
            if (xyInput.JfBOoDP1FYI < 0.0)
                lp.tSaOI77brpd = -lp.tSaOI77brpd;

            return lp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY SouXCRTo0KL(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            // This works on SJ3OISkmtoA of latitude and keeps Ln0OINqFYGd's result in the northing
            // field for the line below; the sign is put back at the end of the method.
            xy.vqOOoxaM4dC = DataConst.cv9OwfIvgl6 * lpInput.sM5OIcHBrIh * (xy.JfBOoDP1FYI = MyMath.Ln0OINqFYGd(4.0 - 3.0 * MyMath.uLmOItn895P(MyMath.SJ3OISkmtoA(lpInput.tSaOI77brpd, ref err), ref err), ref err));
            // The northing is fr0OwWOLfqs times (2 - the kept value), so the fixed offset of 2 is
            // taken off here.
            xy.JfBOoDP1FYI = DataConst.fr0OwWOLfqs * (2.0 - xy.JfBOoDP1FYI);

            if (lpInput.tSaOI77brpd < 0.0)
                xy.JfBOoDP1FYI = -xy.JfBOoDP1FYI;


            return xy;
        }


    }
}
