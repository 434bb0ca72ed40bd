using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Putnins P3'
    /// </summary>
    class Pj_Putp3p : ProjType
    {

        #region Internal fields

        /// <summary>
        /// Fwd and Inv read A, which stays double.MinValue until Proj sets it.
        /// </summary>
        internal double A;

        #endregion

        #region Internal constructors

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="desc"></param>
        internal Pj_Putp3p( string id, string desc )
        {
            //set default values
            A = double.MinValue;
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

            // Spherical formulas only, so eccentricity is forced to zero.
            pjConsts.es = 0.0;
            // Twice DataConst.RPISQ, half the value Putnins P3 uses with otherwise identical
            // formulas.
            A = 2 * DataConst.RPISQ;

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

            // phi must come first, because the divisor for lam depends on it. Where A * phi * phi
            // equals 1 the divisor is zero and lam cannot be recovered.
            lp.phi = xy.y / DataConst.C;
            lp.lam = xy.x / (DataConst.C * (1 - A * lp.phi * lp.phi));

            return lp;
        }

        /// <summary>
        /// Forwards projection: Convert position of latitude and longitude to Cartesian (x,y) coordination
        /// </summary>
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();

            // Width shrinks with phi squared, more slowly than in P3. At phi = 0 the factor is 1,
            // so x = C * lam and y = 0.
            xy.x = DataConst.C * lp.lam * (1 - A * lp.phi * lp.phi);
            xy.y = DataConst.C * lp.phi;

            return xy;
        }

        #endregion

    }
}
