/*
 * Turns feature attribute values into text labels, drops those that clash with labels already
 * placed, and draws the rest. DrawCore hands each feature to DrawOneFeature, which gets candidates
 * from GetLabelingCandidates. That method builds the text from DataColumn (a column name or a
 * template of [Column] tokens), lets GottenFieldValue handlers replace it, converts a clone of the
 * geometry to pixels and dispatches by geometry type to the point, line and polygon placement
 * helpers. Each candidate carries a pixel mask polygon. That mask is tested against the renderer's
 * LabelsInAllLayers dictionary, then added to it, before the mask, icon and text are drawn.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents the style which makes labels for <see cref="Feature"/>.   
    /// </summary>
    public partial class LabelStyle : Style, IColumnRequirable
    {
        /// <summary>
        /// The constructor replaces a null font with 12pt Arial, but the Font setter and
        /// LoadFromXml store whatever they are given; every MeasureText and DrawText call in this
        /// class reads it.
        /// </summary>
        private GeoFont font;
        /// <summary>
        /// Raised for each feature, and again for each child of a geometry collection, after the
        /// label text is assembled; whatever RequestingFieldValue holds when handlers return is the
        /// text that gets placed, and null or empty means that feature gets no label.
        /// </summary>
        public event EventHandler<GottenFieldValueEventArgs> GottenFieldValue;
        /// <summary>
        /// Pixels added on every side of a mask rectangle in GetInclineMask; 0 skips the extra
        /// moves. A larger margin enlarges the area used for overlap tests as well as the drawn
        /// mask.
        /// </summary>
        private int maskMargin;
        /// <summary>
        /// Degrees, counterclockwise on screen. Point labels switch to the inclined path when it is
        /// beyond 1e-6 from zero, line labels add it to the segment angle, and polygon labels
        /// rotate their block of lines by it.
        /// </summary>
        private double rotation;
        /// <summary>
        /// Upper bound on label width as a multiple of the longest segment for straight and
        /// inclined line labels: with a 200-pixel segment and a ratio of 0.5, any text wider than
        /// 100 pixels yields no candidate. The per-character spline path does not read it.
        /// </summary>
        private double lineSegmentRatio;
        /// <summary>
        /// Either a single column name or a template containing [Column] tokens; GetRequiredColumns
        /// and GetLabelingCandidates both parse it.
        /// </summary>
        private string dataColumn;
        /// <summary>
        /// When true, a candidate whose mask is not wholly inside the rendered area is skipped
        /// before it is recorded or drawn.
        /// </summary>
        private bool suppressPartial;
        /// <summary>
        /// When true, every line of a multi-line and every polygon of a multipolygon gets its own
        /// candidate; when false, only the longest line or the largest polygon does.
        /// </summary>
        private bool labelAllSegments;
        /// <summary>
        /// Makes line labels take the straight, unrotated path even when the longest segment is
        /// tilted; point and polygon placement do not read it.
        /// </summary>
        private bool forceHorizontal;
        private GeoBrush brush;
        private GeoPen outlinePen;
        /// <summary>
        /// Optional fill style drawn beneath each accepted label, shaped like the label's mask
        /// polygon converted back to world coordinates.
        /// </summary>
        private FillStyle mask;
        /// <summary>
        /// Optional image drawn centred on each text position, only when its NativeImage is not
        /// null and the whole image fits inside the renderer.
        /// </summary>
        private GeoImage icon;
        /// <summary>
        /// StandardSplining and ForceSplining send each line to per-character placement; any other
        /// value uses the straight or inclined single-string placement.
        /// </summary>
        private LabelSplineType splineType;
        /// <summary>
        /// Read only for polygon labels, where AutoWrap and ForceWrap can split the text into
        /// several stacked lines.
        /// </summary>
        private LabelWrapMode wrapMode;
        /// <summary>
        /// Used only by straight point labels, to place the text box relative to the point; rotated
        /// points, lines and polygons centre their text instead.
        /// </summary>
        private GeoAlignment alignment;
        private LabelOverlappingRule overlappingRule;
        private LabelDuplicationRule duplicationRule;
        /// <summary>
        /// CentroidOfBound labels polygons at the centre of their bounding box; every other value
        /// uses the polygon's own centroid.
        /// </summary>
        private AreaLabelLocation areaLabelLocation;

        /// <overloads>
        /// Creates a new instance of the <see cref="LabelStyle"/> class.
        /// </overloads>
        /// <summary>
        /// Creates a new instance of the <see cref="LabelStyle"/> class.
        /// </summary>
        /// <param name="dataColumn">
        /// The name of the column containing the labelling data.
        /// </param>
        /// <param name="font">
        /// The font for label text.
        /// </param>
        /// <param name="brush">
        /// The text brush.
        /// </param>
        /// <param name="outlinePen">
        /// The outline pen.
        /// </param>
        public LabelStyle(string dataColumn, GeoFont font, GeoBrush brush, GeoPen outlinePen)
        {
            // A null font falls back to 12pt Arial and a null brush to black; a null outline pen
            // is kept as null.
            this.font = font ?? new GeoFont("Arial", 12);
            this.brush = brush ?? GeoBrushes.Black;
            this.outlinePen = outlinePen;
            this.dataColumn = dataColumn;
            // CenterRight puts the text box to the right of a point, vertically centred on it: for
            // a point at (100, 100) and text 40 by 10 pixels, the box spans x 100–140 and y
            // 95–105.
            this.alignment = GeoAlignment.CenterRight;
            this.splineType = LabelSplineType.Default;
            // A ratio of 1 lets a line label be as wide as the longest segment, but no wider.
            this.lineSegmentRatio = 1;
            this.DrawingQuality = DrawingQuality.HighQualityForLabel;
            this.Level = RenderingLevel.Top;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LabelStyle"/> class with no data column, 12pt
        /// Arial, a black brush and no outline pen.
        /// </summary>
        public LabelStyle()
            : this(null, null, null, null)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LabelStyle"/> class with a solid outline pen.
        /// </summary>
        /// <param name="dataColumn">
        /// The name of the column containing the labelling data.
        /// </param>
        /// <param name="font">
        /// The font for label text.
        /// </param>
        /// <param name="brush">
        /// The text brush.
        /// </param>
        /// <param name="outlineColor">
        /// The color of the outline pen.
        /// </param>
        /// <param name="outlineThickness">
        /// The thickness of the outline pen.
        /// </param>
        public LabelStyle(string dataColumn, GeoFont font, GeoBrush brush, GeoColor outlineColor, int outlineThickness)
            : this(dataColumn, font, brush, new GeoPen(outlineColor, outlineThickness))
        {
        }

        /// <summary>
        /// Gets or sets the text brush.
        /// </summary>
        /// <value>
        /// The text brush.
        /// </value>
        public GeoBrush Brush
        {
            get { return brush; }
            set { brush = value; }
        }

        /// <summary>
        /// Gets or sets the name of the column containing the labelling data.
        /// </summary>
        /// <value>
        /// The name of the column containing the labelling data.
        /// </value>
        public string DataColumn
        {
            get { return dataColumn; }
            set { dataColumn = value; }
        }

        /// <summary>
        /// Gets the dimension type of the <see cref="LabelStyle"/>.
        /// </summary>
        /// <value>
        /// The dimension type of the <see cref="LabelStyle"/>.
        /// </value>
        public override DimensionType DimensionType
        {
            get { return DimensionType.Hybrid; }
        }

        /// <summary>
        /// Gets or sets a LabelDuplicationRule that determines whether a label can be repeated though the number of <see cref="Feature"/> is plural.
        /// </summary>
        /// <value>
        /// The LabelDuplicationRule.
        /// </value>
        public LabelDuplicationRule DuplicationRule
        {
            get { return duplicationRule; }
            set { duplicationRule = value; }
        }

        /// <summary>
        /// Gets or sets the font for label text.
        /// </summary>
        /// <value>
        /// The font for label text.
        /// </value>
        public GeoFont Font
        {
            get { return font; }
            set { font = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="LabelStyle"/> ignores <see cref="SplineType"/> and forcibly is displayed with horizontally.
        /// </summary>
        /// <value>
        /// true if the <see cref="LabelStyle"/> ignores <see cref="SplineType"/> and forcibly is displayed with horizontally ; otherwise, false. 
        /// The default is false.
        /// </value>
        public bool ForceHorizontal
        {
            get { return forceHorizontal; }
            set { forceHorizontal = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="LabelStyle"/> labels all segments of a line feature divided by vertices.
        /// </summary>
        /// <value>
        /// True if the <see cref="LabelStyle"/> labels all segments of a line feature divided by vertices; otherwise, false.
        /// The default is false. 
        /// </value>
        public bool LabelAllSegments
        {
            get { return labelAllSegments; }
            set { labelAllSegments = value; }
        }

        /// <summary>
        /// Gets or sets the margin of the text mask in pixel. 
        /// </summary>
        /// <value>
        /// The margin of the text mask, in pixels. The default is 0.
        /// </value>
        public int MaskMargin
        {
            get { return maskMargin; }
            set { maskMargin = value; }
        }

        /// <summary>
        /// Gets or sets the outline pen.
        /// </summary>
        /// <value>
        /// The outline pen.
        /// </value>
        public GeoPen OutlinePen
        {
            get { return outlinePen; }
            set { outlinePen = value; }
        }

        /// <summary>
        /// Gets or sets a LabelOverlappingRule that determines whether labels can be overlapped each other.
        /// </summary>
        /// <value>
        /// The LabelOverlappingRule.
        /// </value>
        public LabelOverlappingRule OverlappingRule
        {
            get { return overlappingRule; }
            set { overlappingRule = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="GeoAlignment"/> of the <see cref="LabelStyle"/>.
        /// </summary>
        /// <value>
        /// The <see cref="GeoAlignment"/> of the <see cref="LabelStyle"/>.
        /// </value>
        public GeoAlignment Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="LabelSplineType"/> of the <see cref="LabelStyle"/>.
        /// </summary>
        /// <value>
        /// The <see cref="LabelSplineType"/> of the <see cref="LabelStyle"/>.
        /// </value>
        public LabelSplineType SplineType
        {
            get { return splineType; }
            set { splineType = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether suppress the rest of the label that has been reached the end of the map. 
        /// </summary>
        /// <value>
        /// True if the display of a label is suppressed when the end of a label is reached at the end of the map; 
        /// otherwise, false. The default is false. 
        /// </value>
        public bool SuppressPartial
        {
            get { return suppressPartial; }
            set { suppressPartial = value; }
        }

        /// <summary>
        /// Gets or sets the rotation of the angle in degrees for a label of the <see cref="LabelStyle"/>.
        /// </summary>
        /// <value>
        /// The rotation of the angle in degrees for a label of the <see cref="LabelStyle"/>.
        /// </value>
        public double Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        /// <summary>
        /// Gets or sets the ratio of the maximum length of a label to a segment of the line feature that will be rendered. 
        /// By default, the characters after this maximum length are ignored.
        /// </summary>
        /// <value>
        /// The ratio of the maximum length of a label to a segment. 
        /// If this value is smaller than zero, labeling is affected by the feature's length.
        /// </value>
        public double LineSegmentRatio
        {
            get { return lineSegmentRatio; }
            set { lineSegmentRatio = value; }
        }

        /// <summary>
        /// Gets or sets the location where a label will be placed in area. 
        /// </summary>
        /// <value>
        /// The location where a label will be placed in area.
        /// </value>
        public AreaLabelLocation AreaLabelLocation
        {
            get { return areaLabelLocation; }
            set { areaLabelLocation = value; }
        }

        /// <summary>
        /// Gets or sets the wrap mode of a label. 
        /// </summary>
        /// <value>
        /// One of the <see cref="LabelWrapMode"/> values that specifies the wrap mode of a label. 
        /// The default is <see cref="LabelWrapMode.NoWrap"/>. 
        /// </value>
        public LabelWrapMode WrapMode
        {
            get { return wrapMode; }
            set { wrapMode = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="FillStyle"/> of the text mask.
        /// </summary>
        /// <value>
        /// The <see cref="FillStyle"/> of the text mask.
        /// </value>
        public FillStyle Mask
        {
            get { return mask; }
            set { mask = value; }
        }

        /// <summary>
        /// Gets or sets the icon to place with a text.
        /// </summary>
        /// <value>
        /// The icon to place with a text.
        /// </value>
        public GeoImage Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        /// <summary>
        /// Creates a <see cref="LabelStyle"/> with random colors.
        /// </summary>
        /// <param name="dataColumn">
        /// The name of the column containing the labelling data.
        /// </param>
        /// <param name="alpha">
        /// The level of opacity of the random colors.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="LabelStyle"/> class with random colors.
        /// </returns>
        public static LabelStyle GetRandom(string dataColumn, byte alpha)
        {
            // The brush and the outline pen get two independent random colours at the given alpha;
            // the pen is built with thickness 0 through the five-argument constructor.
            return new LabelStyle(dataColumn, new GeoFont(), new GeoSolidBrush(GeoColor.GetRandom(alpha)), GeoColor.GetRandom(alpha), 0);
        }

        /// <summary>
        /// Creates a <see cref="LabelStyle"/> with random opaque colors.
        /// </summary>
        /// <param name="dataColumn">
        /// The name of the column containing the labelling data.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="LabelStyle"/> class with random colors.
        /// </returns>
        public static LabelStyle GetRandom(string dataColumn)
        {
            return GetRandom(dataColumn, 255);
        }

        /// <summary>
        /// Gets all column names that are necessary for the label to be drawn.
        /// </summary>
        /// <returns>all column names that are necessary for the label to be drawn.</returns>
        public Collection<string> GetRequiredColumns()
        {
            // Returns the columns in the order their tokens first appear, each listed once.
            var requiredColumns = new Collection<string>();
            // With no DataColumn nothing is required, which later leaves the label text empty
            // unless a GottenFieldValue handler supplies one.
            if (string.IsNullOrEmpty(this.dataColumn))
            {
                return requiredColumns;
            }

            // Any '[' makes DataColumn a template; each '[' is expected to have a ']' after it,
            // since a token is read from the first '[' to the first ']'.
            if (this.dataColumn.Contains('['))
            {
                var labeling = dataColumn;
                while (labeling.Contains('['))
                {
                    // Example: "[Name] ([Code])" gives startIndex 1 and the first ']' at 5, so
                    // Substring(1, 4) is "Name"; removing "[Name]" leaves " ([Code])", and the
                    // next pass yields "Code".
                    var startIndex = labeling.IndexOf('[') + 1;
                    var requiredColumnName = labeling.Substring(startIndex, labeling.IndexOf(']') - startIndex);
                    // Replace removes every occurrence of the token, so a column named twice is
                    // listed once and each pass shrinks the string.
                    labeling = labeling.Replace(string.Format("[{0}]", requiredColumnName), string.Empty);
                    requiredColumns.Add(requiredColumnName);
                }
            }
            else
            {
                // A name without brackets is itself the single required column.
                requiredColumns.Add(dataColumn);
            }

            return requiredColumns;
        }

        /// <summary>
        /// Makes a thumbnail-sized image from the <see cref="LabelStyle"/> for magnifying it.
        /// </summary>
        /// <param name="size">The size of the thumbnail.</param>
        /// <returns>thumbnail image to show.</returns>
        public override GeoImage GetThumbnail(GeoSize size)
        {
            // Draws one sample label on a blank image of the requested size, with a renderer whose
            // bound equals the pixel size.
            GeoImage result = new GeoImage(size.Width, size.Height);
            using (Renderer renderer = Renderer.Open(result, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter))
            {
                renderer.DrawingQuality = DrawingQuality.HighQualityForLabel;
                GeoAlignment tempAlignment = this.Alignment;
                // Centre alignment puts the sample text over the image centre; the previous
                // alignment is put back after drawing.
                this.Alignment = GeoAlignment.Center;
                Feature feature = new Feature(new GeoPoint(size.Width * 0.5, size.Height * 0.5));
                // With a plain column name, the sample value "T" becomes the label text. A null
                // DataColumn gives an empty key and no required columns, so there is no text
                // unless a GottenFieldValue handler provides some.
                feature.FieldValues.Add(dataColumn ?? string.Empty, "T");
                DrawOneFeature(feature, renderer);
                renderer.Close();
                this.Alignment = tempAlignment;
            }

            return result;
        }

        /// <summary>
        /// Draws the features.
        /// </summary>
        /// <param name="features">The features to be drawn.</param>
        /// <param name="renderer">The renderer.</param>
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            // Features are labelled in enumeration order, and each accepted label is recorded
            // before the next feature is processed, so earlier features win duplicate and overlap
            // conflicts.
            foreach (var feature in features)
            {
                DrawOneFeature(feature, renderer);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:LabelStyle.GottenFieldValue" /> event.
        /// </summary>
        /// <param name="e">The <see cref="NorvoTix.MapKit.Symbologies.GottenFieldValueEventArgs"/> instance containing the event data.</param>
        protected virtual void OnGottenFieldValue(GottenFieldValueEventArgs e)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            var handler = GottenFieldValue;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Initializes the specified XML element with the specified state information.
        /// </summary>
        /// <param name="state">An XML element that contains the state information required to initialize the object.</param>
        public override void LoadFromXml(XElement state)
        {
            // Base state is loaded first; the element names read here match those that SaveAsXml
            // writes.
            base.LoadFromXml(state);
            // Rotation, LabelAllSegments, Mask and Icon are not read here, so they keep whatever
            // values the instance already holds.
            this.Brush = StorageHelper.ReadStorable<GeoBrush>(state, "Brush");
            this.DataColumn = StorageHelper.ReadText(state, "DataColumn");
            this.DuplicationRule = StorageHelper.ReadEnum<LabelDuplicationRule>(state, "DuplicationRule");
            this.Font = StorageHelper.ReadStorable<GeoFont>(state, "Font");
            this.ForceHorizontal = StorageHelper.ReadBoolean(state, "ForceHorizontal");
            this.MaskMargin = StorageHelper.ReadInt(state, "MaskMargin");
            this.OutlinePen = StorageHelper.ReadStorable<GeoPen>(state, "OutlinePen");
            this.OverlappingRule = StorageHelper.ReadEnum<LabelOverlappingRule>(state, "OverlappingRule");
            this.Alignment = StorageHelper.ReadEnum<GeoAlignment>(state, "Alignment");
            this.AreaLabelLocation = StorageHelper.ReadEnum<AreaLabelLocation>(state, "AreaLabelLocation");
            this.SplineType = StorageHelper.ReadEnum<LabelSplineType>(state, "SplineType");
            this.SuppressPartial = StorageHelper.ReadBoolean(state, "SuppressPartial");
            this.LineSegmentRatio = StorageHelper.ReadDouble(state, "LineSegmentRatio");
            this.WrapMode = StorageHelper.ReadEnum<LabelWrapMode>(state, "WrapMode");
        }

        /// <summary>
        /// Writes this instance as XML.
        /// </summary>
        /// <returns>
        /// An XML representation of this instance.
        /// </returns>
        public override XElement SaveAsXml()
        {
            // Starts from the base element and appends one child per setting, under the names
            // LoadFromXml expects.
            var state = base.SaveAsXml();
            StorageHelper.AppendStorable(state, "Brush", this.brush);
            StorageHelper.AppendText(state, "DataColumn", this.DataColumn);
            StorageHelper.AppendEnum(state, "DuplicationRule", this.DuplicationRule);
            StorageHelper.AppendStorable(state, "Font", this.Font);
            StorageHelper.AppendBoolean(state, "ForceHorizontal", this.ForceHorizontal);
            StorageHelper.AppendInt(state, "MaskMargin", this.MaskMargin);
            StorageHelper.AppendStorable(state, "OutlinePen", this.OutlinePen);
            StorageHelper.AppendEnum(state, "OverlappingRule", this.OverlappingRule);
            StorageHelper.AppendEnum(state, "Alignment", this.Alignment);
            StorageHelper.AppendEnum(state, "AreaLabelLocation", this.AreaLabelLocation);
            StorageHelper.AppendEnum(state, "SplineType", this.SplineType);
            StorageHelper.AppendBoolean(state, "SuppressPartial", this.SuppressPartial);
            StorageHelper.AppendDouble(state, "LineSegmentRatio", this.LineSegmentRatio);
            StorageHelper.AppendEnum(state, "WrapMode", this.WrapMode);
            return state;
        }

        /// <summary>
        /// Runs the accept, record and draw cycle for one feature's candidates; a rejected
        /// candidate leaves no entry in LabelsInAllLayers.
        /// </summary>
        private void DrawOneFeature(Feature feature, Renderer renderer)
        {
            // Required columns are recomputed for every feature, so a change to DataColumn takes
            // effect on the next draw.
            var requiredColumns = this.GetRequiredColumns();
            foreach (var labelingCandidate in this.GetLabelingCandidates(feature, requiredColumns, renderer))
            {
                // Duplication is tested before overlap, and either one skips the candidate without
                // recording it.
                if (this.CheckDuplication(labelingCandidate, renderer) || this.CheckOverlapping(labelingCandidate, renderer))
                {
                    continue;
                }

                if (this.suppressPartial)
                {
                    // The render bound is cloned because ConvertToScreen rewrites coordinates in
                    // place; converted, it becomes the pixel rectangle of the rendered area, and a
                    // mask that pokes past any edge fails Contains.
                    var screenBound = ConvertToScreen(renderer.RenderBound.Clone(), renderer).GetBound();
                    if (screenBound != null && !screenBound.Contains(labelingCandidate.ScreenArea))
                    {
                        continue;
                    }
                }
                
                // Recording the mask with its text here lets every later candidate see it in
                // duplicate and overlap tests, including the remaining candidates of this same
                // feature.
                renderer.LabelsInAllLayers[labelingCandidate.ScreenArea] = labelingCandidate.Text;

                if (this.mask != null)
                {
                    // The mask polygon is cloned so the recorded screen polygon stays in pixels
                    // while the copy is turned back into world coordinates for the fill style.
                    var drawingArea = (GeoPolygon)labelingCandidate.ScreenArea.Clone();
                    ConvertToWorld(drawingArea, renderer);
                    mask.Draw(new[] { new Feature(drawingArea) }, renderer);   
                }

                // One single-element array is reused for every text piece: one piece for a point
                // or line label, one per wrapped line for a polygon, one per character for a
                // spline label.
                var coords = new ScreenCoordinateF[1];
                foreach (var labelInfoInMask in labelingCandidate.LabelInfos)
                {
                    coords[0] = new ScreenCoordinateF(labelInfoInMask.ScreenPosition.X, labelInfoInMask.ScreenPosition.Y);
                    if (this.icon != null && this.icon.NativeImage != null)
                    {
                        var imageSize = this.icon.GetSize();
                        var imageHalfWidth = (float)imageSize.Width / 2;
                        var imageHalfHeight = (float)imageSize.Height / 2;
                        // The icon is centred on the text position and drawn only when its whole
                        // box fits inside the renderer; a 16-by-16 icon at x 5 is skipped because
                        // 5 − 8 < 0.
                        if (!(labelInfoInMask.ScreenPosition.X - imageHalfWidth < 0 || labelInfoInMask.ScreenPosition.Y - imageHalfHeight < 0
                            || labelInfoInMask.ScreenPosition.X + imageHalfWidth > renderer.Width || labelInfoInMask.ScreenPosition.Y + imageHalfHeight > renderer.Height))
                        {
                            // Subtracting half the image size from the offsets centres the icon on
                            // the text position.
                            renderer.DrawImage(this.icon, coords[0], imageSize, 0, new ScreenCoordinateF(0, 0), OffsetX - imageHalfWidth, OffsetY - imageHalfHeight, Level);
                        }
                    }

                    // Each piece carries its own angle, so spline characters follow the line while
                    // other labels share one angle.
                    renderer.DrawText(coords, labelInfoInMask.Text, this.outlinePen, this.brush, this.font, (float)labelInfoInMask.AngleInDegree, OffsetX, OffsetY, this.Level);
                }
            }
        }

        private bool CheckDuplication(LabelCandidate labelingCandidate, Renderer renderer)
        {
            var flag = false;
            switch (this.duplicationRule)
            {
                // Rejects only when the same text already sits in the same screen quadrant.
                case LabelDuplicationRule.OneDuplicationPerQuadrant:
                    flag = HasDuplicateLabelInQuadrant(renderer.LabelsInAllLayers, labelingCandidate, renderer.Width, renderer.Height);
                    break;
                // Rejects when the same text appears anywhere among the recorded labels.
                case LabelDuplicationRule.NoDuplication:
                    flag = HasDuplicateLabel(renderer.LabelsInAllLayers, labelingCandidate);
                    break;
                // Unlimited duplication, and any value not listed, never rejects.
                case LabelDuplicationRule.UnlimitedDuplication:
                default:
                    break;
            }

            return flag;
        }

        private bool CheckOverlapping(LabelCandidate labelingCandidate, Renderer renderer)
        {
            // Every rule except AllowOverlapping rejects a candidate whose mask touches or
            // intersects any recorded mask.
            return this.overlappingRule != LabelOverlappingRule.AllowOverlapping && HasOverlappingLabel(renderer.LabelsInAllLayers, labelingCandidate);
        }

        private GeoPolygon GetInclineMask(GeoPoint lowerCenterPoint, double width, double height, double angle)
        {
            // Builds the label rectangle unrotated, anchored at the middle of one long edge, then
            // rotates it about that point; angles follow GetPointFromDistanceAndDegree, where 270
            // degrees increases screen y.
            var maskAreaVertices = new GeoPoint[5];
            maskAreaVertices[0] = GetPointFromDistanceAndDegree(lowerCenterPoint, width * 0.5, 0);
            // Example: anchor (100, 50), width 40 and height 10 give (120, 50), (120, 60), (80,
            // 60), (80, 50), so the box extends from the anchor toward larger y.
            maskAreaVertices[1] = GetPointFromDistanceAndDegree(maskAreaVertices[0], height, 270);
            maskAreaVertices[2] = GetPointFromDistanceAndDegree(maskAreaVertices[1], width, 180);
            maskAreaVertices[3] = GetPointFromDistanceAndDegree(maskAreaVertices[2], height, 90);
            // Each corner moves outward by the margin in both x and y; with margin 2 the example
            // box becomes (122, 48), (122, 62), (78, 62), (78, 48).
            if (this.maskMargin != 0)
            {
                maskAreaVertices[0] = GetPointFromDistanceAndDegree(maskAreaVertices[0], this.maskMargin, 0);
                maskAreaVertices[0] = GetPointFromDistanceAndDegree(maskAreaVertices[0], this.maskMargin, 90);

                maskAreaVertices[1] = GetPointFromDistanceAndDegree(maskAreaVertices[1], this.maskMargin, 0);
                maskAreaVertices[1] = GetPointFromDistanceAndDegree(maskAreaVertices[1], this.maskMargin, 270);

                maskAreaVertices[2] = GetPointFromDistanceAndDegree(maskAreaVertices[2], this.maskMargin, 180);
                maskAreaVertices[2] = GetPointFromDistanceAndDegree(maskAreaVertices[2], this.maskMargin, 270);

                maskAreaVertices[3] = GetPointFromDistanceAndDegree(maskAreaVertices[3], this.maskMargin, 180);
                maskAreaVertices[3] = GetPointFromDistanceAndDegree(maskAreaVertices[3], this.maskMargin, 90);
            }

            // Repeating the first vertex closes the ring.
            maskAreaVertices[4] = maskAreaVertices[0];

            // The rotation pivots about the anchor, so the anchored edge keeps its midpoint while
            // the box swings with the angle.
            return ApplyMaskType(
                new[] { new GeoCoordinate(maskAreaVertices[0]), new GeoCoordinate(maskAreaVertices[1]), new GeoCoordinate(maskAreaVertices[2]), new GeoCoordinate(maskAreaVertices[3]), new GeoCoordinate(maskAreaVertices[4]) },
                new GeoCoordinate(lowerCenterPoint.X, lowerCenterPoint.Y),
                angle);
        }

        private LabelCandidate GetLabelCandidateForMultiLineIncline(LabelLineAdjuster lineLabelAdjuster, string text, Renderer renderer)
        {
            var midlinePoint = lineLabelAdjuster.MidLinePoint;
            var angle = lineLabelAdjuster.Angle;
            // Text wider than the longest segment times LineSegmentRatio gets no candidate.
            var mySize = renderer.MeasureText(text, this.font);
            if (mySize.Width > lineLabelAdjuster.LineSegmentLength * this.lineSegmentRatio)
            {
                return null;
            }

            var ratio = renderer.DotsPerInchEnlargeRatio;
            // Moves from the segment midpoint perpendicular to the line (angle + 90) by half the
            // text height plus the DPI-scaled OffsetY, then along the line by the scaled OffsetX.
            // The mask built from there extends back across the line by the full height, so with
            // zero offsets it is centred on the midpoint.
            var positionPoint = GetPointFromDistanceAndDegree(midlinePoint, (mySize.Height * 0.5) + (OffsetY * ratio), angle + 90);
            positionPoint = GetPointFromDistanceAndDegree(positionPoint, OffsetX * ratio, angle);
            var maskArea = this.GetInclineMask(positionPoint, mySize.Width, mySize.Height, angle);
            // Stepping back half the height in the angle + 270 direction gives the mask's centre,
            // which is where the text is drawn.
            var lowerLeftPoint = GetPointFromDistanceAndDegree(positionPoint, mySize.Height * 0.5, angle + 270);
            var labelInfoInMask = new LabelInfo(new ScreenCoordinateF((float)lowerLeftPoint.X, (float)lowerLeftPoint.Y), text, angle);
            var labelInfos = new Collection<LabelInfo> { labelInfoInMask };
            // The candidate's centre point is the anchor edge midpoint, which is what the quadrant
            // test compares.
            return new LabelCandidate(text, maskArea, positionPoint, labelInfos);
        }

        private LabelCandidate GetLabelCandidateForMultiLineStraight(LabelLineAdjuster lineLabelAdjuster, string text, Renderer renderer)
        {
            var translatedText = text;
            // Measures the whole text once; text that is too wide is rejected exactly as in the
            // inclined case.
            var mySize = renderer.MeasureText(translatedText, this.font);
            if (mySize.Width > lineLabelAdjuster.LineSegmentLength * this.lineSegmentRatio)
            {
                return null;
            }

            var midlinePoint = lineLabelAdjuster.MidLinePoint;
            var dpiEnlargeRatio = renderer.DotsPerInchEnlargeRatio;
            // A positive OffsetX moves the label right and a positive OffsetY moves it up, since
            // screen y grows downward.
            var pointX = midlinePoint.X + (OffsetX * dpiEnlargeRatio);
            var pointY = midlinePoint.Y - (OffsetY * dpiEnlargeRatio);
            // The corner half a box away from the offset midpoint makes GetStraightMask produce a
            // box centred on (pointX, pointY), the same point the text is drawn at.
            var descriptionLeftLow = new GeoPoint(pointX - (mySize.Width * 0.5), pointY - (mySize.Height * 0.5));
            var maskArea = this.GetStraightMask(descriptionLeftLow, mySize.Width, mySize.Height);

            var lowerLeftPoint = new ScreenCoordinateF((float)pointX, (float)pointY);
            var labelInfoInMask = new LabelInfo(lowerLeftPoint, translatedText, 0);
            var labelInfos = new Collection<LabelInfo> { labelInfoInMask };
            var labelPoint = new GeoPoint(lowerLeftPoint.X, lowerLeftPoint.Y);
            return new LabelCandidate(text, maskArea, labelPoint, labelInfos);
        }

        private LabelInfo GetLabelInfo(string text, double height, GeoPoint centerPoint, double yOffset)
        {
            // Stacks wrapped lines: each line centre lies half its own height plus yOffset (the
            // heights of all earlier lines) beyond centerPoint in the rotation + 270 direction.
            // With rotation 0, centerPoint (100, 80) and two 20-pixel lines, the centres are (100,
            // 90) and (100, 110).
            var newHeight = height * 0.5;
            var newPoint = GetPointFromDistanceAndDegree(centerPoint, newHeight + yOffset, this.rotation + 270);
            return new LabelInfo(new ScreenCoordinateF((float)newPoint.X, (float)newPoint.Y), text, this.rotation);
        }

        private Collection<LabelCandidate> GetLabelingCandidateForAllPartOfMultiline(GeoMultiLine multilineShape, string text, Renderer renderer)
        {
            var labelCandidates = new Collection<LabelCandidate>();
            foreach (var line in multilineShape.Lines)
            {
                // A line whose text does not fit yields null and is left out, so the result can be
                // empty.
                var labelCandidate = GetLabelingCandidateForOneLine(line, text, renderer);
                if (labelCandidate != null)
                {
                    labelCandidates.Add(labelCandidate);
                }
            }

            return labelCandidates;
        }

        private Collection<LabelCandidate> GetLabelingCandidateForAllPartOfMultipolygon(GeoMultiPolygon multipolygonShape, string text, Renderer renderer)
        {
            var labelCandidates = new Collection<LabelCandidate>();
            foreach (var polygon in multipolygonShape.Polygons)
            {
                var labelCandidate = GetLabelingCandidateForOnePolygon(polygon, text, renderer);
                if (labelCandidate != null)
                {
                    labelCandidates.Add(labelCandidate);
                }
            }

            return labelCandidates;
        }

        private Collection<LabelCandidate> GetLabelingCandidateForGeometryCollection(Feature feature, Renderer renderer)
        {
            // Created lazily; an empty geometry collection still returns a new empty collection,
            // never null.
            Collection<LabelCandidate> labelCandidates = null;
            var requiredColumns = this.GetRequiredColumns();
            // Works on the original feature's world geometry; each child goes back through
            // GetLabelingCandidates, which converts it to screen itself and raises
            // GottenFieldValue again for that child.
            foreach (var geometry in ((GeometryCollection)feature.Geometry).Geometries)
            {
                if (labelCandidates == null)
                {
                    labelCandidates = new Collection<LabelCandidate>();
                }

                // Children share the parent's id and field values, so the same text columns apply
                // to each.
                var feat = new Feature(geometry, feature.Id, feature.FieldValues)
                {
                    Id = feature.Id
                };
                foreach (var labelCandidateInCollection in GetLabelingCandidates(feat, requiredColumns, renderer))
                {
                    labelCandidates.Add(labelCandidateInCollection);
                }
            }

            return labelCandidates ?? new Collection<LabelCandidate>();
        }

        private LabelCandidate GetLabelingCandidateForMultiline(GeoMultiLine multilineShape, string text, Renderer renderer)
        {
            LabelCandidate labelingCandidate;
            // The adjuster picks the longest segment and adds Rotation to its angle.
            var lineLabelAdjuster = GetLineLabelAdjuster(multilineShape, this.rotation);
            // A near-zero combined angle, or ForceHorizontal, selects the straight path; the
            // inclined path handles every other case.
            if (Math.Abs(lineLabelAdjuster.Angle) < 0.000001 || this.forceHorizontal)
            {
                labelingCandidate = GetLabelCandidateForMultiLineStraight(lineLabelAdjuster, text, renderer);
            }
            else
            {
                labelingCandidate = GetLabelCandidateForMultiLineIncline(lineLabelAdjuster, text, renderer);
            }

            return labelingCandidate;
        }

        private LabelCandidate GetLabelingCandidateForMultilineSplineLabeling(GeoMultiLine multilineShape, string text, Renderer renderer)
        {
            // Only the first line is used; the caller passes a multi-line that holds one line.
            var line = multilineShape.Lines[0];
            LabelCandidate labelingCandidate = null;
            double estimatedTotalLength = 0;
            // Each character is measured alone, with spaces measured as underscores, and the
            // widths are cached for spacing the glyphs along the line; their sum estimates the
            // text length.
            var characterWidthCache = new float[text.Length];
           
            for (var i = 0; i < characterWidthCache.Length; i++)
            {
                var stringWidth = MeasureText(text[i].ToString(CultureInfo.InvariantCulture), this.font, renderer).Width;
                characterWidthCache[i] = stringWidth;
                estimatedTotalLength += stringWidth;
            }

            // The line length is compared directly with the pixel widths summed above.
            var lineLength = line.GetLength(GeoUnit.Meter, LengthUnit.Meter);
            // ForceSplining gives up when the text is longer than the whole line.
            if (this.splineType == LabelSplineType.ForceSplining && estimatedTotalLength > lineLength)
            {
                return null;
            }

            var coords = line.Coordinates;
            var maxLength = line.GetSegments().Select(s => s.GetLength()).Max();

            // Splining is used when the text is longer than the longest segment yet shorter than
            // the line, or always under ForceSplining. With segments 30, 40 and 50 (a 120-pixel
            // line), text of 60 is splined, while text of 45 fits one segment and takes the
            // straight or inclined path.
            if ((estimatedTotalLength > maxLength && estimatedTotalLength < lineLength) || this.splineType == LabelSplineType.ForceSplining)
            {
                var startPointMode = StartPointMode.First;
                if (this.splineType == LabelSplineType.ForceSplining)
                {
                    // ForceSplining picks StartPointMode.Last when the last vertex has the smaller
                    // y, that is, when it sits higher on screen.
                    if (coords[0].Y > coords[coords.Count - 1].Y)
                    {
                        startPointMode = StartPointMode.Last;
                    }
                }
                else
                {
                    // Standard splining picks StartPointMode.Last when the last vertex has the
                    // smaller x.
                    if (coords[0].X > coords[coords.Count - 1].X)
                    {
                        startPointMode = StartPointMode.Last;
                    }
                }

                // The text is centred along the line, so the first point lies (lineLength −
                // textLength) / 2 in from the start. With a 120-pixel line and characters 10, 20
                // and 30 wide, the points fall at 30, 40, 60 and 90.
                var start = line.GetPoint((lineLength - estimatedTotalLength) / 2, LengthUnit.Meter, GeoUnit.Meter, startPointMode);
                var coordinates = new Collection<GeoPoint> { start };
                var charStartX = (lineLength - estimatedTotalLength) * 0.5;
                double charStartY = 0;
                for (var charIndex = 0; charIndex < text.Length; charIndex++)
                {
                    // charStartY accumulates character widths, so each new point marks the end of
                    // one character and the start of the next.
                    charStartY += characterWidthCache[charIndex];
                    var point = line.GetPoint(charStartX + charStartY, LengthUnit.Meter, GeoUnit.Meter, startPointMode);
                    // A point that GetPoint cannot produce is left out of the list.
                    if (point != null)
                    {
                        coordinates.Add(point);
                    }
                }

                // Consecutive points bracket one character each and are handed to the
                // per-character overload.
                labelingCandidate = this.GetLabelingCandidateForMultilineSplineLabeling(coordinates, text, renderer);
            }
            else
            {
                // Text that fits within one segment, or that is longer than the whole line under
                // standard splining, falls back to single-string placement.
                labelingCandidate = this.GetLabelingCandidateForMultiline(multilineShape, text, renderer);
            }

            return labelingCandidate;
        }

        private LabelCandidate GetLabelingCandidateForMultilineSplineLabeling(IList<GeoPoint> coordinates, string text, Renderer renderer)
        {
            var labelInfos = new Collection<LabelInfo>();
            var maskRegionCollection = new Collection<GeoPolygon>();
            // Character i is placed between points i and i + 1, so the number of characters drawn
            // is one less than the number of points.
            for (var i = 0; i < coordinates.Count - 1; i++)
            {
                var midPoint = GetMiddlePoint(coordinates[i], coordinates[i + 1]);
                // forceDirectionUp keeps the angle pointing from point i toward point i + 1 even
                // when they run right to left, so each glyph turns with the direction of travel.
                var angle = GetAngleFromTwoVertices(new GeoCoordinate(coordinates[i]), new GeoCoordinate(coordinates[i + 1]), true);
                var charSize = renderer.MeasureText(text[i].ToString(CultureInfo.InvariantCulture), this.font);
                var width = charSize.Width;
                var height = charSize.Height;
                // Each character is positioned like an inclined line label: lifted half its height
                // plus the scaled OffsetY off the line, shifted along it by the scaled OffsetX,
                // and drawn at its mask's centre.
                var symbolPoint = GetPointFromDistanceAndDegree(midPoint, (height * 0.5) + (OffsetY * renderer.DotsPerInchEnlargeRatio), angle + 90);
                symbolPoint = GetPointFromDistanceAndDegree(symbolPoint, OffsetX * renderer.DotsPerInchEnlargeRatio, angle);
                var charMaskArea = this.GetInclineMask(symbolPoint, width, height, angle);
                maskRegionCollection.Add(charMaskArea);

                var lowerLeftPoint = GetPointFromDistanceAndDegree(symbolPoint, height * 0.5, angle + 270);
                var labelInfoInMask = new LabelInfo(new ScreenCoordinateF((float)lowerLeftPoint.X, (float)lowerLeftPoint.Y), text[i].ToString(CultureInfo.InvariantCulture), angle);
                labelInfos.Add(labelInfoInMask);
            }

            // The convex hull of all character masks serves as the label's single mask for overlap
            // and duplicate tests, and the centroid of its bound is the candidate centre.
            var maskArea = new GeoPolygon(new GeoMultiPolygon(maskRegionCollection).GetConvexHull());
            return new LabelCandidate(text, maskArea, maskArea.GetBound().GetCentroid(), labelInfos);
        }

        private Collection<LabelCandidate> GetLabelingCandidateForMultipoint(GeoMultiPoint multipoint, string text, Renderer renderer)
        {
            var labelCandidates = new Collection<LabelCandidate>();
            // Each point is labelled on its own; null results are dropped.
            foreach (var point in multipoint.Points)
            {
                var labelCandidate = GetLabelingCandidateForOnePoint(point, text, renderer);
                if (labelCandidate != null)
                {
                    labelCandidates.Add(labelCandidate);
                }
            }

            return labelCandidates;
        }

        private Collection<LabelCandidate> GetLabelingCandidateForMultipolygon(GeoMultiPolygon multipolygonShape, string text, Renderer renderer)
        {
            if (!labelAllSegments)
            {
                return GetLabelingCandidateForOnePartOfMultipolygon(multipolygonShape, text, renderer);
            }

            return GetLabelingCandidateForAllPartOfMultipolygon(multipolygonShape, text, renderer);
        }

        private LabelCandidate GetLabelingCandidateForOneLine(GeoLine line, string text, Renderer renderer)
        {
            LabelCandidate labelingCandidate;
            // Wrapping the line lets the helpers that take multi-lines also serve a single line.
            var lineToBeLabeled = new GeoMultiLine();
            lineToBeLabeled.Lines.Add(line);
            if (this.splineType == LabelSplineType.StandardSplining || this.splineType == LabelSplineType.ForceSplining)
            {
                labelingCandidate = this.GetLabelingCandidateForMultilineSplineLabeling(lineToBeLabeled, text, renderer);    
            }
            else
            {
                labelingCandidate = this.GetLabelingCandidateForMultiline(lineToBeLabeled, text, renderer);    
            }
            
            return labelingCandidate;
        }

        private Collection<LabelCandidate> GetLabelingCandidateForOnePartOfMultiline(GeoMultiLine multilineShape, string text, Renderer renderer)
        {
            var labelCandidates = new Collection<LabelCandidate>();
            // Only the longest line, judged by GetLength, is labelled.
            var theLongestLine = GetTheLongestLineInMultiLine(multilineShape);
            var labelCandidate = GetLabelingCandidateForOneLine(theLongestLine, text, renderer);
            if (labelCandidate != null)
            {
                labelCandidates.Add(labelCandidate);
            }

            return labelCandidates;
        }

        private Collection<LabelCandidate> GetLabelingCandidateForOnePartOfMultipolygon(GeoMultiPolygon multipolygonShape, string text, Renderer renderer)
        {
            // Only the polygon with the largest bounding-box width plus height is labelled.
            var theLargestPolygon = GetTheLargestPolygonInMultiPolygon(multipolygonShape);
            var labelCandidates = new Collection<LabelCandidate>();
            var labelCandidate = GetLabelingCandidateForOnePolygon(theLargestPolygon, text, renderer);
            if (labelCandidate != null)
            {
                labelCandidates.Add(labelCandidate);
            }

            return labelCandidates;
        }

        private LabelCandidate GetLabelingCandidateForOnePoint(GeoPoint point, string text, Renderer renderer)
        {
            LabelCandidate labelCandidate;
            // A rotation within 1e-6 of zero uses the aligned straight path; any other rotation
            // centres the text on the point.
            if (Math.Abs(this.rotation) < 0.000001)
            {
                labelCandidate = GetLabelingCandidateForOnePointStraight(point, text, renderer);
            }
            else
            {
                labelCandidate = GetLabelingCandidateForOnePointIncline(point, text, renderer);
            }

            return labelCandidate;
        }

        private LabelCandidate GetLabelingCandidateForOnePointIncline(GeoPoint point, string text, Renderer renderer)
        {
            var translatedText = text;
            var charSize = renderer.MeasureText(translatedText, this.font);
            var width = charSize.Width;
            var height = charSize.Height;
            var symbolPoint = new GeoPoint(point.X, point.Y);
            // DotsPerInch / 96 scales the pixel offsets: at 192 DPI, an OffsetX of 5 shifts the
            // label by 10 pixels.
            symbolPoint = GetPointFromDistanceAndDegree(symbolPoint, height * 0.5 + OffsetY * (renderer.DotsPerInch / 96), rotation + 90);
            symbolPoint = GetPointFromDistanceAndDegree(symbolPoint, OffsetX * (renderer.DotsPerInch / 96), rotation);
            var maskArea = this.GetInclineMask(symbolPoint, width, height, rotation);
            // As with inclined line labels, the mask starts half a height beyond the point and the
            // text is drawn at its centre, so the rotated text is centred on the point plus
            // offsets.
            var lowerLeftPoint = GetPointFromDistanceAndDegree(symbolPoint, height * 0.5, rotation + 270);
            var labelInfoInMask = new LabelInfo(new ScreenCoordinateF((float)lowerLeftPoint.X, (float)lowerLeftPoint.Y), translatedText, rotation);
            var labelInfos = new Collection<LabelInfo> { labelInfoInMask };
            return new LabelCandidate(text, maskArea, lowerLeftPoint, labelInfos);
        }

        private LabelCandidate GetLabelingCandidateForOnePointStraight(GeoPoint point, string text, Renderer renderer)
        {
            var translatedText = text;
            var charSize = renderer.MeasureText(translatedText, this.font);
            var width = charSize.Width;
            var height = charSize.Height;
            // OffsetY is subtracted so that a positive value moves the label up on screen.
            var symbolPoint = new GeoPoint(point.X + OffsetX * (renderer.DotsPerInch / 96), point.Y - OffsetY * (renderer.DotsPerInch / 96));
            // The alignment turns the offset point into the text box's corner of smallest x and y.
            symbolPoint = GetNewUpperLeftPointByAlignment(symbolPoint, width, height, this.alignment);
            // This is the box centre: with CenterRight, point (100, 100) and a 40-by-10 text, it
            // is (120, 100).
            var lowerCenterPoint = new GeoPoint(symbolPoint.X + (width * 0.5), symbolPoint.Y + (height * 0.5));
            var maskArea = this.GetStraightMask(symbolPoint, width, height);
            var labelInfoInMask = new LabelInfo(new ScreenCoordinateF((float)lowerCenterPoint.X, (float)lowerCenterPoint.Y), translatedText, 0);
            var labelInfos = new Collection<LabelInfo> { labelInfoInMask };
            return new LabelCandidate(text, maskArea, lowerCenterPoint, labelInfos);
        }

        private LabelCandidate GetLabelingCandidateForOnePolygon(GeoPolygon polygon, string text, Renderer renderer)
        {
            var labelText = text;
            // Wrapping may split the text into several lines, each measured separately.
            var labelTexts = this.GetLabelTextsForWrapMode(polygon, labelText, renderer);

            var charSizes = new ScreenBoundF[labelTexts.Length];
            for (var i = 0; i < charSizes.Length; i++)
            {
                charSizes[i] = renderer.MeasureText(labelTexts[i], this.font);
            }

            double width = 0;
            double height = 0;
            // The block is as wide as its widest line and as tall as all its lines together.
            for (var i = 0; i < charSizes.Length; i++)
            {
                if (charSizes[i].Width > width)
                {
                    width = charSizes[i].Width;
                }

                height += charSizes[i].Height;
            }

            var areaLabelLocationPoint = this.GetLabelingLocationForPolygon(polygon);
            var centerPoint = new GeoPoint(renderer.Width * 0.5, renderer.Height * 0.5);
            var xGap = Math.Abs((areaLabelLocationPoint.X) - (centerPoint.X));
            var yGap = Math.Abs((areaLabelLocationPoint.Y) - (centerPoint.Y));
            // A polygon whose label point lies more than ten screen widths or heights from the
            // screen centre gets no candidate: on an 800-by-600 renderer, an x of 8500 is 8100
            // from 400, which is above 8000.
            if (xGap > renderer.Width * 10 || yGap > renderer.Height * 10)
            {
                return null;
            }

            // As in the point case, the block's anchor edge sits half the block height (plus the
            // scaled OffsetY) above the label point in the rotated frame, so the mask is centred
            // on the label point.
            var lowerCenterPoint = GetPointFromDistanceAndDegree(areaLabelLocationPoint, height * 0.5 + OffsetY * (renderer.DotsPerInch / 96), this.rotation + 90);
            lowerCenterPoint = GetPointFromDistanceAndDegree(lowerCenterPoint, OffsetX * (renderer.DotsPerInch / 96), this.rotation);
            var distance = 0.0;
            var labelInfos = new Collection<LabelInfo>();
            // distance sums the heights of the lines before line i, stacking each line below the
            // previous one.
            for (var i = 0; i < charSizes.Length; i++)
            {
                if (i != 0)
                {
                    distance += charSizes[i - 1].Height;
                }

                var labelInfoInMask = this.GetLabelInfo(labelTexts[i], charSizes[i].Height, lowerCenterPoint, distance);
                labelInfos.Add(labelInfoInMask);
            }

            // The mask is built from the same anchor as the lines and covers the whole block.
            var maskArea = this.GetInclineMask(lowerCenterPoint, width, height, this.rotation);
            // The candidate centre is the label point before any offsets are applied.
            return new LabelCandidate(text, maskArea, areaLabelLocationPoint, labelInfos);
        }

        private Collection<LabelCandidate> GetLabelingCandidates(Feature feature, Collection<string> requiredColumns, Renderer renderer)
        {
            var labelCandidates = new Collection<LabelCandidate>();
            var labelingSeed = string.Empty;
            // A plain column name reads its value directly and trims it; if the feature lacks that
            // column, the seed text stays empty.
            if (requiredColumns.Count == 1 && feature.FieldValues.ContainsKey(this.DataColumn))
            {
                labelingSeed = feature.FieldValues[this.DataColumn].Trim();
            }
            else if (requiredColumns.Count > 1 || (requiredColumns.Count == 1 && this.dataColumn.Contains('[')))
            {
                // Template path: every [Column] token is replaced by that column's trimmed value,
                // or removed when the feature lacks the column. "[Name] ([Code])" with Name "Oak "
                // and no Code becomes "Oak ()".
                var tempValue = this.dataColumn;
                requiredColumns.ForEach(requiredColumn =>
                {
                    if (feature.FieldValues.ContainsKey(requiredColumn))
                    {
                        tempValue = tempValue.Replace(string.Format("[{0}]", requiredColumn), feature.FieldValues[requiredColumn].Trim());
                    }
                    else
                    {
                        tempValue = tempValue.Replace(string.Format("[{0}]", requiredColumn), string.Empty);
                    }
                });

                labelingSeed = tempValue.Trim();
            }

            // Handlers see the assembled text and the feature and may change the text before
            // placement.
            var e = new GottenFieldValueEventArgs(labelingSeed, feature);
            this.OnGottenFieldValue(e);
            var text = e.RequestingFieldValue;
            // Null or empty text ends labelling of this feature before any geometry work is done.
            if (string.IsNullOrEmpty(text))
            {
                return labelCandidates;
            }

            // The geometry is cloned because ConvertToScreen changes coordinates in place; the
            // feature's own geometry stays in world units.
            var screen = ConvertToScreen(feature.Geometry.Clone(), renderer);
            // Geometry types with no case here leave the returned collection empty.
            switch (feature.Geometry.WellKnownType)
            {
                case WellKnownType.Point:
                {
                    var labelCandidate = this.GetLabelingCandidateForOnePoint((GeoPoint)screen, text, renderer);
                    if (labelCandidate != null)
                    {
                        labelCandidates.Add(labelCandidate);
                    }

                    break;
                }
                case WellKnownType.MultiPoint:
                {
                    labelCandidates = this.GetLabelingCandidateForMultipoint((GeoMultiPoint)screen, text, renderer);
                    break;
                }

                case WellKnownType.LineString:
                {
                    // A single line is wrapped into a multi-line so one routine handles the whole
                    // line family.
                    var multiline = new GeoMultiLine();
                    multiline.Lines.Add((GeoLine)screen);
                    labelCandidates = this.GetLabelingCandidatesForMultiline(multiline, text, renderer);
                    break;
                }

                case WellKnownType.MultiLineString:
                    {
                        labelCandidates = this.GetLabelingCandidatesForMultiline((GeoMultiLine)screen, text, renderer);
                        break;
                    }

                case WellKnownType.Polygon:
                {
                    // A single polygon is wrapped into a multipolygon so one routine handles the
                    // whole polygon family.
                    var multiPolygon = new GeoMultiPolygon();
                    multiPolygon.Polygons.Add((GeoPolygon)screen);
                    labelCandidates = this.GetLabelingCandidateForMultipolygon(multiPolygon, text, renderer);
                    break;
                }

                case WellKnownType.MultiPolygon:
                {
                    labelCandidates = this.GetLabelingCandidateForMultipolygon((GeoMultiPolygon)screen, text, renderer);
                    break;
                }

                case WellKnownType.GeometryCollection:
                {
                    // The collection path passes the feature with its world geometry, not the
                    // converted copy, because each child is converted again on re-entry.
                    labelCandidates = this.GetLabelingCandidateForGeometryCollection(feature, renderer);
                    break;
                }
            }

            return labelCandidates;
        }

        private Collection<LabelCandidate> GetLabelingCandidatesForMultiline(GeoMultiLine multilineShape, string text, Renderer renderer)
        {
            if (!this.labelAllSegments)
            {
                return this.GetLabelingCandidateForOnePartOfMultiline(multilineShape, text, renderer);
            }

            return this.GetLabelingCandidateForAllPartOfMultiline(multilineShape, text, renderer);
        }

        /// <summary>
        /// Finds a label point for a polygon, preferring one that lies inside it.
        /// </summary>
        private GeoPoint GetLabelingLocationForPolygon(GeoPolygon polygon)
        {
            GeoPoint result;
            switch (areaLabelLocation)
            {
                case AreaLabelLocation.CentroidOfBound:
                    result = polygon.GetBound().GetCentroid();
                    break;
                default:
                    result = polygon.GetCentroid();
                    break;
            }

            // A NaN coordinate from either centroid method falls back to the first outer-ring
            // vertex.
            if (double.IsNaN(result.X) || double.IsNaN(result.Y))
            {
                result = new GeoPoint(polygon.OuterRing.Coordinates[0]);
            }

            var point = result;

            var bound = polygon.GetBound();
            // A centroid can lie outside a concave or holed polygon. Points halfway between it and
            // each side of the bound are then tried in order: the UpperLeft.Y side, the
            // LowerRight.X side, the LowerRight.Y side and the UpperLeft.X side. The first point
            // inside wins; if none is inside, the original point is kept.
            if (!IsPointInsidePolygon(polygon, result, bound))
            {
                var leftX = bound.UpperLeft.X;
                var upperY = bound.UpperLeft.Y;
                var rightX = bound.LowerRight.X;
                var lowerY = bound.LowerRight.Y;
                // Example: a point at (50, 50) in a bound spanning x 0 to 100 gives a LowerRight.X
                // candidate of (75, 50) and an UpperLeft.X candidate of (25, 50).
                var upperMidPoint = GetMiddlePoint(new GeoPoint(result.X, upperY), result);
                var rightMidPoint = GetMiddlePoint(new GeoPoint(rightX, result.Y), result);
                var lowerMidPoint = GetMiddlePoint(new GeoPoint(result.X, lowerY), result);
                var leftMidPoint = GetMiddlePoint(new GeoPoint(leftX, result.Y), result);
                if (IsPointInsidePolygon(polygon, upperMidPoint, bound))
                {
                    point = upperMidPoint;
                }
                else if (IsPointInsidePolygon(polygon, rightMidPoint, bound))
                {
                    point = rightMidPoint;
                }
                else if (IsPointInsidePolygon(polygon, lowerMidPoint, bound))
                {
                    point = lowerMidPoint;
                }
                else if (IsPointInsidePolygon(polygon, leftMidPoint, bound))
                {
                    point = leftMidPoint;
                }
            }

            return point;
        }

        private string[] GetLabelTextsForWrapMode(GeoPolygon polygon, string text, Renderer renderer)
        {
            var justForceWrap = false;
            switch(this.wrapMode)
            {
                // AutoWrap splits only when the one-line text is wider than the polygon's bound;
                // 150 pixels of text in a 100-pixel-wide polygon is split.
                case LabelWrapMode.AutoWrap:
                    var bound = polygon.GetBound();
                    if (renderer.MeasureText(text, this.font).Width > bound.Width)
                    {
                        justForceWrap = true;
                    }
                    break;
                // ForceWrap always splits; NoWrap and any other value keep a single line.
                case LabelWrapMode.ForceWrap:
                    justForceWrap = true;
                    break; 
            }

            var result = new[] { text };
            if (justForceWrap)
            {
                result = SplitString(text);
            }

            return result;
        }

        /// <summary>
        /// Describes a multi-line by its longest segment.
        /// </summary>
        private LabelLineAdjuster GetLineLabelAdjuster(GeoMultiLine multilineShape, double rotationAngle)
        {
            // Scans every segment of every line for the longest one; the comparison is strict, so
            // the first of equally long segments wins.
            var maxLength = double.MinValue;
            var startVertexIndexOfLongestSegment = 0;
            int longestLineIndex = 0;
            for (var lineIndex = 0; lineIndex < multilineShape.Lines.Count; lineIndex++)
            {
                var segments = multilineShape.Lines[lineIndex].GetSegments().ToArray();
                for (int segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
                {
                    var segment = segments[segmentIndex];
                    var length = segment.GetLength();
                    if (length <= maxLength)
                    {
                        continue;
                    }

                    maxLength = length;
                    longestLineIndex = lineIndex;
                    // Stores the index of the segment's end vertex, taking segment k to join
                    // Coordinates[k] and Coordinates[k + 1].
                    startVertexIndexOfLongestSegment = segmentIndex + 1;
                }
            }

            var vertex1 = multilineShape.Lines[longestLineIndex].Coordinates[startVertexIndexOfLongestSegment - 1];
            var vertex2 = multilineShape.Lines[longestLineIndex].Coordinates[startVertexIndexOfLongestSegment];
            MakeCoordinatesWestToEast(ref vertex1, ref vertex2);
            // The segment angle, computed without forceDirectionUp, plus the style rotation
            // becomes the label angle.
            var angle = GetAngleFromTwoVertices(vertex1, vertex2) + rotationAngle;
            // The adjuster carries the segment midpoint, the segment length (used for the width
            // limit) and the final angle.
            return new LabelLineAdjuster(GetMiddlePoint(vertex1, vertex2), maxLength, angle);
        }

        private GeoPolygon GetSimpleInclineMask(GeoPoint upperCenterPoint, double width, double height, double angle)
        {
            var maskAreaVertices = new GeoPoint[5];
            maskAreaVertices[0] = GetPointFromDistanceAndDegree(upperCenterPoint, width * 0.5, angle);
            maskAreaVertices[1] = GetPointFromDistanceAndDegree(maskAreaVertices[0], height, angle + 270);
            maskAreaVertices[2] = GetPointFromDistanceAndDegree(maskAreaVertices[1], width, angle + 180);
            maskAreaVertices[3] = GetPointFromDistanceAndDegree(maskAreaVertices[2], height, angle + 90);
            if (this.maskMargin != 0)
            {
                maskAreaVertices[0] = GetPointFromDistanceAndDegree(maskAreaVertices[0], this.maskMargin, angle);
                maskAreaVertices[0] = GetPointFromDistanceAndDegree(maskAreaVertices[0], this.maskMargin, angle + 90);

                maskAreaVertices[1] = GetPointFromDistanceAndDegree(maskAreaVertices[1], this.maskMargin, angle);
                maskAreaVertices[1] = GetPointFromDistanceAndDegree(maskAreaVertices[1], this.maskMargin, angle + 270);

                maskAreaVertices[2] = GetPointFromDistanceAndDegree(maskAreaVertices[2], this.maskMargin, angle + 180);
                maskAreaVertices[2] = GetPointFromDistanceAndDegree(maskAreaVertices[2], this.maskMargin, angle + 270);

                maskAreaVertices[3] = GetPointFromDistanceAndDegree(maskAreaVertices[3], this.maskMargin, angle + 180);
                maskAreaVertices[3] = GetPointFromDistanceAndDegree(maskAreaVertices[3], this.maskMargin, angle + 90);
            }

            maskAreaVertices[4] = maskAreaVertices[0];
            var result = new GeoPolygon();
            foreach (var point in maskAreaVertices)
            {
                result.OuterRing.Coordinates.Add(new GeoCoordinate((float)point.X, (float)point.Y));
            }

            return result;
        }

        private GeoPolygon GetStraightMask(GeoPoint lowerLeftPoint, double width, double height)
        {
            // Turns the box's smallest-x corner into the midpoint of that edge, so GetInclineMask
            // with angle 0 yields the axis-aligned box spanning width to the right and height
            // toward larger y.
            var lowerCenterPoint = new GeoPoint(lowerLeftPoint.X + (width / 2), lowerLeftPoint.Y);
            return this.GetInclineMask(lowerCenterPoint, width, height, 0);
        }

        private static GeoPoint ConvertToScreen(GeoPoint point, Renderer renderer)
        {
            // Converts in place and returns the same instance; callers clone first when the
            // original must survive.
            point.X = ConvertToScreenX(point.X, renderer);
            point.Y = ConvertToScreenY(point.Y, renderer);
            return point;
        }

        private static GeoLine ConvertToScreen(GeoLine line, Renderer renderer)
        {
            foreach (var coordinate in line.Coordinates)
            {
                coordinate.X = ConvertToScreenX(coordinate.X, renderer);
                coordinate.Y = ConvertToScreenY(coordinate.Y, renderer);
            }

            return line;
        }

        private static GeoPolygon ConvertToScreen(GeoPolygon polygon, Renderer renderer)
        {
            // The outer ring and every inner ring are converted in place and assigned back.
            polygon.OuterRing = ConvertToScreen(polygon.OuterRing, renderer);
            for (var ringIndex = 0; ringIndex < polygon.InnerRings.Count; ringIndex++)
            {
                polygon.InnerRings[ringIndex] = ConvertToScreen(polygon.InnerRings[ringIndex], renderer);
            }

            return polygon;
        }

        private static GeoPolygon ConvertToWorld(GeoPolygon polygon, Renderer renderer)
        {
            // The inverse of ConvertToScreenX and ConvertToScreenY, applied in place to every
            // outer- and inner-ring vertex: with MinX 1000 and ResolutionX 2, pixel x 50 maps back
            // to world x 1100.
            Action<GeoCoordinate, Renderer> toWorld = (v, r) =>
            {
                v.X = r.RenderBound.MinX + (v.X * r.ResolutionX);
                v.Y = r.RenderBound.MaxY - (v.Y * r.ResolutionY);
            };

            foreach (var vertex in polygon.OuterRing.Coordinates.Concat(polygon.InnerRings.SelectMany(r => r.Coordinates)))
            {
                toWorld(vertex, renderer);
            }

            return polygon;
        }

        private static GeoRing ConvertToScreen(GeoRing ring, Renderer renderer)
        {
            foreach (var coordinate in ring.Coordinates)
            {
                coordinate.X = ConvertToScreenX(coordinate.X, renderer);
                coordinate.Y = ConvertToScreenY(coordinate.Y, renderer);
            }

            return ring;
        }

        private static GeoMultiPoint ConvertToScreen(GeoMultiPoint multiPoint, Renderer renderer)
        {
            foreach (var point in multiPoint.Points)
            {
                point.X = ConvertToScreenX(point.X, renderer);
                point.Y = ConvertToScreenY(point.Y, renderer);
            }

            return multiPoint;
        }

        private static GeoMultiLine ConvertToScreen(GeoMultiLine multiLine, Renderer renderer)
        {
            for (var lineIndex = 0; lineIndex < multiLine.Lines.Count; lineIndex++)
            {
                multiLine.Lines[lineIndex] = ConvertToScreen(multiLine.Lines[lineIndex], renderer);
            }

            return multiLine;
        }

        private static GeoMultiPolygon ConvertToScreen(GeoMultiPolygon multiPolygon, Renderer renderer)
        {
            for (var polygonIndex = 0; polygonIndex < multiPolygon.Polygons.Count; polygonIndex++)
            {
                multiPolygon.Polygons[polygonIndex] = ConvertToScreen(multiPolygon.Polygons[polygonIndex], renderer);
            }

            return multiPolygon;
        }

        private static GeometryCollection ConvertToScreen(GeometryCollection geometryCollection, Renderer renderer)
        {
            for (var geometryIndex = 0; geometryIndex < geometryCollection.Geometries.Count; geometryIndex++)
            {
                geometryCollection.Geometries[geometryIndex] = ConvertToScreen(geometryCollection.Geometries[geometryIndex], renderer);
            }

            return geometryCollection;
        }

        private static Geometry ConvertToScreen(Geometry geometry, Renderer renderer)
        {
            Geometry result = null;
            // Dispatches on WellKnownType; any type not listed throws NotSupportedException.
            switch (geometry.WellKnownType)
            {
                case WellKnownType.Point:
                    result = ConvertToScreen((GeoPoint)geometry, renderer);
                    break;
                case WellKnownType.LineString:
                    result = ConvertToScreen((GeoLine)geometry, renderer);
                    break;
                case WellKnownType.Polygon:
                    // A GeoBound that reports Polygon is cast through GeoBound to GeoPolygon
                    // before conversion.
                    result = ConvertToScreen(((geometry as GeoBound) != null) ? (GeoPolygon)(GeoBound)geometry : (GeoPolygon)geometry, renderer);
                    break;
                case WellKnownType.MultiPoint:
                    result = ConvertToScreen((GeoMultiPoint)geometry, renderer);
                    break;
                case WellKnownType.MultiLineString:
                    result = ConvertToScreen((GeoMultiLine)geometry, renderer);
                    break;
                case WellKnownType.MultiPolygon:
                    result = ConvertToScreen((GeoMultiPolygon)geometry, renderer);
                    break;
                case WellKnownType.GeometryCollection:
                    result = ConvertToScreen((GeometryCollection)geometry, renderer);
                    break;
                default:
                    throw new NotSupportedException("Unsupported Geometry Type.");
            }

            return result;
        }

        private static double ConvertToScreenX(double worldX, Renderer render)
        {
            // Divides by world units per pixel: with MinX 1000 and ResolutionX 2, world x 1100
            // becomes pixel 50.
            return (worldX - render.RenderBound.MinX) / render.ResolutionX;
        }

        private static double ConvertToScreenY(double worldY, Renderer render)
        {
            // Measured down from MaxY so that pixel y grows downward: MaxY 500, ResolutionY 2 and
            // world y 480 give pixel 10.
            return (render.RenderBound.MaxY - worldY) / render.ResolutionY;
        }

        private static double GetAngleFromTwoVertices(GeoCoordinate fromVertex, GeoCoordinate toVertex, bool forceDirectionUp = false)
        {
            double angle;
            // Near-vertical pairs, with x values within 1e-6 of each other, skip the division.
            if (Math.Abs(fromVertex.X - toVertex.X) > 0.000001) 
            {
                // The y difference is negated because screen y grows downward, which gives
                // counterclockwise-on-screen degrees: from (0, 0) to (10, −10), atan(1) gives 45.
                angle = Math.Atan((fromVertex.Y - toVertex.Y) / (toVertex.X - fromVertex.X)) * 180 / Math.PI;
                // Atan alone cannot tell direction; adding 180 when the pair runs right to left
                // makes the angle point from fromVertex toward toVertex.
                if (forceDirectionUp && fromVertex.X > toVertex.X)
                {
                    angle += 180;
                }
            }
            else
            {
                // A vertical pair gets 90 when toVertex is higher on screen and 270 otherwise.
                angle = fromVertex.Y > toVertex.Y ? 90 : 270;
            }

            angle = GeoCommonHelper.GetAngleInRange(angle);
            return angle;
        }

        private static GeoPoint GetPointFromDistanceAndDegree(GeoPoint point, double distance, double angle)
        {
            var radAngle = (angle * Math.PI) / 180;

            var x = point.X + (distance * Math.Cos(radAngle));
            // Moves distance pixels at angle degrees, with y subtracted so that 90 points up on
            // screen: from (10, 10), distance 5 at 90 gives (10, 5) and at 270 gives (10, 15).
            var y = point.Y - (distance * Math.Sin(radAngle));
            return new GeoPoint(x, y);
        }

        private static ScreenBoundF MeasureText(string text, GeoFont font, Renderer renderer)
        {
            // Spaces are measured as underscores, so a space measured on its own gets the width of
            // a visible glyph.
            var measuredText = text.Replace(' ', '_');
            return renderer.MeasureText(measuredText, font);
        }

        private static void MakeCoordinatesWestToEast(ref GeoCoordinate vertexWest, ref GeoCoordinate vertexEast)
        {
            // Swaps the two references only when the first vertex has the larger x.
            if (vertexWest.X <= vertexEast.X)
            {
                return;
            }

            var tempCoord = vertexWest;
            vertexWest = vertexEast;
            vertexEast = tempCoord;
        }

        private static GeoPoint GetMiddlePoint(GeoCoordinate fromVertex, GeoCoordinate toVertex)
        {
            return GetMiddlePoint(
                fromVertex.X,
                fromVertex.Y,
                toVertex.X,
                toVertex.Y);
        }

        private static GeoPoint GetMiddlePoint(GeoPoint fromVertex, GeoPoint toVertex)
        {
            return GetMiddlePoint(
                fromVertex.X,
                fromVertex.Y,
                toVertex.X,
                toVertex.Y);
        }

        private static GeoPoint GetMiddlePoint(double x1, double y1, double x2, double y2)
        {
            var midX = (x1 + x2) * 0.5;
            var midY = (y1 + y2) * 0.5;
            return new GeoPoint(midX, midY);
        }

        private static GeoPoint GetNewUpperLeftPointByAlignment(GeoPoint upperLeftPoint, double width, double height, GeoAlignment placementOfPoint)
        {
            var x = upperLeftPoint.X;
            var y = upperLeftPoint.Y;
            GeoPoint point = null;
            // Returns the box corner of smallest x and y; "Upper" places the box above the point
            // on screen and "Right" places it to the right. For an anchor at (100, 100) and a
            // 40-by-10 box, UpperRight gives (100, 90) and Center gives (80, 95).
            switch (placementOfPoint)
            {
                case GeoAlignment.UpperRight:
                    point = new GeoPoint(x, y - height);
                    break;
                case GeoAlignment.CenterRight:
                    point = new GeoPoint(x, y - (height * 0.5));
                    break;
                case GeoAlignment.LowerRight:
                    point = new GeoPoint(x, y);
                    break;
                case GeoAlignment.UpperLeft:
                    point = new GeoPoint(x - width, y - height);
                    break;
                case GeoAlignment.CenterLeft:
                    point = new GeoPoint(x - width, y - (height * 0.5));
                    break;
                case GeoAlignment.LowerLeft:
                    point = new GeoPoint(x - width, y);
                    break;
                case GeoAlignment.UpperCenter:
                    point = new GeoPoint(x - (width * 0.5), y - height);
                    break;
                case GeoAlignment.Center:
                    point = new GeoPoint(x - (width * 0.5), y - (height * 0.5));
                    break;
                case GeoAlignment.LowerCenter:
                    point = new GeoPoint(x - (width * 0.5), y);
                    break;
                default:
                    // Any alignment value not listed throws NotSupportedException.
                    throw new NotSupportedException("Unsupported Alignment.");
            }

            return point;
        }

        private static GeoCoordinate GetVertexByRotation(GeoCoordinate startPoint, GeoCoordinate pivot, double angleInRadian)
        {
            // Standard rotation of startPoint about pivot by angleInRadian; on screen, where y
            // grows downward, a positive angle turns the point clockwise.
            var vertexX = ((startPoint.X - pivot.X) * Math.Cos(angleInRadian)) - ((startPoint.Y - pivot.Y) * Math.Sin(angleInRadian)) + pivot.X;
            var vertexY = ((startPoint.X - pivot.X) * Math.Sin(angleInRadian)) + ((startPoint.Y - pivot.Y) * Math.Cos(angleInRadian)) + pivot.Y;
            return new GeoCoordinate(vertexX, vertexY);
        }

        private static GeoPolygon GetTheLargestPolygonInMultiPolygon(GeoMultiPolygon multiPolygon)
        {
            // A single polygon is returned without computing any bounds.
            if (multiPolygon.Polygons.Count == 1)
            {
                return multiPolygon.Polygons[0];
            }
            
            // Size is judged by bound width plus height; OrderByDescending is stable, so the first
            // of equally sized polygons wins.
            return multiPolygon.Polygons.OrderByDescending(p =>
            {
                var bound = p.GetBound();
                return (bound.Width + bound.Height);
            }).First();
        }

        private static GeoLine GetTheLongestLineInMultiLine(GeoMultiLine multiLine)
        {
            if (multiLine.Lines.Count == 1)
            {
                return multiLine.Lines[0];
            }

            // Picks the longest line by GetLength; ties keep the earlier line.
            return multiLine.Lines.OrderByDescending(l => l.GetLength()).First();
        }

        private static bool IsInRange(double value, double start, double end)
        {
            // Inclusive range test that accepts the bounds in either order: IsInRange(5, 10, 0) is
            // true.
            return value >= start && value <= end || value <= start && value >= end;
        }

        private static bool HasDuplicateCoordinate(IEnumerable<GeoCoordinate> coordinates, GeoCoordinate coordinate)
        {
            // Coordinates within 1e-12 on both axes count as equal, so a ray crossing exactly
            // through a vertex shared by two segments is counted once.
            return coordinates.Any(c => Math.Abs(c.X - coordinate.X) < 1.0E-12 && Math.Abs(c.Y - coordinate.Y) < 1.0E-12);
        }

        private static bool HasDuplicateLabel(Dictionary<GeoPolygon, string> labelCandidates, LabelCandidate currentLabelCandidate)
        {
            // Ordinal, case-sensitive text match anywhere among the recorded labels; a null
            // dictionary means no duplicate.
            return labelCandidates != null && labelCandidates.Any(l => l.Value.Equals(currentLabelCandidate.Text, StringComparison.Ordinal));
        }

        private static bool HasDuplicateLabelInQuadrant(Dictionary<GeoPolygon, string> labelCandidates, LabelCandidate currentLabelCandidate, double screenWidth, double screenHeight)
        {
            if (labelCandidates == null)
            {
                return false;
            }

            var hasDuplication = false;
            // The screen is cut into four quadrants at half its width and half its height.
            var screenHalfWidth = screenWidth * 0.5;
            var screenHalfHeight = screenHeight * 0.5;
            foreach (var labelingCandidateInAll in labelCandidates)
            {
                if (string.CompareOrdinal(labelingCandidateInAll.Value, currentLabelCandidate.Text) == 0)
                {
                    var polygon = labelingCandidateInAll.Key;
                    var exampleCenterPoint = polygon.GetBound().GetCentroid();
                    var currentCenterPoint = currentLabelCandidate.ScreenCenter;
                    // A recorded label's centre is the centroid of its mask bound. The comparisons
                    // are strict, so a centre exactly on a dividing line matches no quadrant. On
                    // 800 by 600, centres (100, 100) and (300, 250) share the upper-left quadrant;
                    // (100, 100) and (500, 100) do not.
                    if (currentCenterPoint.X < screenHalfWidth && exampleCenterPoint.X < screenHalfWidth && currentCenterPoint.Y < screenHalfHeight && exampleCenterPoint.Y < screenHalfHeight)
                    {
                        hasDuplication = true;
                        break;
                    }

                    if (currentCenterPoint.X > screenHalfWidth && exampleCenterPoint.X > screenHalfWidth && currentCenterPoint.Y < screenHalfHeight && exampleCenterPoint.Y < screenHalfHeight)
                    {
                        hasDuplication = true;
                        break;
                    }

                    if (currentCenterPoint.X > screenHalfWidth && exampleCenterPoint.X > screenHalfWidth && currentCenterPoint.Y > screenHalfHeight && exampleCenterPoint.Y > screenHalfHeight)
                    {
                        hasDuplication = true;
                        break;
                    }

                    if (currentCenterPoint.X < screenHalfWidth && exampleCenterPoint.X < screenHalfWidth && currentCenterPoint.Y > screenHalfHeight && exampleCenterPoint.Y > screenHalfHeight)
                    {
                        hasDuplication = true;
                        break;
                    }
                }
            }

            return hasDuplication;
        }

        private static bool HasOverlappingLabel(Dictionary<GeoPolygon, string> labelCandidates, LabelCandidate currentLabelCandidate)
        {
            // Any recorded mask that is not disjoint from this one counts as an overlap, including
            // a mask that merely touches it.
            return labelCandidates != null && labelCandidates.Any(l => !currentLabelCandidate.ScreenArea.Disjoints(l.Key));
        }

        private static GeoPolygon ApplyMaskType(IEnumerable<GeoCoordinate> maskAreaVertices, GeoCoordinate pivotLowerCenterPoint, double angle)
        {
            var maskArea = new GeoPolygon(maskAreaVertices);
            // An angle within 1e-6 of zero leaves the rectangle unrotated.
            if (Math.Abs(angle) < 0.000001)
            {
                return maskArea;
            }

            // Converts the angle from degrees to radians.
            var angleInRadian = 0.017453292519943295 * angle;
            var pivot = new GeoCoordinate(pivotLowerCenterPoint.X, pivotLowerCenterPoint.Y);
            for (var i = 0; i < maskArea.OuterRing.Coordinates.Count; i++)
            {
                var startCoord = maskArea.OuterRing.Coordinates[i];
                // Rotating by the negative angle turns the box counterclockwise on screen,
                // matching GetPointFromDistanceAndDegree: a corner 20 pixels right of the pivot
                // ends up 20 pixels above it at 90 degrees. The mask has only an outer ring, so
                // only that ring is rotated.
                maskArea.OuterRing.Coordinates[i] = GetVertexByRotation(startCoord, pivot, -angleInRadian);
            }

            return maskArea;
        }

        private static string[] SplitString(string text)
        {
            // Splits on single spaces, so doubled spaces produce empty words, which are appended
            // to the current line.
            var element = text.Split(' ');
            var list = new List<string> { element[0] };
            for (var index = 1; index < element.Length; index++)
            {
                // A word starts a new line when it is longer than two characters, unless it is the
                // second word and follows a short first word; shorter words join the line before
                // them. "Lake of the Woods" becomes "Lake of", "the", "Woods", and "St Mary
                // Church" becomes "St Mary", "Church".
                if (element[index].Length > 2 && (element[index - 1].Length > 2 || (index > 1 && element[index - 1].Length <= 2)))
                {
                    list.Add(element[index]);
                }
                else
                {
                    list[list.Count - 1] += " " + element[index];
                }
            }

            return list.ToArray();
        }

        private static bool SimpleOverlaps(GeoAreaBase firstPolygon, GeoAreaBase secondPolygon)
        {
            var firstBound = firstPolygon.GetBound();
            var secondBound = secondPolygon.GetBound();
            return !firstBound.Disjoints(secondBound);
        }

        private static void AppendCrossingPoints(Collection<GeoCoordinate> crossingPoints, GeoRing ringShape, GeoPoint point, double secondLineEndPointX)
        {
            // Collects the distinct crossings between the ring's segments and the horizontal ray
            // from point to x = secondLineEndPointX.
            foreach (var segmentOfRing in ringShape.GetSegments())
            {
                var intersection = GetIntersectionOfLineSegments(segmentOfRing, point.X, point.Y, secondLineEndPointX);
                if (intersection != null && !HasDuplicateCoordinate(crossingPoints, intersection))
                {
                    crossingPoints.Add(intersection);
                }
            }
        }

        private static bool IsPointInsidePolygon(GeoPolygon polygon, GeoPoint point, GeoBound bound)
        {
            // A point outside the bound cannot be inside the polygon.
            if (point.Disjoints(bound))
            {
                return false;
            }

            var crossingPoints = new Collection<GeoCoordinate>();
            // Inner rings are included, so a point inside a hole crosses an even number of edges.
            var rings = new[] { polygon.OuterRing }.Concat(polygon.InnerRings);
            foreach (var ring in rings)
            {
                // Extending the ray by the bound's width guarantees that it reaches past the right
                // edge.
                AppendCrossingPoints(crossingPoints, ring, point, point.X + bound.Width);
            }

            // Ray casting: an odd number of crossings means inside. A point in a plain square
            // crosses only the right edge once, so it is inside; zero crossings means outside.
            return crossingPoints.Count != 0 && !(Math.IEEERemainder(crossingPoints.Count, 2) == 0);
        }

        private static GeoCoordinate GetIntersectionOfLineSegments(GeoLineSegment segment1, double segment2X1, double segment2Y1, double segement2X2)
        {
            var segment1X1 = segment1.X1;
            var segment1X2 = segment1.X2;
            var segment1Y1 = segment1.Y1;
            var segment1Y2 = segment1.Y2;
            var segment2X22 = segment2X1;
            var segment2X12 = segement2X2;
            // A horizontal segment has no single crossing with the horizontal ray, so it returns
            // null.
            if (segment1Y1 != segment1Y2) 
            {
                // The segment is expressed as x in terms of y, so the slope is dx / dy and the
                // intercept is x at y = 0.
                var segment1Slope = (segment1X2 - segment1X1) / (segment1Y2 - segment1Y1);
                var segment1Yintercept = segment1X1 - (segment1Slope * segment1Y1);
                var segment2y = segment2Y1;
                // This is x where the segment reaches the ray's y: segment (10, 0)–(10, 20) and a
                // ray from (5, 10) to x 105 give slope 0, intercept 10 and a crossing at (10, 10).
                var segment2x = (segment1Slope * segment2y) + segment1Yintercept;
                // Inclusive checks keep the crossing within the segment's y and x spans and within
                // the ray's x span.
                if (IsInRange(segment2y, segment1Y1, segment1Y2) && IsInRange(segment2x, segment1X1, segment1X2) && IsInRange(segment2x, segment2X22, segment2X12))
                {
                    return new GeoCoordinate(segment2x, segment2y);
                }
            }

            return null;
        }
    }
}
