using System.Threading;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// A layer that draws images supplied by a RasterSource; the source is opened along with the
    /// layer and is saved and loaded with it.
    /// </summary>
    public abstract class RasterLayer : Layer
    {
        #region Fields
        private RasterSource source;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RasterLayer"/> class.
        /// </summary>
        protected RasterLayer()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the raster data source.
        /// </summary>
        /// <value>The source.</value>
        public RasterSource Source
        {
            get { return source; }
            set { source = value; }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Called when the <see cref="RasterLayer"/> is opened.
        /// </summary>
        protected override void OpenCore()
        {
            // The base layer opens first, then the source; a null source is allowed and simply
            // skipped.
            base.OpenCore();
            if (Source != null)
            {
                Source.Open();
            }
        }

        /// <summary>
        /// Called when the layer draws itself with the specified renderer.
        /// </summary>
        /// <param name="renderer">The renderer used to draw this layer.</param>
        /// <param name="cancellationTokenSource">A CancellationTokenSource instance used to cancel this drawing; otherwise <c>null</c>.</param>
        protected override void DrawCore(Renderer renderer, CancellationTokenSource cancellationTokenSource)
        {
            if (IsVisible && Source != null)
            {
                GeoImage img = Source.GetImageToDraw(renderer.RenderBound, (int)renderer.Width, (int)renderer.Height, cancellationTokenSource);
                // A cancelled draw is not an error: the partial or empty image is still drawn,
                // while any other error in the image is rethrown.
                if (img.Error != null && !(img.Error is System.OperationCanceledException))
                {
                    throw img.Error;
                }

                // With a geographic bound, the image is placed at its screen position and size;
                // without one it is drawn over the whole renderer.
                if (img.Bound != null)
                {
                    var imgBound = GeoConversion.ConvertToScreenBound(img.Bound, renderer.RenderBound, (int)renderer.Width, (int)renderer.Height);
                    renderer.DrawImage(img, imgBound.UpperLeft, new GeoSize(imgBound.Width, imgBound.Height));
                }
                else
                {
                    renderer.DrawImage(img);
                }
            }
        }

        /// <summary>
        /// Retrieves the bounding box that contains all features in this layer.
        /// </summary>
        /// <returns>The bounding box that contains all features in this layer.</returns>
        public override GeoBound GetBound()
        {
            // Source must be set here; RasterSource.GetBound also opens the source if it is still
            // closed.
            return Source.GetBound();
        }

        /// <summary>
        /// Initializes an object using the state parameter.
        /// </summary>
        /// <param name="state">The state that contains information used to initialize the object.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // The source is read after the base state so the layer's own settings are restored
            // first.
            Source = StorageHelper.ReadStorable<RasterSource>(state, "Source");
        }

        /// <summary>
        /// Saves the references as a state object.
        /// </summary>
        /// <returns>XElement.</returns>
        public override XElement SaveAsXml()
        {
            XElement root = base.SaveAsXml();

            StorageHelper.AppendStorable(root, "Source", Source);
            return root;
        }
        #endregion Methods
    }
}
