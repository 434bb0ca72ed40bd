using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    ///     Represents a base class for all styles.
    /// </summary>
    public abstract class Style : IStorable, IKey, ICloneable
    {
        /// <summary>
        /// Hidden styles are skipped in Draw regardless of scale.
        /// </summary>
        private bool _isVisible;
        private double _minScale;
        private string _name;
        private float _offsetX;
        private float _offsetY;
        private RenderingLevel _renderingLevel;
        private DrawingQuality _drawingQuality;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _margin;
        private double _maxScale;

        /// <summary>
        ///     Initializes a new instance of the Style class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Style()
        {
            _isVisible = true;
            // Defaults to the concrete type name, which also serves as the key returned by
            // IKey.GetKey.
            _name = GetType().Name;
            // With 0 as the lower and double.MaxValue as the upper limit, a new style draws at any
            // positive scale.
            _minScale = 0d;
            _maxScale = double.MaxValue;
        }

        /// <summary>
        ///     Gets the overall dimension type of all styles.
        /// </summary>
        public abstract DimensionType DimensionType { get; }

        /// <summary>
        ///     Gets or sets the margin.
        /// </summary>
        public int Margin
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _margin; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _margin = value; }
        }
        /// <summary>
        ///     Gets a value indicating if this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public virtual bool IsEmpty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
        }

        /// <summary>
        ///     Gets or sets a value indicating if the symbol is visible or not.
        /// </summary>
        public bool IsVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _isVisible; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _isVisible = value; }
        }

        /// <summary>
        ///     Gets or sets the rendering minimum map scale.
        /// </summary>
        public double MinScale
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _minScale; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _minScale = value; }
        }

        /// <summary>
        ///     Gets or sets the rendering maximum map scale.
        /// </summary>
        /// <value>The rendering highest map scale.</value>
        public double MaxScale
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _maxScale; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _maxScale = value; }
        }

        /// <summary>
        ///     Gets or sets the name of the style.
        /// </summary>
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _name; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _name = value; }
        }

        /// <summary>
        ///     Gets or sets the x-offset by the screen unit.
        /// </summary>
        public float OffsetX
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _offsetX; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _offsetX = value; }
        }

        /// <summary>
        ///     Gets or sets the y-offset by the screen unit.
        /// </summary>
        public float OffsetY
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _offsetY; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _offsetY = value; }
        }

        /// <summary>
        ///     Gets or sets the rendering level.
        /// </summary>
        public RenderingLevel Level
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _renderingLevel; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _renderingLevel = value; }
        }

        /// <summary>
        ///     Gets or sets the quality.
        /// </summary>
        public DrawingQuality DrawingQuality
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _drawingQuality; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _drawingQuality = value; }
        }

        /// <summary>
        ///     Gets the margin used when drawing with this style.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual int GetMarginForDrawing() => Margin;

        /// <summary>
        ///     Draws the specified features with the specified renderer.
        /// </summary>
        /// <param name="features">An IEnumerable of Feature.</param>
        /// <param name="renderer">A Renderer.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Draw(IEnumerable<Feature> features, Renderer renderer)
        {
            // The use of (renderer.RenderScale <= MaxScale) instead of (renderer.RenderScale < MaxScale) is
            // to be tolerant of small numerical errors caused by the conversion between screen unit and map unit.
            if ((features != null) && features.Any() &&
                (renderer != null) && (!IsEmpty) && IsVisible &&
                (MinScale < renderer.RenderScale && renderer.RenderScale <= MaxScale))
            {
                // Drawing runs inside the helper so the chosen quality applies only to this
                // style's DrawCore call.
                RenderingHelper.Render(renderer, DrawingQuality, () => DrawCore(features, renderer));
            }
        }

        /// <summary>
        /// The name is the key, so two styles with the same name produce the same key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string IKey.GetKey() => Name;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual GeoImage GetThumbnail(GeoSize size)
        {
            // The base thumbnail is a blank image of the requested size; derived styles may draw
            // into theirs.
            return new GeoImage(size.Width, size.Height);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void LoadFromXml(XElement state)
        {
            // Every value is read back unconditionally, so the state should come from SaveAsXml or
            // hold the same entries.
            Name = StorageHelper.Restore_String(state, "Name");
            IsVisible = StorageHelper.Restore_Boolean(state, "IsVisible");
            MinScale = StorageHelper.Restore_DoublePresice(state, "MinScale");
            MaxScale = StorageHelper.Restore_DoublePresice(state, "MaxScale");
            OffsetX = StorageHelper.Restore_Float(state, "OffsetX");
            OffsetY = StorageHelper.Restore_Float(state, "OffsetY");
            // Margin and DrawingQuality are neither stored nor restored, so they are not carried
            // through XML or Clone.
            Level = StorageHelper.Restore_Enum<RenderingLevel>(state, "Level");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual XElement SaveAsXml()
        {
            // Derived styles call this first and add their own values to the returned element.
            var result = StorageHelper.CreateSerializingElement(this, "Style");
            result.Store("Name", Name);
            result.Store("IsVisible", IsVisible);
            result.Store("MinScale", MinScale);
            result.Store("MaxScale", MaxScale);
            result.Store("OffsetX", OffsetX);
            result.Store("OffsetY", OffsetY);
            result.Store("Level", Level);
            return result;
        }

        protected abstract void DrawCore(IEnumerable<Feature> features, Renderer renderer);

        /// <summary>
        ///     Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new instance of Style.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Clone()
        {
            // Cloning round-trips through XML, so only values written by SaveAsXml survive; margin
            // and drawing quality fall back to their defaults.
            var xml = SaveAsXml();
            // Requires the concrete type to have a public parameterless constructor, otherwise
            // Activator throws.
            var res = (Style)Activator.CreateInstance(GetType());
            res.LoadFromXml(xml);
            return res;
        }
    }
}
