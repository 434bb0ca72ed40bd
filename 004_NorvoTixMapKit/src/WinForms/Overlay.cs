using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System;
using System.Drawing;
using System.Xml.Linq;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// Base class for map overlays: keeps the last MapInfo it was drawn with, forwards refresh
    /// requests to the hosting map, and saves or loads its settings as XML.
    /// </summary>
    public abstract class Overlay : IOverlay, IStorable, IKey, IDisposable
    {
        #region Events

        public event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged;

        public event EventHandler<PaintingEventArgs> Painting;

        #endregion Events

        #region Member variables

        private bool _IsVisible;
        private MapInfo _MapInfo;
        private GeoBound _MaxBound;
        private DrawingQuality _DrawingQuality;

        /// <summary>
        /// Set by the hosting map; invoked to ask for a repaint and may be null while the overlay
        /// is detached.
        /// </summary>
        private Action _RequestRefreshAction;

        private string _Name;

        #endregion Member variables

        #region Ctors

        /// <summary>
        /// Overlays start visible.
        /// </summary>
        protected Overlay() { _IsVisible = true; }

        #endregion Ctors

        #region Protected properties

        /// <summary>
        /// Gets the <see cref="MapInfo"/> of the current map.
        /// </summary>
        protected MapInfo MapInfo { get { return _MapInfo; } }

        #endregion Protected properties

        #region Public properties

        /// <summary>
        /// Gets or sets the name of the overlay.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Gets or sets the drawing quality.
        /// </summary>
        public DrawingQuality DrawingQuality
        {
            get { return _DrawingQuality; }
            set { _DrawingQuality = value; }
        }

        /// <summary>
        /// Gets or sets the maximum boundary of the overlay.
        /// </summary>
        public GeoBound MaxBound
        {
            get { return _MaxBound; }
            set { _MaxBound = value; }
        }


        /// <summary>
        /// Gets or sets whether this <see cref="Overlay"/> should be displayed
        /// on the <see cref="Map"/> or not.
        /// </summary>
        public bool IsVisible
        {
            get { return _IsVisible; }
            // Any assignment, even the unchanged value, asks the host to refresh.
            set { _IsVisible = value; _RequestRefreshAction?.Invoke(); }
        }

        internal Action RequestRefreshAction
        {
            get { return _RequestRefreshAction; }
            set { _RequestRefreshAction = value; }
        }

        /// <summary>
        /// Gets the geographic bound of the overlay.
        /// </summary>
        public virtual GeoBound GetBound()
        {
            return null;
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Draws the overlay based on the specified <see cref="MapInfo"/>.
        /// </summary>
        /// <param name="mapInfo">
        /// Map information.
        /// </param>
        public void Draw(MapInfo mapInfo)
        {
            // Stored before the checks, so Refresh and Invalidate use the latest MapInfo even when
            // drawing is skipped.
            _MapInfo = mapInfo;
            // A null map, a zero-sized screen or a hidden overlay skips DrawCore.
            if (mapInfo == null ||
                mapInfo.ScreenWidth == 0 ||
                mapInfo.ScreenHeight == 0 ||
                IsVisible == false)
                return;

            DrawCore(mapInfo);
        }

        /// <summary>
        /// Redraws this <see cref="Overlay"/> to prepare for the next painting
        /// event.
        /// </summary>
        public void Refresh()
        {
            Refresh(RefreshType.Redraw);
        }

        /// <summary>
        /// Only Redraw invalidates and redraws with the last MapInfo; any other type only asks the
        /// host to repaint existing content.
        /// </summary>
        public void Refresh(Controls.RefreshType refreshType)
        {
            if (refreshType == RefreshType.Redraw)
            {
                // Invalidation runs before Draw so the redraw does not reuse stale content.
                this.Invalidate(_MapInfo);

                this.Draw(_MapInfo);
            }

            _RequestRefreshAction?.Invoke();
        }

        /// <summary>
        /// Invalidates all the drawn contents, so that when <see cref="Draw"/>
        /// is called again, a re-painting of the overlay will be reflected in
        /// the updated picture.
        /// </summary>
        public void Invalidate()
        {
            Invalidate(null);
        }

        /// <summary>
        /// Setting IsVisible here also triggers a refresh request when a host is attached.
        /// </summary>
        public virtual void LoadFromXml(XElement state)
        {
            Name = state.ReadText("Name");
            MaxBound = state.ReadStorable<GeoBound>("MaxBound");
            IsVisible = state.ReadBoolean("IsVisible");
            DrawingQuality = state.ReadEnum<DrawingQuality>("DrawingQuality");
        }

        public virtual XElement SaveAsXml()
        {
            var root = StorageHelper.CreateObjectRoot(this, "Overlay");
            root.AppendText("Name", Name);
            root.AppendStorable("MaxBound", MaxBound);
            root.AppendBoolean("IsVisible", IsVisible);
            root.AppendEnum("DrawingQuality", DrawingQuality);
            return root;
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Does nothing here; subclasses drop their cached drawn content. The argument may be null.
        /// </summary>
        protected internal virtual void Invalidate(MapInfo mapInfo)
        {
        }

        /// <summary>
        /// The name is used as the key, so overlays in a keyed collection need distinct names.
        /// </summary>
        String IKey.GetKey() { return Name; }

        /// <summary>
        /// Gets notified when the WinForms paint event has occured.
        /// </summary>
        /// <param name="graphics">
        /// The object that does drawing on WinForms.
        /// </param>
        /// <param name="mapInfo">
        /// Contains information about the map.
        /// </param>
        protected internal virtual void OnPaint(Graphics graphics, MapInfo mapInfo)
        {
            var eventArgs = new PaintingEventArgs(graphics, mapInfo);
            OnPainting(eventArgs);
        }

        /// <summary>
        /// Gets notified when this <see cref="Overlay"/> class is ready to
        /// draw and allow a time slot for user to do his customized drawing
        /// before this <see cref="Overlay"/> completes.
        /// </summary>
        /// <param name="eventArgs">
        /// Arguments containing <see cref="Graphics"/> and <see cref="MapInfo"/>
        /// </param>
        protected virtual void OnPainting(PaintingEventArgs eventArgs)
        {
            Painting?.Invoke(this, eventArgs);
        }

        protected virtual void OnDrawingTilesProgressChanged(DrawingProgressChangedEventArgs eventArgs)
        {
            DrawingProgressChanged?.Invoke(this, eventArgs);
        }

        #endregion Protected methods

        #region Abstract methods

        /// <summary>
        /// Called by Draw only with a non-null map of non-zero screen size while the overlay is
        /// visible.
        /// </summary>
        protected abstract void DrawCore(MapInfo mapInfo);

        #endregion Abstract methods

        #region IDisposable Members

        /// <summary>
        /// Performs customized dispose action to this <see cref="Overlay"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before
        /// the <see cref="Overlay"/> is reclaimed by garbage collection.
        /// </summary>
        ~Overlay()
        {
            Dispose(false);
        }

        /// <summary>
        /// Performs customized dispose action to this <see cref="Overlay"/>.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion IDisposable Members
    }
}
