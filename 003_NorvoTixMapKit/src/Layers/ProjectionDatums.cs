namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// One entry of the datum table: its PROJ definition (towgs84 or nadgrids) and ellipsoid id.
    /// </summary>
    class ProjectionDatums
    {

        #region Internal fields

        internal string definition;

        internal string ellipseId;

        #endregion

        #region Internal constructors

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="defn"></param>
        /// <param name="ellipseId"></param>
        internal ProjectionDatums(string id, string defn, string ellipseId)
        {
            this.definition = defn;
            this.ellipseId = ellipseId;
        }
        #endregion
    }
}
