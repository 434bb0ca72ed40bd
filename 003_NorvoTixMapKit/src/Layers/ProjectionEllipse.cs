namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// One entry of the ellipsoid table: the major axis ("a=…") and the shape parameter
    /// ("rf=…" or "b=…") as PROJ writes them.
    /// </summary>
    class ProjectionEllipse
    {

        #region Internal fields

        internal string major;

        internal string ellipseParameter;

        #endregion

        #region Internal constructors

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="major"></param>
        /// <param name="ell"></param>
        /// <param name="name"></param>
        internal ProjectionEllipse(string id, string major, string ell, string name)
        {
            this.major = major;
            this.ellipseParameter = ell;
        }
        #endregion
    }
}
