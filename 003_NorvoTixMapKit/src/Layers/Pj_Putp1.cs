using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Putnins P1
    /// </summary>
    class Pj_Putp1 : ProjType
    {

        #region Internal fields

        /// <summary>
        /// Fwd and Inv read these fields, which stay double.MinValue until Proj sets them.
        /// </summary>
        internal double C_x;
        internal double C_y;
        internal double A;
        internal double B;

        #endregion

        #region Internal constructors

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="desc"></param>
        internal Pj_Putp1(string id, string desc)
        {
            //set default values
            C_x = double.MinValue;
            C_y = double.MinValue;
            A = double.MinValue;
            B = double.MinValue;
            this.id = id;
            this.desc = desc;
            //set default values
            pjConsts = new PJconsts();
            _InitPJconsts();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Init the <c>PJconsts</c> variable <c>pjConst<c> to deafult values.
        /// </summary>
        private void _InitPJconsts()
        {
            pjConsts.datum_type = DatumType.PJD_UNKNOWN;
        }

        /// <summary>
        /// Defines a set of functions to project from latitude and longitude to cartesian (x,y) coordinates and vice versa by 
        /// accepting a pointer to the Map Projection Equations and the initialized Map Projection Parameters Structure. 
        /// </summary>
        /// <param name="pjConsts">the structure with initialized values for the projection (latitude and longitude) parameters.</param>
        /// <param name="pj_Error">where the error code is stored.</param>
        /// <returns>if detected, returns a coded error that can be cross referenced in the error codes table. This method also sets 
        /// necessary values in the Map Projection Parameters Structure defined in Step 1.</returns>
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            //set new pjConst if the value of pjConst is null.
            if (pjConsts == null)
                pjConsts = new PJconsts();

            // Fixed coefficients: this projection takes no parameters. C_y is exactly half of C_x.
            this.C_x = 1.89490;
            this.C_y = 0.94745;
            this.A = -0.5;
            this.B = 0.30396355092701331;
            // Spherical formulas only, so eccentricity is forced to zero.
            pjConsts.es = 0.0;

            return pjConsts;
        }

        /// <summary>
        /// Calculates the scale factors at a point projected.
        /// </summary>
        internal override void Fact(LP lp, PJconsts pjConsts, Factors fac, ref int pj_Error)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Calculates inverse projection:coordination convertion from specified projection coordinator system to Geographic 
        /// coordinator system.
        /// </summary>
        /// <param name="xy">Cartesian (x,y) coordination that is needed to be converted to position.</param>
        internal override LP Inv(XY xy, PJconsts pjConsts, ref int pj_Error)
        {
            LP lp = new LP();

            // phi must come first, because the divisor for lam depends on it.
            lp.phi = xy.y / C_y;
            // Same width factor as Fwd, so dividing x by it recovers lam.
            lp.lam = xy.x / (C_x * (A + ComFunc.asqrt(1 - (B * lp.phi * lp.phi), ref pj_Error)));

            return lp;
        }

        /// <summary>
        /// Forwards projection: Convert position of latitude and longitude to Cartesian (x,y) coordination
        /// </summary>
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            // y is linear in phi. The width factor is A plus the root; at the equator it is -0.5 +
            // 1 = 0.5, so x = 0.94745 * lam there.
            xy.y = C_y * lp.phi;
            xy.x = C_x * lp.lam * (A + ComFunc.asqrt(1 - (B * lp.phi * lp.phi), ref pj_Error));

            return xy;
        }

        #endregion
    }
}
