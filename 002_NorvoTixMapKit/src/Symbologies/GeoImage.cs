/*
 * Wraps a System.Drawing bitmap with a case-insensitive string dictionary of custom data and an
 * optional world bound, so map imagery can be loaded, saved, copied, clipped and persisted.
 * Bitmaps come from files, streams, raw pixel bytes or an existing native object, and Save writes
 * PNG unless told otherwise. The world-bound ClipTo maps a world rectangle into bitmap pixel
 * coordinates using Bound and the pixel size, then hands off to the screen-bound overload, which
 * redraws that region at the requested screen size. XML persistence appends the custom data and
 * the bitmap. Dispose releases the bitmap only when called explicitly.
 */
#region using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using MatrixDrawing = System.Drawing.Drawing2D;

#endregion

namespace NorvoTix.MapKit.Symbologies {
    public class GeoImage : IStorable, IDisposable {
        private System.Drawing.Bitmap _bitmap;
        private Dictionary<string, string> _customData;

        /// <summary>
        /// Delegates to the size constructor, giving a 1 by 1 bitmap.
        /// </summary>
        public GeoImage() : this(1, 1) { }

        /// <summary>
        /// The cast lets null through unchanged, but any non-Bitmap object throws
        /// InvalidCastException.
        /// </summary>
        public GeoImage(object nativeImage) {
            _customData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _bitmap = (Bitmap)nativeImage;
        }

        public GeoImage(string filePath) {
            _customData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _customData["FilePath"] = filePath;

            _bitmap = new Bitmap(filePath);
        }

        public GeoImage(Stream stream) {
            _customData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _bitmap = new Bitmap(stream);
        }

        /// <summary>
        /// Sizes are truncated toward zero, so 10.9 by 4.2 gives a 10 by 4 bitmap.
        /// </summary>
        public GeoImage(double width, double height) {
            _customData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _bitmap = new Bitmap((int)width, (int)height);
        }

        #region Properties

        private Exception _error;
        public Exception Error {
            get { return _error; }
            set { _error = value; }
        }

        /// <summary>
        /// The setter uses as, so a non-Bitmap value leaves the field null instead of throwing as
        /// the object constructor does.
        /// </summary>
        public object NativeImage {
            get {
                return _bitmap;
            }
            set {
                _bitmap = value as Bitmap;
            }
        }

        public string FilePath {
            get {
                // Yields an empty string when no path was ever recorded, as after the stream, size
                // or native-object constructors.
                return _customData.ContainsKey("FilePath") ? _customData["FilePath"] : string.Empty;
            }
            set {
                // The path is stored even when no file exists there, and in that case the current
                // bitmap is kept.
                _customData["FilePath"] = value;
                if (!File.Exists(value))
                    return;

                // The file is opened for reading only while decoding, and the decoded image is
                // copied so the bitmap does not depend on the closed stream.
                using (var stream = new FileStream(value, FileMode.Open, FileAccess.Read))
                using (var loaded = new Bitmap(stream)) {
                    _bitmap = new Bitmap(loaded);
                }
            }
        }

        public Dictionary<string, string> CustomData {
            get { return _customData; }
        }
        #endregion

        /// <summary>
        /// Makes an independent pixel copy by encoding to PNG in memory and decoding again; custom
        /// data entries go into the clone's own dictionary, so later edits to one do not reach the
        /// other.
        /// </summary>
        public GeoImage Clone() {
            using (Stream stream = new MemoryStream()) {
                Save(stream);
                // Rewinds so decoding starts at the bytes Save just wrote.
                stream.Position = 0;
                GeoImage imageClone;
                using (var loaded = new Bitmap(stream))
                    imageClone = new GeoImage(new Bitmap(loaded));
                imageClone.Bound = this.Bound;
                CustomData.ForEach((item) => {
                    imageClone.CustomData[item.Key] = item.Value;
                });
                return imageClone;
            }
        }

        /// <summary>
        /// Overwrites pixels in place without resizing; imageData must follow the locked stride
        /// layout and be no longer than stride times height, for example 4 by 2 pixels in 32bppArgb
        /// with a stride of 16 take 32 bytes.
        /// </summary>
        public void LoadFromImageData(byte[] imageData, System.Drawing.Imaging.PixelFormat pixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb) {
            Bitmap bitmap = _bitmap;
            if (bitmap == null)
                return;

            System.Drawing.Imaging.BitmapData bitmapData = null;
            try {
                bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                     System.Drawing.Imaging.ImageLockMode.WriteOnly, pixelFormat);
                System.Runtime.InteropServices.Marshal.Copy(imageData, 0, bitmapData.Scan0, imageData.Length);

            }finally {
                // Unlocking in finally keeps the bitmap usable even when the copy throws.
                if (bitmapData != null)
                    bitmap.UnlockBits(bitmapData);
            }
        }

