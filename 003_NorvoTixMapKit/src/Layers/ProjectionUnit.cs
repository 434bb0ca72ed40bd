namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// One entry of the unit table: metres per unit, as a number or a ratio such as "1200/3937".
    /// </summary>
    class ProjectionUnit
    {

        #region Internal fields

        internal string toMeterValue;

        #endregion

        #region Internal constructors

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="toMeter"></param>
        /// <param name="name"></param>
        internal ProjectionUnit(string id, string toMeter, string name)
        {
            this.toMeterValue = toMeter;
        }
        #endregion
    }
}
