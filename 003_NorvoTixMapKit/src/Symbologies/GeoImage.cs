using CoreGraphics;
using Foundation;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UIKit;

namespace NorvoTix.MapKit.Symbologies {
    /// <summary>
    /// Bitmap drawing utilitis for iOS
    /// </summary>
    public class GeoImage : IStorable, IDisposable {
        private static readonly string filePathKey = "FilePath";

        private UIImage nativeImage;

        private Dictionary<string, string> customData;

        private Exception error;

        private GeoBound bound;

        /// <summary>
        /// Gets or sets an exception that this object contains.
        /// </summary>
        public Exception Error {
            get {
                return error;
            }
            set {
                error = value;
            }
        }

        /// <summary>
        /// Gets or sets an object of native image class.
        /// </summary>
        public object NativeImage {
            get {
                return nativeImage;
            }
            set {
                nativeImage = value as UIImage;
            }
        }

        /// <summary>
        /// Gets or sets an absolute path of the image. The file will not be copied.
        /// </summary>
        public string FilePath {
            get {
                if(!customData.ContainsKey(filePathKey)) {
                    return string.Empty;
                }
                return customData[filePathKey];
            }
            set {
                // Setting the same path again returns before touching the file system, so the
                // loaded image is kept.
                if(customData.ContainsKey(filePathKey) &&
                   customData[filePathKey] == value) {
                    return;
                }
                // The path is recorded even when the file does not exist; in that case the
                // previous image stays loaded and no longer matches FilePath.
                customData[filePathKey] = value;
                if(!File.Exists(value)) {
                    return;
                }
                // The old image is released before being replaced by the file's contents.
                nativeImage?.Dispose();
                nativeImage = UIImage.FromFile(value);
            }
        }

        /// <summary>
        /// Gets custom data dictionary. This can be used to save loaded image additional data.
        /// </summary>
        public Dictionary<string, string> CustomData {
            get {
                return customData;
            }
        }

        /// <summary>
        /// Gets or sets a geo-spatial bounds of the image.
        /// </summary>
        public GeoBound Bound {
            get {
                return bound;
            }
            set {
                bound = value;
            }
        }

        /// <summary>
        /// Constructs an instance of <see cref="GeoImage"/> class.
        /// </summary>
        public GeoImage()
            : this(1, 1) {
        }

        /// <summary>
        /// Constructs an instance of <see cref="GeoImage"/> class using given native image object.
        /// </summary>
        /// <param name="nativeImage">Native image object.</param>
        public GeoImage(object nativeImage) {
            // Custom data keys are case-insensitive, so "filepath" and "FilePath" refer to the
            // same entry.
            customData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A direct cast throws if the object is not a UIImage, unlike the NativeImage setter,
            // which stores null instead.
            this.nativeImage = (UIImage)nativeImage;
        }

        /// <summary>
        /// Constructs an instance of <see cref="GeoImage"/> class using given image file.
        /// </summary>
        /// <param name="filePath">Path of the image file.</param>
        public GeoImage(string filePath) {
            customData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            customData[filePathKey] = filePath;
            // The path is stored in custom data even if loading the file fails and leaves the
            // image null.
            nativeImage = UIImage.FromFile(filePath);
        }

        /// <summary>
        /// Constructs an instance of <see cref="GeoImage"/> class using given stream.
        /// </summary>
        /// <param name="stream">Stream that holds the image data.</param>
        public GeoImage(Stream stream) {
            customData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Rewinding lets a stream that was just written, such as the one Clone fills, be read
            // from the start; a non-seekable stream is read from its current position.
            if (stream.CanSeek) {
                stream.Seek(0, SeekOrigin.Begin);
            }
            nativeImage = UIImage.LoadFromData(NSData.FromStream(stream));
        }

        /// <summary>
        /// Constructs an instance of <see cref="GeoImage"/> class with a transparent empty image of given width and height.
        /// </summary>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        public GeoImage(double width, double height) {
            customData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Four bytes per pixel (RGBA, 8 bits each), so a row is width * 4 bytes; a null data
            // pointer lets CoreGraphics allocate the buffer, which starts transparent.
            using(var bitmap = new CGBitmapContext(IntPtr.Zero, (int)width, (int)height, 8, (int)width * 4,
                            CGColorSpace.CreateDeviceRGB(), CGImageAlphaInfo.PremultipliedLast)) {
                nativeImage = new UIImage(bitmap.ToImage());
            }
        }

