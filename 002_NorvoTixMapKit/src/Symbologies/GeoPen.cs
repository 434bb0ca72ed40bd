using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents a pen drawing.
    /// </summary>
    public partial class GeoPen : IStorable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoPen" /> class.
        /// </summary>
        /// <param name="brush">The brush.</param>
        public GeoPen(GeoBrush brush)
            : this(brush, 1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoPen" /> class.
        /// </summary>
        /// <param name="brush">The brush.</param>
        /// <param name="thickness">The thickness.</param>
        public GeoPen(GeoBrush brush, int thickness)
        {
            // The brush is stored as given, without a null check. A null brush later makes IsEmpty
            // and Clone throw.
            _brush = brush;
            _thickness = thickness;
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>The is empty.</value>
        public bool IsEmpty
        {
            // A pen counts as empty when its brush draws nothing or its thickness is zero.
            // Negative thickness is not treated as empty.
            get { return _brush.IsEmpty || _thickness == 0; }
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the brush.
        /// </summary>
        /// <value>The brush.</value>
        public GeoBrush Brush
        {
            get { return _brush; }
            set { _brush = value; }
        }

        /// <summary>
        /// Gets or sets the dash cap.
        /// </summary>
        /// <value>The dash cap.</value>
        public GeoLineCapMode DashCap
        {
            get { return _dashCap; }
            set { _dashCap = value; }
        }

        /// <summary>
        /// Gets or sets the dash pattern.
        /// </summary>
        /// <value>The dash pattern.</value>
        public float[] DashPattern
        {
            get { return _dashPattern; }
            set { _dashPattern = value; }
        }

        /// <summary>
        /// Gets or sets the end cap.
        /// </summary>
        /// <value>The end cap.</value>
        public GeoLineCapMode EndCap
        {
            get { return _endCap; }
            set { _endCap = value; }
        }

        /// <summary>
        /// Gets or sets the line join.
        /// </summary>
        /// <value>The line join.</value>
        public GeoLineJoinMode LineJoin
        {
            get { return _lineJoin; }
            set { _lineJoin = value; }
        }

        /// <summary>
        /// Gets or sets the miter limit.
        /// </summary>
        /// <value>The miter limit.</value>
        public int MiterLimit
        {
            get { return _miterLimit; }
            set { _miterLimit = value; }
        }

        /// <summary>
        /// Gets or sets the start cap.
        /// </summary>
        /// <value>The start cap.</value>
        public GeoLineCapMode StartCap
        {
            get { return _startCap; }
            set { _startCap = value; }
        }

        /// <summary>
        /// Gets or sets the geo pen thickness in pixel.
        /// </summary>
        /// <value>The thickness.</value>
        public int Thickness
        {
            get { return _thickness; }
            set { _thickness = value; }
        }

        #endregion

        #region IStorable Members

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A cloned instance of pen.</returns>
        public GeoPen Clone()
        {
            // Value-type settings are copied through the properties. The reference members, brush
            // and dash pattern, are handled below so the clone shares neither.
            var clone = new GeoPen() {Thickness = Thickness, StartCap = StartCap, EndCap = EndCap, MiterLimit = MiterLimit, LineJoin = LineJoin, DashCap = DashCap};
            // The brush is deep-cloned so that restyling the clone's brush does not change this
            // pen. A null Brush throws here.
            clone.Brush = Brush.Clone();
            // A null dash pattern stays null in the clone, meaning a solid line is kept as solid.
            if (DashPattern != null)
            {
                // A fresh array is used because float[] is a reference type. Sharing it would let
                // edits to one pen's dashes alter the other's.
                var dashPattern = new float[DashPattern.Length];
                Array.Copy(DashPattern, dashPattern, DashPattern.Length);
                clone.DashPattern = dashPattern;
            }
            return clone;
        }

        /// <summary>
        /// Loads the specific item data from xml.
        /// </summary>
        /// <param name="state">The data.</param>
        public void LoadFromXml(XElement state)
        {
            // Every property is overwritten from the state, so values set before loading are not
            // preserved.
            DashPattern = state.GetArrayOrDefault("DashPattern");
            Brush = state.GetValueOrDefault<GeoBrush>("Brush");
            DashCap = state.GetEnumValueOrDefault<GeoLineCapMode>("DashCap");
            EndCap = state.GetEnumValueOrDefault<GeoLineCapMode>("EndCap");
            LineJoin = state.GetEnumValueOrDefault<GeoLineJoinMode>("LineJoin");
            MiterLimit = state.GetIntValueOrDefault("MiterLimit");
            StartCap = state.GetEnumValueOrDefault<GeoLineCapMode>("StartCap");
            // Thickness is read last. Until then, IsEmpty during loading reflects a mix of old and
            // new values.
            Thickness = state.GetIntValueOrDefault("Thickness");
        }

        /// <summary>
        /// Saves the item data to xml.
        /// </summary>
        public XElement SaveAsXml()
        {
            // The element names written below must stay in step with those read in LoadFromXml for
            // a save and load round trip to restore the pen.
            var state = this.ToXml("GeoPen");
            state.SetArrayValue("DashPattern", DashPattern);
            state.SetValue("Brush", Brush);
            state.SetEnumValue("DashCap", DashCap);
            state.SetEnumValue("EndCap", EndCap);
            state.SetEnumValue("LineJoin", LineJoin);
            state.SetIntValue("MiterLimit", MiterLimit);
            state.SetEnumValue("StartCap", StartCap);
            state.SetIntValue("Thickness", Thickness);
            return state;
        }

        #endregion

        /// <summary>
        /// These fields sit behind the public properties. Clone, LoadFromXml and SaveAsXml must all
        /// be updated whenever one is added.
        /// </summary>
        private GeoBrush _brush;
        private GeoLineCapMode _dashCap;
        private float[] _dashPattern;
        private GeoLineCapMode _endCap;
        private GeoLineJoinMode _lineJoin;
        private int _miterLimit;
        private GeoLineCapMode _startCap;
        private int _thickness;
    }
}
