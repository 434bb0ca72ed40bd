/*
 * Exposes Bing tile imagery as a layer. Each constructor builds a BingMapsSource, hands it to the
 * base layer, and keeps a typed reference to it, so MapsType and MapsKey read and write straight
 * through to that source.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    public partial class BingMapsLayer : ServiceLayer
    {
        #region Fields

        /// <summary>
        /// Same object as the base Source, cast once at construction so the property wrappers need
        /// no cast of their own.
        /// </summary>
        private BingMapsSource bingMapsSource;

        #endregion

        #region Constructors

        public BingMapsLayer()
            : this(BingMapsType.Road)
        { }

        public BingMapsLayer(BingMapsType mapsType)
            : this(mapsType, string.Empty)
        { }

        public BingMapsLayer(BingMapsType mapsType, string mapsKey)
            : base(new BingMapsSource(mapsType, mapsKey))
        {
            bingMapsSource = (BingMapsSource)Source;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get or set the bing maps type.
        /// </summary>
        public BingMapsType MapsType
        {
            get { return bingMapsSource.MapsType; }
            set { bingMapsSource.MapsType = value; }
        }

        /// <summary>
        /// Get or set the bing maps key.
        /// </summary>
        public string MapsKey
        {
            get { return bingMapsSource.MapsKey; }
            set { bingMapsSource.MapsKey = value; }
        }

        #endregion
    }
}
