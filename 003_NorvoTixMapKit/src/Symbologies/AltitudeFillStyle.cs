using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System.Globalization;
using System.Collections.ObjectModel;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// This FillStyle pattern usually indicates the altitude by drawing columns with filling style around an area.
    /// </summary>
    public class AltitudeFillStyle : FillStyle, IColumnRequirable
    {
        /// <summary>
        /// Occurs when a field value is needed. You can specify the value to be returned as the RequestingFieldValue property of the GottenFieldValueEventArgs object.
        /// </summary>
        public event EventHandler<GottenFieldValueEventArgs> GottenFieldValue;

        private float altitude;
        private LengthUnit altitudeUnit;
        private string altitudeColumn;
        private float altitudeDirection;

        /// <summary>
        /// Initializes a new instance of the <see cref="NorvoTix.MapKit.Symbologies.AltitudeFillStyle"/> class.
        /// </summary>
        /// <param name="fillBrush">Specifies the filling brush.</param>
        /// <param name="outlinePen">Specifies the outline pen.</param>
        public AltitudeFillStyle(GeoBrush fillBrush, GeoPen outlinePen)
            : this(fillBrush, outlinePen, 0f, LengthUnit.Meter, 90f)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NorvoTix.MapKit.Symbologies.AltitudeFillStyle"/> class with no brush and no pen.
        /// </summary>
        public AltitudeFillStyle()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NorvoTix.MapKit.Symbologies.AltitudeFillStyle"/> class.
        /// </summary>
        /// <param name="fillBrush">Specifies the filling brush.</param>
        /// <param name="outlinePen">Specifies the outline pen.</param>
        /// <param name="altitudeColumn">Specifies the column in features to retrieve altitude.</param>
        /// <param name="altitudeUnit">Specifies the unit of altitude.</param>
        /// <param name="altitudeDirectionInDegree">
        ///   Specifies the direction of altitude in degree. 
        ///   This value is measured counter-clockwise from the east horizontal axis in a two dimensional Cartesian coordinate system.
        /// </param>
        public AltitudeFillStyle(GeoBrush fillBrush, GeoPen outlinePen, string altitudeColumn, LengthUnit altitudeUnit, float altitudeDirectionInDegree)
            : base(fillBrush, outlinePen)
        {
            AltitudeUnit = altitudeUnit;
            AltitudeColumn = altitudeColumn;
            AltitudeDirection = altitudeDirectionInDegree;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NorvoTix.MapKit.Symbologies.AltitudeFillStyle"/> class.
        /// </summary>
        /// <param name="fillBrush">Specifies the filling brush.</param>
        /// <param name="outlinePen">Specifies the outline pen.</param>
        /// <param name="altitude">Specifies the altitude.</param>
        /// <param name="altitudeUnit">Specifies the unit of altitude.</param>
        /// <param name="altitudeDirectionInDegree">
        /// Specifies the direction of altitude in degree. 
        /// This value is measured counter-clockwise from the east horizontal axis in a two dimensional Cartesian coordinate system.
        /// </param>
        public AltitudeFillStyle(GeoBrush fillBrush, GeoPen outlinePen, float altitude, LengthUnit altitudeUnit, float altitudeDirectionInDegree)
            : base(fillBrush, outlinePen)
        {
            Altitude = altitude;
            AltitudeUnit = altitudeUnit;
            AltitudeDirection = altitudeDirectionInDegree;
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public float Altitude
        {
            get { return altitude; }
            set { altitude = value; }
        }

        /// <summary>
        /// Gets or sets the unit of altitude.
        /// </summary>
        public LengthUnit AltitudeUnit
        {
            get { return altitudeUnit; }
            set { altitudeUnit = value; }
        }

        /// <summary>
        /// Gets or sets the column in features to retrieve altitude. 
        /// </summary>
        public string AltitudeColumn
        {
            get { return altitudeColumn; }
            set { altitudeColumn = value; }
        }

        /// <summary>
        /// Gets or sets the direction of altitude in degree. 
        /// This value is measured counter-clockwise from the east horizontal axis in a two dimensional Cartesian coordinate system.
        /// </summary>
        public float AltitudeDirection
        {
            get { return altitudeDirection; }
            set { altitudeDirection = value; }
        }

        /// <summary>
        /// Draws the specified features.
        /// </summary>
        /// <param name="features">A Collection of feature to draw.</param>
        /// <param name="renderer">A renderer for dispatching the drawing requests.</param>
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            // Holds the shifted position of each area whose stacked outlines were drawn, keyed by
            // feature id, so the second pass lifts the filled top to the same place.
            var offsets = new Dictionary<string, ScreenCoordinateF>();
            GeoPen pen = null;
            // Unit step along the altitude direction. At 90 degrees dx is about 0 and dy is 1, so
            // each layer moves one pixel along positive Y.
            var dx = (float)Math.Cos(GeoConversion.ConvertToRadian(AltitudeDirection));
            var dy = (float)Math.Sin(GeoConversion.ConvertToRadian(AltitudeDirection));

            foreach (var feature in features)
            {
                // Reset for every feature so a value from a previous feature never carries over to
                // one that is skipped.
                var altitude = 0d;
                if (feature.Geometry is GeoAreaBase)
                {
                    // The feature's own field value wins when the column is set and present;
                    // otherwise the fixed Altitude is passed as invariant text. Handlers of
                    // GottenFieldValue may replace either before it is parsed.
                    var e = new GottenFieldValueEventArgs(
                        !string.IsNullOrEmpty(AltitudeColumn) && feature.FieldValues.ContainsKey(AltitudeColumn) ?
                            feature.FieldValues[AltitudeColumn] : Altitude.ToString(CultureInfo.InvariantCulture),
                        feature);
                    OnGottenFieldValue(e);
                    // Parsing is invariant, so "12.5" is read the same on every device locale.
                    // Text that does not parse skips the stacked layers, and the area is then
                    // drawn flat in the second pass.
                    if (double.TryParse(e.RequestingFieldValue, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var temp))
                    {
                        altitude = GeoConversion.ConvertLength(temp, AltitudeUnit, LengthUnit.Meter);
                    }
                    else
                    {
                        continue;
                    }
                    // Converts the height in meters to screen pixels and draws one layer for every
                    // three pixels. For example, 30 m at 96 dpi and a render scale of 1000 gives
                    // about 113 pixels, which makes 37 layers.
                    var num = (int)(((GeoCommonHelper.GetInchesPerUnit(GeoUnit.Meter) * altitude) * renderer.DotsPerInch) / renderer.RenderScale) / 3;
                    // Heights too small for one layer, including zero and negative values, get no
                    // lift, and the area is drawn flat.
                    if (num <= 0)
                    {
                        continue;
                    }

                    // The top face is moved back by the full height so that the layers, which step
                    // forward from it, end where the area would sit without lift.
                    var offset = new ScreenCoordinateF(OffsetX - (dx * num), OffsetY - (dy * num));
                    offsets[feature.Id] = offset;
                    // A single cloned pen is shared by every feature so the stored OutlinePen
                    // keeps its own thickness.
                    pen = pen ?? OutlinePen.Clone();
                    pen.Thickness = 2;
                    // Layers are drawn outline only, with no brush, from nearest the top face out
                    // to the full height, before any top face is drawn.
                    for (var i = 1; i <= num; i++)
                    {
                        renderer.DrawArea(feature.Geometry, pen, null, offset.X + (dx * i), offset.Y + (dy * i), Level);
                    }
                }
            }

            // Second pass, so every filled top face paints over the stacked outlines of all
            // features, including neighbours' layers.
            foreach (var feature in features)
            {
                if (feature.Geometry is GeoAreaBase)
                {
                    if (offsets.ContainsKey(feature.Id))
                    {
                        renderer.DrawArea(feature.Geometry, OutlinePen, FillBrush, offsets[feature.Id].X, offsets[feature.Id].Y, Level);
                    }
                    else
                    {
                        renderer.DrawArea(feature.Geometry, OutlinePen, FillBrush, OffsetX, OffsetY, Level);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:GottenFieldValue"/> event.
        /// </summary>
        /// <param name="e">A <see cref="NorvoTix.MapKit.Symbologies.GottenFieldValueEventArgs"/> with event data.</param>
        protected virtual void OnGottenFieldValue(GottenFieldValueEventArgs e)
        {
            if (GottenFieldValue != null)
            {
                GottenFieldValue(this, e);
            }
        }

        /// <summary>
        /// Loads the style's properties from the state, which is written by <see cref="M:NorvoTix.MapKit.Symbologies.Style.SaveAsXml()"/>.
        /// </summary>
        /// <param name="state">The state to load.</param>
        public override void LoadFromXml(XElement state)
        {
            // The base state is read first, so the fill and outline settings are loaded before the
            // altitude fields.
            base.LoadFromXml(state);
            // The element names here must match those written in SaveAsXml.
            AltitudeColumn = Utilities.StorageHelper.ReadText(state, "AltitudeColumn");
            Altitude = Utilities.StorageHelper.ReadFloat(state, "Altitude");
            AltitudeUnit = Utilities.StorageHelper.ReadEnum<LengthUnit>(state, "AltitudeUnit");
            AltitudeDirection = Utilities.StorageHelper.ReadFloat(state, "AltitudeDirection");
        }

        /// <summary>
        /// Saves the style's properties.
        /// </summary>
        /// <returns>An <see cref="T:System.Xml.Linq.XElement"/> that represents the state containing all properties.</returns>
        public override XElement SaveAsXml()
        {
            var state = base.SaveAsXml();
            Utilities.StorageHelper.AppendText(state, "AltitudeColumn", AltitudeColumn);
            Utilities.StorageHelper.AppendFloat(state, "Altitude", Altitude);
            Utilities.StorageHelper.AppendEnum(state, "AltitudeUnit", AltitudeUnit);
            Utilities.StorageHelper.AppendFloat(state, "AltitudeDirection", AltitudeDirection);
            return state;
        }

        /// <summary>
        /// Gets the columns required by the style.
        /// </summary>
        /// <returns>A collection of column names.</returns>
        public Collection<string> GetRequiredColumns()
        {
            // Empty when no column is set, because the fixed Altitude then needs no feature data.
            var fields = new Collection<string>();
            if (!string.IsNullOrEmpty(AltitudeColumn))
            {
                fields.Add(AltitudeColumn);
            }
            return fields;
        }
    }
}