        /// <summary>
        /// Clones current image instance and returns deep copied one.
        /// </summary>
        /// <returns>Deep-copied image.</returns>
        public GeoImage Clone() {
            // Deep copy works by encoding to PNG and decoding again, so the copy holds new pixel
            // data, not a shared UIImage.
            Stream stream = new MemoryStream();
            Save(stream);
            var image = new GeoImage(stream);
            image.Bound = Bound;
            // Custom data is copied last, so a FilePath entry is copied as a value and does not
            // reload the file.
            customData.ForEach(item => image.CustomData[item.Key] = item.Value);
            return image;
        }

        /// <summary>
        /// Gets the pixel size of the image.
        /// </summary>
        /// <returns>Size of the image.</returns>
        public GeoSize GetSize() {
            return new GeoSize(nativeImage.CGImage.Width, nativeImage.CGImage.Height);
        }

        /// <summary>
        /// Saves image to file of given path.
        /// </summary>
        /// <param name="filePath">File path to save.</param>
        public void Save(string filePath) {
            Save(filePath, GeoImageFormat.Png);
        }

        /// <summary>
        /// Saves image to file of given format or path.
        /// </summary>
        /// <param name="filePath">File path to save.</param>
        /// <param name="imageFormat">Output format of image.</param>
        public void Save(string filePath, GeoImageFormat imageFormat) {
            using(var fileStream = File.Create(filePath)) {
                Save(fileStream, imageFormat);
                // Closing inside the using block is redundant but harmless; disposal closes the
                // file anyway.
                fileStream.Close();
            }
        }

        /// <summary>
        /// Saves image to stream.
        /// </summary>
        /// <param name="stream">Stream to save.</param>
        public void Save(Stream stream) {
            Save(stream, GeoImageFormat.Png);
        }

        /// <summary>
        /// Saves image to stream of given image format.
        /// </summary>
        /// <param name="stream">Stream to save.</param>
        /// <param name="imageFormat">Output format of image.</param>
        public void Save(Stream stream, GeoImageFormat imageFormat) {
            NSData imageData = null;
            switch (imageFormat) {
                case GeoImageFormat.Jpeg:
                    imageData = nativeImage?.AsJPEG();
                    break;
                default:
                    imageData = nativeImage?.AsPNG();
                    break;
            }
            // With no image, or when encoding fails, nothing is written to the stream and no error
            // is raised.
            if (imageData != null)
                imageData.AsStream().CopyTo(stream);
        }

        /// <summary>
        /// Destructs an instance of <see cref="GeoImage"/> class.
        /// </summary>
        ~GeoImage() {
            // The finalizer releases nothing itself, because the UIImage may already have been
            // finalized by this point.
            Dispose(false);
        }

        /// <summary>
        /// Disposes all the graphics.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the unmanaged graphics.
        /// </summary>
        /// <param name="disposing">True for managed resource or false.</param>
        protected virtual void Dispose(bool disposing) {
            // Only an explicit Dispose releases the native image.
            if (disposing) {
                nativeImage?.Dispose();
            }
        }

        /// <summary>
        /// Clips image according to the given bounds.
        /// </summary>
        /// <param name="targetWorldBound">Geo-referenced bounds to set as each side of the target region.</param>
        /// <param name="screenWidth">Width of canvas of the view.</param>
        /// <param name="screenHeight">Height of canvas of the view.</param>
        /// <returns>Clipped image.</returns>
        public GeoImage ClipTo(GeoBound targetWorldBound, float screenWidth, float screenHeight) {
            // A world-space clip needs Bound to map world units to pixels.
            if (Bound == null)
                throw new Exception("Please set \"Bound\" property before.");
            var size = GetSize();
            // World units per pixel along each axis; the X and Y values differ when the bound's
            // aspect ratio does not match the picture's pixel aspect.
            double resolutionX = Bound.Width / size.Width;
            double resolutionY = Bound.Height / size.Height;
            // Pixel row 0 is the top of the image while world Y grows upward, so the row offset is
            // measured down from Bound.MaxY rather than up from MinY. Example: Bound 0..100 by
            // 0..50 on a 200x100 image gives 0.5 units per pixel; a target with MaxY 40 starts at
            // row (50-40)/0.5 = 20.
            float startX = (float)((targetWorldBound.MinX - Bound.MinX) / resolutionX);
            float startY = (float)((Bound.MaxY - targetWorldBound.MaxY) / resolutionY);
            // End edges are start plus target extent in pixels, so a target wider than Bound
            // yields a source rectangle running past the image edges.
            float endX = startX + (float)(targetWorldBound.Width / resolutionX);
            float endY = startY + (float)(targetWorldBound.Height / resolutionY);
            var image = ClipTo(new ScreenBoundF(startX, startY, endX, endY), screenWidth, screenHeight);
            // The clipped picture is stamped with the requested world bound even when that bound
            // reaches beyond this image's own Bound.
            image.Bound = targetWorldBound;
            return image;
        }

