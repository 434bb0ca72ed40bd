/*
 * Tracks whether a raster source is open and runs subclass hooks only when that state changes.
 * Open and Close call OpenCore or CloseCore only if needed and then update the flag, so repeated
 * calls do nothing. GetBound opens the source before asking the subclass for its extent.
 */
using System.Threading;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Layers
{
    public abstract class RasterSource : IStorable
    {
        private bool isOpened;

        protected RasterSource()
        {
        }

        public bool IsOpened
        {
            get { return isOpened; }
            protected set { isOpened = value; }
        }

        public void Close()
        {
            // When the source is not open, CloseCore is skipped, so it runs at most once per
            // successful Open.
            if (IsOpened)
            {
                CloseCore();
                IsOpened = false;
            }
        }

        protected virtual void CloseCore()
        {
        }

        public void Open()
        {
            if (!IsOpened)
            {
                OpenCore();
                // The flag is set only after OpenCore returns; if OpenCore throws, the source
                // stays closed and the next Open retries.
                IsOpened = true;
            }
        }

        protected virtual void OpenCore()
        {
        }

        public GeoBound GetBound()
        {
            // Callers can ask for the bound without opening first; an already open source is left
            // as it is.
            Open();

            return GetBoundCore();
        }

        protected abstract GeoBound GetBoundCore();

        public abstract GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource);

        /// <summary>
        /// Initializes an object using the state parameter.
        /// </summary>
        /// <param name="state">The state that contains information used to initialize the object.</param>
        public virtual void LoadFromXml(XElement state)
        {
            // Closing here resets the flag, so a later Open runs OpenCore again.
            Close();
        }

        /// <summary>
        /// Saves the references as a state object.
        /// </summary>
        /// <returns>XElement.</returns>
        public virtual XElement SaveAsXml()
        {
            return StorageHelper.CreateObjectRoot(this, "RasterSource");
        }
    }
}
