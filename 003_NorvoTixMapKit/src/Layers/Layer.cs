/*
 * Defines the shared lifecycle of a map layer: open and close guarded by an IsOpened flag, drawing
 * gated by visibility, scale range and emptiness, optional locking, and XML persistence.
 * Subclasses supply OpenCore, CloseCore, GetBound and DrawCore. Draw opens the layer itself before
 * calling DrawCore, so callers need not call Open first. LoadFromXml closes the layer, so the next
 * Open or Draw runs OpenCore again with the restored settings.
 */
using System;
using System.Threading;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    public abstract class Layer : IKey, IStorable
    {
        #region Events

        public event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged;

        #endregion
        #region Fields

        private string name;
        private bool isVisible;
        private double minScale;
        private double maxScale;
        private bool isOpened;
        private bool isThreadSafe;
        private Projection projection;
        private DrawingQuality drawingQuality;

        #endregion
        #region Constructors

        protected Layer()
        {
            // A fresh GUID gives each new layer a distinct name, which also serves as its key
            // through IKey.
            name = Guid.NewGuid().ToString();
            drawingQuality = DrawingQuality.HighQuality;
            maxScale = double.MaxValue;
            // The default scale range is 1 to double.MaxValue, and Draw treats both ends as
            // inclusive.
            minScale = 1.0;
            isVisible = true;
            isThreadSafe = false;
            projection = new Proj4Projection();
        }

        #endregion
        #region Properties

        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        public double MaxScale
        {
            get { return maxScale; }
            set { maxScale = value; }
        }

        public double MinScale
        {
            get { return minScale; }
            set { minScale = value; }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        public virtual bool IsEmpty
        {
            get { return false; }
        }

        public virtual bool IsOpened
        {
            get { return isOpened; }
            private set { isOpened = value; }
        }

        public virtual bool IsThreadSafe
        {
            get { return isThreadSafe; }
            protected set { isThreadSafe = value; }
        }

        public virtual Projection Projection
        {
            get { return projection; }
            set { projection = value; }
        }

        public DrawingQuality DrawingQuality
        {
            get { return drawingQuality; }
            set { drawingQuality = value; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Reads the field rather than the virtual Name, so an override of Name does not change the
        /// key.
        /// </summary>
        string IKey.GetKey()
        {
            return name;
        }

        public void Close()
        {
            if (IsOpened)
            {
                CloseCore();
                IsOpened = false;
            }
        }

        protected virtual void CloseCore() { }

        public void Open()
        {
            // IsOpened is set only after OpenCore returns, so if OpenCore throws the layer stays
            // closed and the next Open tries again. Once the layer is open, repeated calls do
            // nothing.
            if (!IsOpened)
            {
                OpenCore();
                IsOpened = true;
            }
        }

        public void Open(bool forceOpen)
        {
            // Forcing closes first, so an already opened layer runs CloseCore and then OpenCore
            // again.
            if (forceOpen) Close();
            Open();
        }

        public void Draw(Renderer renderer)
        {
            this.Draw(renderer, cancellationTokenSource: null);
        }

        public void Draw(Renderer renderer, CancellationTokenSource cancellationTokenSource)
        {
            Open();
            // For example, with MinScale 1000 and MaxScale 50000, a RenderScale of 50000 draws and
            // 50001 skips. Skipped layers are still left opened by the Open call above.
            if (isVisible && MinScale <= renderer.RenderScale && renderer.RenderScale <= this.MaxScale && !IsEmpty)
                RenderingHelper.UseDynamicDrawingQuality(
                    renderer,
                    drawingQuality,
                    () => DrawCore(renderer, cancellationTokenSource));
        }

        public virtual ValidationResult Validate()
        {
            ValidationResult result = new ValidationResult();
            return result;
        }

        public abstract GeoBound GetBound();
        protected abstract void DrawCore(Renderer renderer, CancellationTokenSource cancellationTokenSource);

        public void Lock(Action action)
        {
            try
            {
                // When IsThreadSafe is false, calls are serialized on a monitor held on the layer
                // object itself. A null action still passes through finally, so the monitor is
                // released either way.
                if (!this.isThreadSafe) Monitor.Enter(this);
                if (action == null) return;
                action();
            }
            finally
            {
                if (!this.isThreadSafe) Monitor.Exit(this);
            }
        }

        public virtual void LoadFromXml(XElement state)
        {
            Close();
            // Writes the name field directly, bypassing the virtual Name setter, while Projection
            // and the scales go through their properties.
            this.Projection = StorageHelper.ReadStorable<Projection>(state, "Projection", null);
            this.name = StorageHelper.ReadText(state, "Name");
            this.isVisible = StorageHelper.ReadBoolean(state, "IsVisible");
            this.MinScale = StorageHelper.ReadDouble(state, "MinScale");
            this.MaxScale = StorageHelper.ReadDouble(state, "MaxScale");
            this.drawingQuality = StorageHelper.ReadEnum<DrawingQuality>(state, "DrawingQuality");
        }

        public virtual XElement SaveAsXml()
        {
            XElement xLayer = StorageHelper.CreateObjectRoot(this, "Layer");
            StorageHelper.AppendStorable(xLayer, "Projection", this.Projection);
            StorageHelper.AppendText(xLayer, "Name", this.Name);
            StorageHelper.AppendBoolean(xLayer, "IsVisible", this.IsVisible);
            StorageHelper.AppendDouble(xLayer, "MinScale", this.MinScale);
            StorageHelper.AppendDouble(xLayer, "MaxScale", this.MaxScale);
            StorageHelper.AppendEnum(xLayer, "DrawingQuality", this.DrawingQuality);
            return xLayer;
        }

        protected virtual void OpenCore() { }

        protected virtual void OnDrawingProgressChanged(DrawingProgressChangedEventArgs e)
        {
            // The null-conditional call skips raising the event when there are no subscribers.
            DrawingProgressChanged?.Invoke(this, e);
        }

        #endregion
    }
}