        /// <summary>
        /// Clips image according to the given relative bounds.
        /// </summary>
        /// <param name="targetScreenBound">Relative bounds to set as each side of the target region.</param>
        /// <param name="screenWidth">Width of canvas of the view.</param>
        /// <param name="screenHeight">Height of canvas of the view.</param>
        /// <returns>Clipped image.</returns>
        public GeoImage ClipTo(ScreenBoundF targetScreenBound, float screenWidth, float screenHeight) {
            // Fractional screen sizes round up so the canvas covers every partly covered pixel,
            // for example 320.4 becomes 321.
            int imageWidth = (int)Math.Ceiling(screenWidth);
            int imageHeight = (int)Math.Ceiling(screenHeight);
            var imageRect = new CGRect(0, 0, imageWidth, imageHeight);
            CGImage image = null;
            // The target rectangle is in this image's pixel space and is cut out first; the
            // cut-out is then stretched to fill the whole screen-sized canvas, so its aspect ratio
            // is not kept.
            using (var newImage = nativeImage.CGImage.WithImageInRect(new CGRect(targetScreenBound.MinX, targetScreenBound.MinY,
                                          targetScreenBound.Width, targetScreenBound.Height)))
            using (var bitmapContext = GraphicsHelper.CreateBitmapContext(imageWidth, imageHeight)) {
                bitmapContext.DrawImage(imageRect, newImage);
                image = bitmapContext.ToImage();
            }
            var redNativeImage = new UIImage(image);
            return new GeoImage(redNativeImage);
        }

        /// <summary>
        /// Loads object state from Xml element.
        /// </summary>
        /// <param name="state">Serialized Xml element.</param>
        public void LoadFromXml(XElement state) {
            // The current image is released and cleared before reading, so a state with no bitmap
            // leaves this object with no image.
            nativeImage?.Dispose();
            nativeImage = null;
            // Assigning through the property means a non-UIImage result is stored as null.
            NativeImage = StorageHelper.ReadBitmap(state, "NativeImage");
            // Loaded entries are merged into the existing custom data; keys not in the state are
            // kept.
            StorageHelper.ReadCollection(state, "CustomData", CustomData, StorageHelper.LoadStringKeyValuePair);
        }

        /// <summary>
        /// Saves object state to Xml element.
        /// </summary>
        /// <returns>Serialized Xml element.</returns>
        public XElement SaveAsXml() {
            var xml = StorageHelper.CreateObjectRoot(this, "GeoImage");
            xml.AppendEnumerable("CustomData", CustomData, StorageHelper.SaveStringKeyValuePair);
            // Custom data is written before the bitmap; reading looks elements up by name, so this
            // order is not required for loading.
            xml.AppendBitmap("NativeImage", nativeImage);
            return xml;
        }
    }

    /// <summary>
    /// Bitmap drawing utilitis for iOS
    /// </summary>
    internal static class GraphicsHelper {
        /// <summary>
        /// Creates a compatible bitmap context of given size.
        /// </summary>
        /// <param name="imageSize">Target image size</param>
        /// <returns>Bitmap context.</returns>
        internal static CGBitmapContext CreateBitmapContext(GeoSize imageSize) {
            return CreateBitmapContext((int)imageSize.Width, (int)imageSize.Height);
        }

        /// <summary>
        /// Creates a compatible bitmap context.
        /// </summary>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        /// <returns>Bitmap context.</returns>
        internal static CGBitmapContext CreateBitmapContext(int imageWidth, int imageHeight) {
            // The layout matches the transparent-image constructor: 8 bits per channel, RGBA,
            // premultiplied alpha last.
            return new CGBitmapContext(IntPtr.Zero, imageWidth, imageHeight, 8, imageWidth * 4,
                            CGColorSpace.CreateDeviceRGB(), CGImageAlphaInfo.PremultipliedLast);
        }
    }
}
