/*
 * Converts between longitude/latitude and x/y with a linear scheme. Northing is DataConst.FC_Eck1
 * times latitude. Easting is longitude times that factor times a width term that falls linearly as
 * Abs of latitude grows. Inv divides the northing first and then uses that latitude to rebuild the
 * width term, which it divides out of the easting. Proj only zeroes es, creating a PJconsts when
 * passed null, and Fact throws.
 */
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

            // Latitude comes first because the next line needs it for the width factor. For
            // example, y = 0 gives latitude 0, a width term of 1, and longitude x / FC_Eck1.
            lp.phi = xyInput.y / DataConst.FC_Eck1;
            // The width factor uses Abs of latitude, which makes it the same for both
            // hemispheres; it is the same factor the forward pass multiplies by.
            lp.lam = xyInput.x / (DataConst.FC_Eck1 * (1.0 - DataConst.RP_Eck1 * MyMath.Abs(lp.phi, ref err)));

            return lp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY Fwd(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            // The easting shrinks as the Abs of latitude grows, through the
            // DataConst.RP_Eck1 term.
            xy.x = DataConst.FC_Eck1 * lpInput.lam * (1.0 - DataConst.RP_Eck1 * MyMath.Abs(lpInput.phi, ref err));
            // Northing is linear in latitude, so equal steps in latitude give equal steps in y.
            xy.y = DataConst.FC_Eck1 * lpInput.phi;

            return xy;
        }
    }
}
