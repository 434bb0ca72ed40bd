using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Perspective Conic
    /// </summary>
    class Pj_Pconic : ProjType
    {

        #region Internal fields

        /// <summary>
        /// Fwd and Inv read these fields, which stay double.MinValue until Proj succeeds, so Proj
        /// must run first.
        /// </summary>
        internal double n;
        internal double rho_c;
        internal double rho_0;
        internal double sig;
        internal double c1;
        internal double c2;

        #endregion

        #region Internal constructors

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="desc"></param>
        internal Pj_Pconic( string id, string desc )
        {
            //set default values
            n = double.MinValue;
            rho_c = double.MinValue;
            rho_0 = double.MinValue;
            sig = double.MinValue;
            c1 = double.MinValue;
            c2 = double.MinValue;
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
        /// <param name="pj_Error">where the error code is stored</param>
        /// <returns>if detected, returns a coded error that can be cross referenced in the error codes table. This method also sets 
        /// necessary values in the Map Projection Parameters Structure defined in Step 1.</returns>
        internal override PJconsts Proj(PJconsts pjConsts, ref int pj_Error)
        {
            if (pjConsts == null)
                pjConsts = new PJconsts();

            double[] del = new double[2];

            // phi12 sets sig and del[1], which every step below reads; on failure its code
            // replaces pj_Error and null is returned.
            int err = phi12(pjConsts, del, ref pj_Error);
            if (err != 0)
            {
                pj_Error = err;
                return null;
            }

            // Example: lat_1 = 0.2 and lat_2 = 0.6 rad give sig = 0.4 and del[1] = 0.2, so n = sin
            // 0.4 ≈ 0.389 and c2 = cos 0.2 ≈ 0.980.
            n = MyMath.Sin(sig, ref pj_Error);
            c2 = MyMath.Cos(del[1], ref pj_Error);
            c1 = 1 / MyMath.Tan(sig, ref pj_Error);
            // c2 must be taken before this line, because del[1] stops being the half-difference
            // here.
            del[1] = pjConsts.phi0 - sig; //reuse variable del[1]
            // An origin more than a right angle plus EPS10 away from sig is rejected with -43.
            if ((MyMath.Abs(del[1], ref pj_Error) - DataConst.EPS10) >= DataConst.HALFPI)
            {
                pj_Error = -43;
                return null;
            }
            rho_0 = c2 * (c1 - MyMath.Tan(del[1], ref pj_Error));
            // Only the spherical form is implemented, so eccentricity is forced to zero.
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
            // y becomes its offset from the apex, measured against rho_0.
            xy.y = rho_0 - xy.y;
            double rho = MyMath.Sqrt(xy.x * xy.x + xy.y * xy.y, ref pj_Error);

            // With a negative n the cone opens the other way; flipping the signs keeps Atan2 and
            // rho consistent with the forward formulas.
            if (n < 0.0)
            {
                rho = -rho;
                xy.x = -xy.x;
                xy.y = -xy.y;
            }
            lp.lam = MyMath.Atan2(xy.x, xy.y, ref pj_Error) / n;
            lp.phi = MyMath.Atan(c1 - rho / c2, ref pj_Error) + sig;

            return lp;
        }

        /// <summary>
        /// Forwards projection: Convert position of latitude and longitude to Cartesian (x,y) coordination
        /// </summary>
        internal override XY Fwd(LP lp, PJconsts pjConsts, ref int pj_Error)
        {
            XY xy = new XY();
            double rho;

            rho = c2 * (c1 - MyMath.Tan(lp.phi - sig, ref pj_Error));
            // lp.lam is scaled by n in place here, and the Cos on the next line relies on that.
            xy.x = rho * MyMath.Sin(lp.lam *= n, ref pj_Error);
            xy.y = rho_0 - rho * MyMath.Cos(lp.lam, ref pj_Error);

            return xy;
        }

        /// <summary>
        /// Evaluates the parameters lat_1 and lat_2 
        /// </summary>
        /// <param name="pjConsts">the structure with initialized values for the projection (latitude and longitude) parameters.</param>
        /// <param name="del">evaluated data</param>
        /// <param name="pj_Error">returned error</param>
        /// <returns></returns>
        private int phi12(PJconsts pjConsts, double[] del, ref int pj_Error)
        {
            double p1, p2;
            int err = 0;

            // Both standard parallels must be given; otherwise the result is -41.
            if (ComFunc.GetParam(pjConsts.paras, "tlat_1", ref pj_Error).i == 0 ||
               ComFunc.GetParam(pjConsts.paras, "tlat_2", ref pj_Error).i == 0)
            {
                err = -41;
            }
            else
            {
                p1 = ComFunc.GetParam(pjConsts.paras, "rlat_1", ref pj_Error).f;
                p2 = ComFunc.GetParam(pjConsts.paras, "rlat_2", ref pj_Error).f;
                // Half the difference and the mean of the two parallels, in radians.
                del[1] = 0.5 * (p2 - p1);
                sig = 0.5 * (p2 + p1);

                // Equal parallels give -42. So does a zero mean, which would make n = sin(sig)
                // zero and Inv divide by it.
                if (MyMath.Abs(del[1], ref pj_Error) < DataConst.EPS10 || MyMath.Abs(sig, ref pj_Error) < DataConst.EPS10)
                {
                    err = -42;
                }
                else
                {
                    err = 0;
                }
            }
            return err;
        }
        
        #endregion
    
    }
    /// <summary>
    /// The projection meridians
    /// </summary>
    class ProjectionMeridians
    {

        #region Internal fields

        internal string defn;

        #endregion

        #region Internal constructors

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="defn"></param>
        internal ProjectionMeridians(string id, string defn)
        {
            this.defn = defn;
        }
        #endregion
    }
}