        public GeoSize GetSize() {
            return new GeoSize(_bitmap.Width, _bitmap.Height);
        }

        public void Save(string filePath) {
            Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
        }

        public void Save(string filePath, System.Drawing.Imaging.ImageFormat imageFormat) {
            // Deleting first lets FileMode.CreateNew succeed when the target already exists.
            if (File.Exists(filePath))
                File.Delete(filePath);
            using (var stream = new FileStream(filePath, FileMode.CreateNew)) {
                Save(stream, imageFormat);
            }
        }

        public void Save(Stream stream) {
            Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        }

        public void Save(Stream stream, System.Drawing.Imaging.ImageFormat imageFormat) {
            _bitmap.Save(stream, imageFormat);
        }

        #region Finalizer

        ~GeoImage() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool disposing) {
            // On the finalizer path nothing is released here.
            if (!disposing) return;
            _bitmap.Dispose(); //释放非托管资源
        }
        #endregion

        public GeoBound Bound { get; set; }

        /// <summary>
        /// Example: Bound 1000 wide and 500 high on a 100 by 50 bitmap gives ratios of 10; a target
        /// with MinX 200 above Bound.MinX, MaxY 100 below Bound.MaxY, width 300 and height 100 maps
        /// to pixels x 20 to 50 and y 10 to 20, since y counts down from Bound.MaxY at the top row.
        /// </summary>
        public GeoImage ClipTo(GeoBound targetWorldBound, float screenWidth, float screenHeight) {
            if (Bound == null)
                throw new Exception("Please set \"Bound\" property before.");

            GeoSize geoSize = GetSize();
            double xRatio = Bound.Width / geoSize.Width;
            double yRatio = Bound.Height / geoSize.Height;
            float minxInBitmap = (float)((targetWorldBound.MinX - Bound.MinX) / xRatio);
            float minyInBitmap = (float)((Bound.MaxY - targetWorldBound.MaxY) / yRatio); //从左上角开始绘制
            float maxxInBitmap = minxInBitmap + (float)(targetWorldBound.Width / xRatio);
            float maxyInBitmap = minyInBitmap + (float)(targetWorldBound.Height / yRatio);

            var targetInScreen = new
                ScreenBoundF(minxInBitmap, minyInBitmap, maxxInBitmap, maxyInBitmap);
            GeoImage geoImage = ClipTo(targetInScreen, screenWidth, screenHeight);
            // The clip carries the requested world area as its bound, so it can itself be clipped
            // again.
            geoImage.Bound = targetWorldBound;
            return geoImage;
        }

        public GeoImage ClipTo(ScreenBoundF targetScreenBound, float screenWidth, float screenHeight) {
            // The canvas rounds up, so 99.2 becomes 100, while the target rectangle keeps the
            // exact float size.
            int screenWidthInt = (int)Math.Ceiling(screenWidth);
            int screenHeightInt = (int)Math.Ceiling(screenHeight);
            GeoImage result = new GeoImage(screenWidthInt, screenHeightInt);
            using (var graphics = Graphics.FromImage((Bitmap)result.NativeImage)) {
                RectangleF rectTarget = new RectangleF(0, 0, screenWidth, screenHeight);
                RectangleF rectSource = new RectangleF(
                    targetScreenBound.MinX,
                    targetScreenBound.MinY,
                    targetScreenBound.Width,
                    targetScreenBound.Height);
                // The source region is scaled to fill the target rectangle.
                graphics.DrawImage(_bitmap, rectTarget, rectSource, GraphicsUnit.Pixel);
            }
            return result;
        }

        #region IStorable

        public void LoadFromXml(System.Xml.Linq.XElement state) {
            // The old bitmap is released before replacement; a non-Bitmap result from ReadBitmap
            // leaves the field null through the NativeImage setter.
            _bitmap?.Dispose();
            _bitmap = null;
            NativeImage = StorageHelper.ReadBitmap(state, "NativeImage");
            StorageHelper.ReadCollection(state, "CustomData", CustomData, StorageHelper.LoadStringKeyValuePair);
        }

        public System.Xml.Linq.XElement SaveAsXml() {
            var xToReturn = StorageHelper.CreateObjectRoot(this, "GeoImage");
            StorageHelper.AppendEnumerable(xToReturn, "CustomData", CustomData, StorageHelper.SaveStringKeyValuePair);
            StorageHelper.AppendBitmap(xToReturn, "NativeImage", _bitmap);
            return xToReturn;
        }
        #endregion

    }
}
