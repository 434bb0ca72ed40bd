namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Define a layer which gets image by the Google Maps service.
    /// </summary>
    public partial class GoogleMapsLayer : ServiceLayer
    {
        #region Fields

        private GoogleMapsSource googleMapsSource;

        #endregion

        #region Constructors

        /// <summary>
        /// Construct a new instance of the class <see cref="GoogleMapsLayer"/>.
        /// </summary>
        public GoogleMapsLayer()
            : this(GoogleMapsType.RoadMap)
        { }

        /// <summary>
        /// Construct a new instance of the class <see cref="GoogleMapsLayer"/> without an api key or client id.
        /// </summary>
        public GoogleMapsLayer(GoogleMapsType mapsType)
            : this(mapsType, null, null)
        { }

        /// <summary>
        /// Construct a new instance of the class <see cref="GoogleMapsLayer"/>.
        /// </summary>
        public GoogleMapsLayer(GoogleMapsType mapsType, string apiKey, string clientId)
            : base(new GoogleMapsSource(mapsType, apiKey, clientId))
        {
            googleMapsSource = (GoogleMapsSource)Source;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get or set the type of a googleMapsSource.
        /// </summary>
        public GoogleMapsType MapsType
        {
            get { return googleMapsSource.MapsType; }
            set { googleMapsSource.MapsType = value; }
        }

        /// <summary>
        /// Get or set the identification of a googleMapsSource which allocated by the provider of googleMaps.
        /// </summary>
        public string ClientId
        {
            get { return googleMapsSource.ClientId; }
            set { googleMapsSource.ClientId = value; }
        }

        /// <summary>
        /// Get or set the private key of a googleMapsSource which allocated by the provider of googleMaps.
        /// </summary>
        public string ApiKey
        {
            get { return googleMapsSource.ApiKey; }
            set { googleMapsSource.ApiKey = value; }
        }

        #endregion
    }
}
