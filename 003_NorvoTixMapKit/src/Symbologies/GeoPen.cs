using System;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents the pen used for drawing geo features.
    /// </summary>
    public partial class GeoPen : IStorable
    {
        private GeoBrush brush;
        private GeoLineCapMode dashCap;
        private float[] dashPattern;
        private GeoLineCapMode endCap;
        private GeoLineJoinMode lineJoin;
        private int miterLimit;
        private GeoLineCapMode startCap;
        private int thickness;

        ///<summary>
        /// Constructs a GeoPen instance.
        ///</summary>
        public GeoPen(GeoBrush brush)
            : this(brush, 1)
        {
        }

        /// <summary>
        /// Constructs a GeoPen instance.
        /// </summary>
        public GeoPen(GeoBrush brush, int thickness)
        {
            this.brush = brush;
            this.thickness = thickness;
        }

        /// <summary>
        /// Constructs a black GeoPen one pixel wide.
        /// </summary>
        public GeoPen()
            : this(GeoColors.Black)
        {
        }

        /// <summary>
        /// Constructs a GeoPen with a solid brush of the given color, one pixel wide.
        /// </summary>
        public GeoPen(GeoColor color)
            : this(color, 1)
        {
        }

        /// <summary>
        /// Constructs a GeoPen with a solid brush of the given color.
        /// </summary>
        public GeoPen(GeoColor color, int thickness)
            : this(new GeoSolidBrush(color), thickness)
        {
        }

        /// <summary>
        /// Brush must not be null, because this reads brush.IsEmpty without a check.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // A zero thickness draws nothing whatever the brush is.
                return brush.IsEmpty || thickness == 0;
            }
        }

        /// <summary>
        /// Gets or sets the GeoBrush that determines the attributes of the GeoPen.
        /// </summary>
        public GeoBrush Brush
        {
            get { return brush; }
            set { brush = value; }
        }

        /// <summary>
        /// Gets or sets cap style used at the end of the dashes that make up dashed lines drawn with this GeoPen.
        /// </summary>
        public GeoLineCapMode DashCap
        {
            get { return dashCap; }
            set { dashCap = value; }
        }

        /// <summary>
        /// Gets or sets custom dash style of the GeoPen.
        /// </summary>
        public float[] DashPattern
        {
            get { return dashPattern; }
            set { dashPattern = value; }
        }

        /// <summary>
        /// Gets or sets cap style used at the end the lines drawn with this GeoPen.
        /// </summary>
        public GeoLineCapMode EndCap
        {
            get { return endCap; }
            set { endCap = value; }
        }

        /// <summary>
        /// Gets or sets join style for the ends of two consecutive lines drawn with this GeoPen.
        /// </summary>
        public GeoLineJoinMode LineJoin
        {
            get { return lineJoin; }
            set { lineJoin = value; }
        }

        /// <summary>
        /// Gets or sets limit of the thickness of the join on a mitered corner of the GeoPen.
        /// </summary>
        public int MiterLimit
        {
            get { return miterLimit; }
            set { miterLimit = value; }
        }

        /// <summary>
        /// Gets or sets cap style used at the beginning of lines drawn with this GeoPen.
        /// </summary>
        public GeoLineCapMode StartCap
        {
            get { return startCap; }
            set { startCap = value; }
        }

        /// <summary>
        /// Gets or sets thickness of the GeoPen.
        /// </summary>
        public int Thickness
        {
            get { return thickness; }
            set { thickness = value; }
        }

        public GeoPen Clone()
        {
            // Uses the parameterless constructor; the brush is cloned so the copy does not share
            // it.
            GeoPen pen = new GeoPen
            {
                thickness = thickness,
                startCap = startCap,
                endCap = endCap,
                miterLimit = miterLimit,
                lineJoin = lineJoin,
                dashCap = dashCap,
                brush = brush.Clone()
            };

            // The pattern array is copied rather than shared, so editing one pen's dashes leaves
            // the other unchanged; a null pattern stays null.
            if (dashPattern != null)
            {
                float[] newPattern = new float[dashPattern.Length];
                Array.Copy(dashPattern, newPattern, dashPattern.Length);
                pen.dashPattern = newPattern;
            }

            return pen;
        }

        /// <summary>
        /// Loads state for the GeoPen from an XElement.
        /// </summary>
        /// <param name="state">The XElement that contains state information.</param>
        public void LoadFromXml(XElement state)
        {
            // Each value read here pairs with an element written by SaveAsXml under the same name;
            // renaming one side breaks loading of saved styles.
            dashPattern = StorageHelper.ReadFloatArray(state, "DashPattern");
            // The brush is read as the base GeoBrush type; which concrete brush is created depends
            // on the stored content.
            brush = StorageHelper.ReadStorable<GeoBrush>(state, "Brush");
            dashCap = StorageHelper.ReadEnum<GeoLineCapMode>(state, "DashCap");
            endCap = StorageHelper.ReadEnum<GeoLineCapMode>(state, "EndCap");
            lineJoin = StorageHelper.ReadEnum<GeoLineJoinMode>(state, "LineJoin");
            miterLimit = StorageHelper.ReadInt(state, "MiterLimit");
            startCap = StorageHelper.ReadEnum<GeoLineCapMode>(state, "StartCap");
            thickness = StorageHelper.ReadInt(state, "Thickness");
        }

        /// <summary>
        /// Saves state for the geoPen as an XElement.
        /// </summary>
        public XElement SaveAsXml()
        {
            // The Type attribute set by CreateObjectRoot records the concrete class of the pen.
            XElement element = StorageHelper.CreateObjectRoot(this, "GeoPen");           
            StorageHelper.AppendFloatArray(element, "DashPattern", DashPattern);
            StorageHelper.AppendStorable(element, "Brush", brush);
            StorageHelper.AppendEnum(element, "DashCap", dashCap);
            StorageHelper.AppendEnum(element, "EndCap", endCap);
            StorageHelper.AppendEnum(element, "LineJoin", lineJoin);
            StorageHelper.AppendInt(element, "MiterLimit", miterLimit);
            StorageHelper.AppendEnum(element, "StartCap", startCap);
            StorageHelper.AppendInt(element, "Thickness", thickness);            
            return element;
        }
    }
}
