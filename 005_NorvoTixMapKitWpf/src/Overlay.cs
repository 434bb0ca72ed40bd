using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// This is an abstract class for MapKit overlays, overlays are holding graphics or layers or any other objects that should be
    /// drawed on the map.
    /// </summary>
    public abstract class Overlay : IOverlay, IStorable, IKey
    {
        private Canvas _container;

        private EventHandler<DrawingProgressChangedEventArgs> _drawingProgressChanged;

        private MapInfo _mapInfo;
        private GeoBound _maxBound;
        private DrawingQuality _drawingQuality;
        private string _name;

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <value>
        /// The container.
        /// </value>
        public Canvas Container
        {
            get { return _container; }
        }

        /// <summary>
        /// Gets or sets the maximum bound of the overlay.
        /// </summary>
        /// <value>
        /// The maximum bound.
        /// </value>
        public GeoBound MaxBound
        {
            get { return _maxBound; }
            set { _maxBound = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsVisible
        {
            // Visible is the only state that counts as visible; Hidden and Collapsed both read as
            // false, and the setter only ever writes Visible or Collapsed.
            get { return _container.Visibility == Visibility.Visible; }
            set
            {
                _container.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                // Showing the overlay redraws it with the last map information at once, because
                // Draw skips hidden overlays and nothing was drawn while it was collapsed. If no
                // map has been set yet, Draw returns without drawing.
                if (value) Draw(_mapInfo);
            }
        }

        /// <summary>
        /// Gets the map information.
        /// </summary>
        /// <value>
        /// The map information.
        /// </value>
        protected MapInfo MapInfo
        {
            get { return _mapInfo; }
        }

        /// <summary>
        /// Gets or sets the drawing quality.
        /// </summary>
        /// <value>
        /// The drawing quality.
        /// </value>
        public DrawingQuality DrawingQuality
        {
            get { return _drawingQuality; }
            set { _drawingQuality = value; }
        }
               

        /// <summary>
        /// Gets or sets the name of the overlay.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets the key value of the object.
        /// </summary>
        /// <returns>
        /// The key value for the object.
        /// </returns>
        string IKey.GetKey()
        {
            return Name;
        }

        /// <summary>
        /// Occurs when [drawing progress changed].
        /// </summary>
        public event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged
        {
            add { _drawingProgressChanged += value; }
            remove { _drawingProgressChanged -= value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Overlay"/> class.
        /// </summary>
        protected Overlay()
        {
            _container = new Canvas();
            // Every overlay starts with a unique name so that IKey.GetKey has a key even before a
            // name is assigned or loaded.
            Name = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            Refresh(RefreshType.Redraw);
        }

        /// <summary>
        /// Refreshes the specified refresh type.
        /// </summary>
        /// <param name="refreshType">Type of the refresh.</param>
        public void Refresh(RefreshType refreshType)
        {
            // Nothing can be refreshed until Draw has stored map information at least once.
            if (_mapInfo == null) return;
            // A graphics refresh clears the drawn content before redrawing; any other refresh type
            // only redraws over what is already there.
            if (refreshType == RefreshType.Redraw) Invalidate(_mapInfo);
            Draw(_mapInfo);
        }

        /// <summary>
        /// Renders the overlay.
        /// </summary>
        /// <param name="mapInfo">The map information.</param>
        public void Draw(MapInfo mapInfo)
        {
            // check license
            var licenseResult = ValidatorHelper.ValidateLicense();
            // The licence check comes before the null check, so with an expired or invalid licence
            // the content is cleared even when mapInfo is null. In that case the map information
            // is not stored.
            if (licenseResult.Status == LicenseStatus.SubscriptionExpired ||
                licenseResult.Status == LicenseStatus.TrialExpired ||
                licenseResult.Status == LicenseStatus.InvalidLicense)
            {
                Invalidate(mapInfo);
                return;
            }

            if (mapInfo == null) return;

            // The map information is stored before the visibility check, so a hidden overlay still
            // remembers it for a later IsVisible or Refresh.
            _mapInfo = mapInfo;

            if (!IsVisible) return;
            DrawCore(mapInfo);
        }

        /// <summary>
        /// Gets the bound.
        /// </summary>
        /// <returns>returns the bound for the overlay</returns>
        public virtual GeoBound GetBound()
        {
            // Null means the extent is not known. Derived overlays that know their extent override
            // this.
            return null; //unknown
        }

        /// <summary>
        /// Occurs when [drawing tile is required].
        /// </summary>
        /// <param name="mapInfo">The map information.</param>
        protected abstract void DrawCore(MapInfo mapInfo);

        /// <summary>
        /// Invalidates this instance.
        /// </summary>
        public void Invalidate()
        {
            // Passing null tells overrides that no particular map state applies to this
            // invalidation.
            Invalidate(null);
        }

        /// <summary>
        /// Invalidates the specified map information.
        /// </summary>
        /// <param name="mapInfo">The map information.</param>
        protected internal virtual void Invalidate(MapInfo mapInfo)
        {
        }

        /// <summary>
        /// Called when [drawing tiles progress changed].
        /// </summary>
        /// <param name="eventArgs">The <see cref="DrawingProgressChangedEventArgs" /> instance containing the event data.</param>
        protected virtual void OnDrawingTilesProgressChanged(DrawingProgressChangedEventArgs eventArgs)
        {
            // This is raised on the calling thread; handlers that touch the UI must be prepared
            // for that thread.
            _drawingProgressChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Loads the state from XML.
        /// </summary>
        /// <param name="state">The state.</param>
        public virtual void LoadFromXml(XElement state)
        {
            Name = StorageHelper.ReadText(state, "Name");
            MaxBound = StorageHelper.ReadStorable<GeoBound>(state, "MaxBound");
            // Setting IsVisible to true here triggers a draw if map information is already
            // present, so the name and bound are loaded first.
            IsVisible = StorageHelper.ReadBoolean(state, "IsVisible");
            DrawingQuality = StorageHelper.ReadEnum<DrawingQuality>(state, "DrawingQuality");
        }

        /// <summary>
        /// Saves the state as xml.
        /// </summary>
        /// <returns></returns>
        public virtual XElement SaveAsXml()
        {
            //create root
            var root = StorageHelper.CreateObjectRoot(this, "Overlay");
            //save name
            StorageHelper.AppendText(root, "Name", Name);
            //save bound
            StorageHelper.AppendStorable(root, "MaxBound", MaxBound);
            //save visiblity
            StorageHelper.AppendBoolean(root, "IsVisible", IsVisible);
            //save drawing quality
            StorageHelper.AppendEnum(root, "DrawingQuality", DrawingQuality);
            //return root
            return root;
        }
    }
}
