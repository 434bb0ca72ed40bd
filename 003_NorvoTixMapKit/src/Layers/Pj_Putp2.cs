using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Putnins P2
    /// </summary>
    class Pj_Putp2 : ProjType
    {

        #region Internal constructors

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="desc"></param>
        internal Pj_Putp2( string id, string desc )
        {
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
            double c;

            // lp.phi holds the auxiliary angle recovered from y until the last line replaces it
            // with latitude.
            lp.phi = ComFunc.aasin(xy.y / DataConst.C_y_Putp2, ref pj_Error);

            // c keeps the cosine of the auxiliary angle so the next line can reuse it; the x
            // factor matches Fwd.
            lp.lam = xy.x / (DataConst.C_x_Putp2 * ((c = MyMath.Cos(lp.phi, ref pj_Error)) - 0.5));
            lp.phi = ComFunc.aasin((lp.phi + MyMath.Sin(lp.phi, ref pj_Error) * (c - 1.0)) / DataConst.C_p_Putp2, ref pj_Error);

            return lp;
        }

        /// <summary>
        /// Forwards projection: Convert position of latitude and longitude to Cartesian (x,y) coordination
        /// </summary>
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double c, s, p, p2, e;

            // p is the target: the loop solves theta + sin(theta) * (cos(theta) - 1) = p for the
            // auxiliary angle theta, held in lp.phi.
            p = DataConst.C_p_Putp2 * MyMath.Sin(lp.phi, ref pj_Error);

            // Polynomial first guess; for phi = 0.5 it gives about 0.309.
            lp.phi *= 0.615709 + (p2 = lp.phi * lp.phi) * (0.00909953 + p2 * 0.0046292);

            int i = DataConst.NITER10;
            for (; i > 0; --i)
            {
                c = MyMath.Cos(lp.phi, ref pj_Error);
                s = MyMath.Sin(lp.phi, ref pj_Error);
                // Newton step: the divisor is the derivative of the left side, 1 + c(c - 1) - s*s.
                lp.phi -=
                    (e = (lp.phi + s * (c - 1.0) - p) / (1.0 + c * (c - 1.0) - s * s));
                if (MyMath.Abs(e, ref pj_Error) < DataConst.EPS10)
                    break;
            }

            // break leaves i above zero, so zero here means NITER10 steps without converging. The
            // angle is then clamped to plus or minus PI_DIV_3 by sign.
            if (i == 0)
            {
                if (lp.phi < 0.0)
                    lp.phi = -DataConst.PI_DIV_3;
                else
                    lp.phi = DataConst.PI_DIV_3;
            }

            xy.x = DataConst.C_x_Putp2 * lp.lam * (MyMath.Cos(lp.phi, ref pj_Error) - 0.5);
            xy.y = DataConst.C_y_Putp2 * MyMath.Sin(lp.phi, ref pj_Error);

            return xy;
        }

        #endregion

    }
}
