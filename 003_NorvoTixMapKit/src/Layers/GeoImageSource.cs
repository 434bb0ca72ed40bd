using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers {
	/// <summary>
	/// Represents a raster geo-image data source.
	/// </summary>
	public partial class GeoImageSource : RasterSource, IDisposable {
		/// <summary>
		/// world file.
		/// </summary>
		private WorldFile worldFile;

		/// <summary>
		/// The source image.
		/// </summary>
		private GeoImage sourceImage;

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageSource" /> class.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageSource()
			: this((object)null) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageSource" /> class.
		/// </summary>
		/// <param name="nativeImage">The native image. Image is UIImage in iOS, Android.Graphics.Bitmap in Android,
		/// System.Drawing.Image or System.Windows.Media.Imaging.BitmapSource else.</param>
		public GeoImageSource(object nativeImage)
			: this(nativeImage, (WorldFile)null) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageSource" /> class.
		/// </summary>
		/// <param name="nativeImage">The native image, a System.Drawing.Bitmap here.</param>
		/// <param name="worldFile">Information about placement and scale of the image.</param>
		public GeoImageSource(object nativeImage, WorldFile worldFile)
			: this(nativeImage == null ? null : new GeoImage(nativeImage), worldFile) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageSource" /> class.
		/// </summary>
		/// <param name="nativeImage">The native image, a System.Drawing.Bitmap here.</param>
		/// <param name="worldFilePath">The world file path.</param>
		public GeoImageSource(object nativeImage, string worldFilePath)
			: this(nativeImage, CreateWorldFileFromFile(worldFilePath)) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageSource" /> class with the world file
		/// beside the image (.pgw for .png, .jgw for .jpg, .tfw for .tif).
		/// </summary>
		/// <param name="imageFilePath">The image file path.</param>
		public GeoImageSource(string imageFilePath)
			: this(imageFilePath, GetWorldFilePath(imageFilePath)) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageSource" /> class.
		/// </summary>
		/// <param name="imageFilePath">The image file path.</param>
		/// <param name="worldFile">Information about placement and scale of the image.</param>
		public GeoImageSource(string imageFilePath, WorldFile worldFile)
			: this(CreateImageFromFile(imageFilePath), worldFile) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageSource" /> class.
		/// </summary>
		/// <param name="imageFilePath">The image file path.</param>
		/// <param name="worldFilePath">The world file path.</param>
		public GeoImageSource(string imageFilePath, string worldFilePath)
			: this(CreateImageFromFile(imageFilePath), worldFilePath) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageSource" /> class.
		/// </summary>
		/// <param name="image">The geo-image.</param>
		/// <param name="worldFilePath">The world file path.</param>
		public GeoImageSource(GeoImage image, string worldFilePath)
			: this(image, CreateWorldFileFromFile(worldFilePath)) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageSource" /> class.
		/// </summary>
		/// <param name="image">The geo-image.</param>
		public GeoImageSource(GeoImage image)
			: this(image, (WorldFile)null) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageSource" /> class.
		/// </summary>
		/// <param name="image">The geo-image.</param>
		/// <param name="worldFile">Information about placement and scale of the image.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageSource(GeoImage image, WorldFile worldFile)
			: base() {
			sourceImage = image;
			this.worldFile = worldFile;

			// A world file requires a non-null image, because the image's pixel size is read to
			// scale it.
			if (worldFile != null) {
				var imageSize = sourceImage.GetSize();
				// The world file overrides any bound the image already carried.
				sourceImage.Bound = worldFile.GetBound(imageSize.Width, imageSize.Height);
			}
		}

		/// <summary>
		/// Gets or sets the source image.
		/// </summary>
		/// <value>The image.</value>
		public GeoImage Image {
			get { return sourceImage; }
			set { sourceImage = value; }
		}

		/// <summary>
		/// Gets or sets information about placement and scale of the image.
		/// </summary>
		/// <value>The world file.</value>
		public WorldFile WorldFile {
			get { return worldFile; }
			set { worldFile = value; }
		}

		/// <summary>
		/// Open source connection.
		/// </summary>
		protected override void OpenCore() {
			base.OpenCore();
			// Recomputes the bound on open, so a world file set through the property after
			// construction still takes effect before drawing.
			sourceImage.Bound = GetBoundCore();
		}

		/// <summary>
		/// Gets the full map bound.
		/// </summary>
		/// <returns>Map bound.</returns>
		protected override GeoBound GetBoundCore() {
			var bound = sourceImage.Bound;

			// When a world file is set, it always wins over the image's stored bound. Without one,
			// the stored bound is returned unchanged, possibly null.
			if (worldFile != null) {
				var imageSize = sourceImage.GetSize();
				bound = worldFile.GetBound(imageSize.Width, imageSize.Height);
			}

			return bound;
		}

		/// <summary>
		/// Returns a snapshot of image for the drawing bound with the required size.
		/// </summary>
		/// <param name="drawingBound">The drawing bound.</param>
		/// <param name="imageWidth">The output image width.</param>
		/// <param name="imageHeight">The output image height.</param>
		/// <param name="cancellationTokenSource">A task cancelling notification.</param>
		/// <returns>The snapshot image for the drawing bound.</returns>
		public override GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource) {
			// The bound is filled lazily in case the source was never opened. It is only filled
			// when null, so a later world-file change does not reach an image that already has a
			// bound.
			if (sourceImage.Bound == null) {
				sourceImage.Bound = GetBound();
			}

			return sourceImage.ClipTo(drawingBound, imageWidth, imageHeight);
		}

		/// <summary>
		/// Gets the world file path.
		/// </summary>
		/// <param name="imageFilePath">The image file path.</param>
		/// <returns>The world file path.</returns>
		[SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		private static string GetWorldFilePath(string imageFilePath) {
			var extension = Path.GetExtension(imageFilePath);

			if (!string.IsNullOrEmpty(extension)) {
				var worldFileExtension = GetWorldFileExtension(extension);

				if (!string.IsNullOrEmpty(worldFileExtension)) {
					return Path.ChangeExtension(imageFilePath, worldFileExtension);
				}

				// Callers get an empty string, never null, when no world file name can be derived.
				return string.Empty;
			}

			return string.Empty;
		}

		/// <summary>
		/// Gets the world file extension.
		/// </summary>
		/// <param name="imageExtension">The image extension.</param>
		/// <returns>The world file extension.</returns>
		private static string GetWorldFileExtension(string imageExtension) {
			// Path.GetExtension includes the dot, and spaces are trimmed too. An extension of one
			// character, such as "x.j", yields an empty string.
			var coreExtension = imageExtension.Trim(new char[] { '.', ' ' });

			if (coreExtension.Length >= 2) {
				// The world file extension is the first and last letters plus "w", with case kept
				// as is. For example, ".tif" gives ".tfw", ".jpg" gives ".jgw", and ".TIF" gives
				// ".TFw".
				return "." + coreExtension[0] + coreExtension[coreExtension.Length - 1] + "w";
			}

			return string.Empty;
		}

		/// <summary>
		/// Creates a geo-image from the specified file.
		/// </summary>
		/// <param name="imageFilePath">The image file path.</param>
		/// <returns>The geo-image.</returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "0", Justification = "False alarm.")]
		[SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		private static GeoImage CreateImageFromFile(string imageFilePath) {
			// A missing file yields null instead of an exception.
			if (!File.Exists(imageFilePath)) {
				return null;
			}

			return new GeoImage(imageFilePath);
		}

		/// <summary>
		/// Reads a world file; a missing file gives no world file, so the image keeps its own bound.
		/// </summary>
		/// <param name="worldFilePath">The world file path.</param>
		/// <returns>The world file, or null.</returns>
		private static WorldFile CreateWorldFileFromFile(string worldFilePath) {
			return File.Exists(worldFilePath) ? new WorldFile(worldFilePath) : null;
		}

		#region IDisposable interface

		/// <summary>
		/// Releases all resources used by this <see cref="GeoImageSource" />.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Base object does not contains dispose method.")]
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "False alarm.")]
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				// Only the image currently assigned is disposed. An image replaced earlier through
				// the setter is not released here.
				if (Image != null) {
					Image.Dispose();
				}
			}
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="GeoImageSource" /> is reclaimed by garbage collection.
		/// </summary>
		~GeoImageSource() {
			Dispose(false);
		}

		#endregion

		#region IStorable interface

		/// <summary>
		/// Loads state of the object from XML element.
		/// </summary>
		/// <param name="state">The source XML element that represents state of the object.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "0", Justification = "False alarm.")]
		public override void LoadFromXml(XElement state) {
			base.LoadFromXml(state);

			// Missing elements set the image and world file to null. The bound is not recomputed
			// here; that happens on open or on the first draw.
			Image = StorageHelper.ReadStorable<GeoImage>(state, "Image", null);
			WorldFile = StorageHelper.ReadStorable<WorldFile>(state, "WorldFile", null);
		}

		/// <summary>
		/// Saves the state of the object to XML element.
		/// </summary>
		/// <returns>XML element that represents state of the object.</returns>
		public override XElement SaveAsXml() {
			var state = base.SaveAsXml();

			// These element names must match the ones read in LoadFromXml.
			StorageHelper.AppendStorable(state, "Image", Image);
			StorageHelper.AppendStorable(state, "WorldFile", WorldFile);

			return state;
		}

		#endregion
	}
}
