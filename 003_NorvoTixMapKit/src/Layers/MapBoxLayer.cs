
namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Online tile layer whose style, format and token are passed straight through to its source.
	/// </summary>
	public class MapBoxLayer : ServiceLayer
	{
		private MapBoxSource source;

		public MapBoxLayer(string accessToken)
			: base(new MapBoxSource(accessToken))
		{
			source = (MapBoxSource)Source;
		}

		/// <summary>
		/// Gets or sets the access token.
		/// </summary>
		/// <value>The access token.</value>
		public string AccessToken
		{
			// Reads the token from the source, so it needs a source set first.
			get { return source.AccessToken; }
			set { source.AccessToken = value; }
		}

		/// <summary>
		/// Gets or sets the map style.
		/// </summary>
		/// <value>The map style.</value>
		public MapBoxStyle MapStyle
		{
			get { return source.MapStyle; }
			// Setting the style through the source also clears its cached images.
			set { source.MapStyle = value; }
		}

		/// <summary>
		/// Gets or sets the image format.
		/// </summary>
		/// <value>The image format.</value>
		public MapBoxImageFormat ImageFormat
		{
			get { return source.ImageFormat; }
			set { source.ImageFormat = value; }
		}
	}
}
