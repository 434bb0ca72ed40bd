using System;
using System.Diagnostics.CodeAnalysis;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Layers {
	/// <summary>
	/// Represents a raster geo-image base map layer.
	/// </summary>
	public class GeoImageLayer : RasterLayer, IDisposable {
		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageLayer" /> class. 
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageLayer() {
			// Every constructor creates its own GeoImageSource. This layer treats that source as
			// its own and disposes it in Dispose.
			Source = new GeoImageSource();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageLayer" /> class. 
		/// </summary>
		/// <param name="nativeImage">The native image. Image is UIImage in iOS, Android.Graphics.Bitmap in Android,
		/// System.Drawing.Image or System.Windows.Media.Imaging.BitmapSource else.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageLayer(object nativeImage) {
			Source = new GeoImageSource(nativeImage);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageLayer" /> class. 
		/// </summary>
		/// <param name="nativeImage">The native image. Image is UIImage in iOS, Android.Graphics.Bitmap in Android,
		/// System.Drawing.Image or System.Windows.Media.Imaging.BitmapSource else.</param>
		/// <param name="worldFile">Information about placement and scale of the image.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageLayer(object nativeImage, WorldFile worldFile) {
			Source = new GeoImageSource(nativeImage, worldFile);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageLayer" /> class. 
		/// </summary>
		/// <param name="nativeImage">The native image. Image is UIImage in iOS, Android.Graphics.Bitmap in Android,
		/// System.Drawing.Image or System.Windows.Media.Imaging.BitmapSource else.</param>
		/// <param name="worldFilePath">The world file pah.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageLayer(object nativeImage, string worldFilePath) {
			Source = new GeoImageSource(nativeImage, worldFilePath);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageLayer" /> class. 
		/// </summary>
		/// <param name="imageFilePath">The image file path.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageLayer(string imageFilePath) {
			Source = new GeoImageSource(imageFilePath);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageLayer" /> class. 
		/// </summary>
		/// <param name="imageFilePath">The image file path.</param>
		/// <param name="worldFile">Information about placement and scale of the image.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageLayer(string imageFilePath, WorldFile worldFile) {
			Source = new GeoImageSource(imageFilePath, worldFile);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageLayer" /> class. 
		/// </summary>
		/// <param name="imageFilePath">The image file path.</param>
		/// <param name="worldFilePath">The world file pah.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageLayer(string imageFilePath, string worldFilePath) {
			Source = new GeoImageSource(imageFilePath, worldFilePath);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageLayer" /> class. 
		/// </summary>
		/// <param name="image">The geo-image.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageLayer(GeoImage image) {
			Source = new GeoImageSource(image);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageLayer" /> class. 
		/// </summary>
		/// <param name="image">The geo-image.</param>
		/// <param name="worldFilePath">The world file pah.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageLayer(GeoImage image, string worldFilePath) {
			Source = new GeoImageSource(image, worldFilePath);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImageLayer" /> class.
		/// </summary>
		/// <param name="image">The geo-image.</param>
		/// <param name="worldFile">Information about placement and scale of the image.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public GeoImageLayer(GeoImage image, WorldFile worldFile) {
			Source = new GeoImageSource(image, worldFile);
		}

		/// <summary>
		/// Gets the full map bound.
		/// </summary>
		/// <returns>The geo bound.</returns>
		public override GeoBound GetBound() {
			// The bound comes from the source. It is computed from the world file when one is set,
			// and is otherwise the image's own Bound, which may be null.
			return Source.GetBound();
		}

		#region IDisposable interface

		/// <summary>
		/// Releases all resources used by this <see cref="GeoImageLayer" />.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Base object does not contains dispose method.")]
		public void Dispose() {
			Dispose(true);
			// Resources are already released at this point, so the finalizer is suppressed and
			// Dispose(false) does not run later.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "False alarm.")]
		protected virtual void Dispose(bool disposing) {
			// Only an explicit Dispose releases the source. On the finalizer path the source is a
			// managed object that may already have been finalized, so it is left alone.
			if (disposing) {
				// Source can be reassigned, so it may not be a GeoImageSource here. Any other
				// source type, or null, is skipped and not disposed by this layer.
				var source = Source as GeoImageSource;
				if (source != null) {
					source.Dispose();
				}
			}
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="GeoImageLayer" /> is reclaimed by garbage collection.
		/// </summary>
		~GeoImageLayer() {
			// Passes false so that no managed object is touched during finalization.
			Dispose(false);
		}

		#endregion
	}
}
