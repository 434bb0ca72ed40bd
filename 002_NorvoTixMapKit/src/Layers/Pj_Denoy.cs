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
            throw new Exception("The method or operation is not implemented.");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override XY Fwd(LP lpInput, PJconsts consts, ref int err)
        {
            XY xy = new XY();

            // The input fields are copied into xy first so that the reassignment of
            // lpInput.lam below does not alter the easting.
            xy.y = lpInput.phi;
            xy.x = lpInput.lam;
            // From here on, the caller's longitude field holds Abs of its original value.
            lpInput.lam = MyMath.Abs(lpInput.lam, ref err);
            // The easting is the input longitude times Cos of a polynomial term, which
            // uses the Abs longitude and powers up to the fifth of latitude.
            xy.x *= MyMath.Cos((DataConst.C0_Denoy + lpInput.lam * (DataConst.C1_Denoy + lpInput.lam * lpInput.lam * DataConst.C3_Denoy)) * (lpInput.phi * (DataConst.D1_Denoy + DataConst.D5_Denoy * lpInput.phi * lpInput.phi * lpInput.phi * lpInput.phi)), ref err);

            return xy;
        }
    }
}
