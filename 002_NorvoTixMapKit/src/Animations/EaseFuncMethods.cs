/*
 * Gives shared ease functions; the EaseOutQuad instance is created once in the static constructor,
 * so every read of the property returns that same object.
 */
namespace NorvoTix.MapKit.Animations
{
    /// <summary>
    /// EaseFuncMethods
    /// </summary>
    public static class EaseFuncMethods
    {
        /// <summary>
        /// EaseOutQuad EaseFuncMethod
        /// </summary>
        public static EaseFuncMethod EaseOutQuad => easeOutQuad;

        #region Static Fields

        private static EaseFuncMethod easeOutQuad; 

        #endregion Static Fields

        #region Constructors

        static EaseFuncMethods()
        {
            easeOutQuad = new EaseOutQuadFuncMethod();
        }

        #endregion
    }
}
