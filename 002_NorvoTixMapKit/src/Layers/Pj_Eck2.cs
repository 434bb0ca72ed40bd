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
            workXY = new XY();
            workValue1 = double.MinValue;
            workValue2 = double.MinValue;
            workValue3 = double.MinValue;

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

            // The assignment inside the expression stores an intermediate value in the latitude
            // field, which the next line reads back.
            lp.lam = xyInput.x / (DataConst.FXC_Eck2 * (lp.phi = 2.0 - MyMath.Abs(xyInput.y, ref err) / DataConst.FYC_Eck2));
            // The ratio is rebuilt as (4 - t^2) times DataConst.C13_Eck2, where t is the value
            // saved on the line above.
            lp.phi = (4.0 - lp.phi * lp.phi) * DataConst.C13_Eck2;
            
            // A magnitude of 1 or more is clamped, or rejected with err -20 once it is past
            // DataConst.ONEEPS_Eck2.
            if (MyMath.Abs(lp.phi, ref err) >= 1)
            {
                if (MyMath.Abs(lp.phi, ref err) > DataConst.ONEEPS_Eck2)
                {
                    err = -20;
                    return lp;
                }
                if (lp.phi < 0.0)
                    lp.phi = -DataConst.HALFPI;
                else
                    lp.phi = DataConst.HALFPI;
            }
            else
            {
                lp.phi = MyMath.Asin(lp.phi, ref err);
            }

            // The working value came from Abs of the northing, so the sign of the latitude
            // is restored from the northing here.
            if (xyInput.y < 0.0)
                lp.phi = -lp.phi;

            return lp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY Fwd(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            // This works on Abs of latitude and keeps Sqrt's result in the northing
            // field for the line below; the sign is put back at the end of the method.
            xy.x = DataConst.FXC_Eck2 * lpInput.lam * (xy.y = MyMath.Sqrt(4.0 - 3.0 * MyMath.Sin(MyMath.Abs(lpInput.phi, ref err), ref err), ref err));
            // The northing is FYC_Eck2 times (2 - the kept value), so the fixed offset of 2 is
            // taken off here.
            xy.y = DataConst.FYC_Eck2 * (2.0 - xy.y);

            if (lpInput.phi < 0.0)
                xy.y = -xy.y;


            return xy;
        }


    }
}
