/*
 * Turns feature attribute values into map text labels and saves and loads its settings as XML. For
 * each feature, Draw builds the text from DataColumn, which is either one column name or a
 * template of [column] names. It lets GottenFieldValue handlers replace that text and projects a
 * clone of the geometry to screen pixels. It then computes label candidates, each a screen
 * rectangle plus text positions and angles. Points, lines (straight, along the longest segment, or
 * splined per character) and polygons take separate placement paths. Candidates pass duplication,
 * overlap and visibility checks against the renderer's LabelsInAllLayers, and accepted ones are
 * recorded there before drawing, so later labels on that renderer see them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    public partial class LabelStyle : Style, IColumnRequirable
    {
        /// <summary>
        /// Occurs when a field value is gotten.
        /// </summary>
        public event EventHandler<GottenFieldValueEventArgs> GottenFieldValue;

        /// <summary>
        /// Margin in pixels added to every side of each rectangle built by the four-argument
        /// CreateRectangleMask. It therefore widens the areas used for overlap and duplication
        /// tests as well as the drawn mask. Zero skips the margin step.
        /// </summary>
        private int maskMargin;
        /// <summary>
        /// Label angle in degrees, counter-clockwise on screen. For lines it is added to the
        /// longest segment's angle. For points and polygons it is the angle itself, and a value
        /// within 0.000001 of zero selects the unrotated point path, which is the only one that
        /// honours Alignment.
        /// </summary>
        private double rotation;
        /// <summary>
        /// Multiplier on the longest segment's length that straight and following line labels must
        /// fit within. With the default 1.0, a 120-pixel label on a 100-pixel segment is rejected,
        /// while a ratio of 1.5 lets it through.
        /// </summary>
        private double lineSegmentRatio;
        /// <summary>
        /// Holds either one column name or a template such as "[NAME] [TYPE]". GetRequiredColumns
        /// and GetLabelCandidates both switch on whether it contains '['.
        /// </summary>
        private string dataColumn;

        /// <summary>
        /// When true, Draw drops any candidate whose screen area is not wholly inside the
        /// renderer's projected render bound.
        /// </summary>
        private bool suppressPartial;
        /// <summary>
        /// When true, every line of a multi-line and every polygon of a multi-polygon gets its own
        /// candidate. Otherwise only the longest line, or the polygon with the largest bound width
        /// plus height, is labelled.
        /// </summary>
        private bool labelAllSegments;
        /// <summary>
        /// Sends line labels through the straight path even when the longest segment is slanted.
        /// The text is then drawn at angle zero, but it must still fit within that segment's
        /// length.
        /// </summary>
        private bool forceHorizontal;

        private GeoFont font;
        private GeoBrush brush;
        private GeoPen outlinePen;
        /// <summary>
        /// Optional fill drawn under each accepted label's area; when null, no mask is drawn.
        /// </summary>
        private FillStyle mask;
        /// <summary>
        /// Optional image centred on each label position. When it has a native image, a position
        /// too close to an edge to show the whole icon is skipped together with its text.
        /// </summary>
        private GeoImage icon;

        /// <summary>
        /// Default uses the longest-segment path. StandardSplining and ForceSplining send single
        /// lines through GetSplineLabelInfoOnLine.
        /// </summary>
        private LabelSplineType splineType;
        /// <summary>
        /// With AutoWrap, text is split only when it is wider than the polygon's bound. ForceWrap
        /// always splits it, and any other value never does.
        /// </summary>
        private LabelWrapMode wrapMode;
        /// <summary>
        /// Read only by the unrotated point path. Rotated points, lines and polygons ignore it.
        /// </summary>
        private GeoAlignment alignment;
        /// <summary>
        /// Only AllowOverlapping skips the overlap test. Every other value rejects candidates whose
        /// area is not disjoint from a recorded label area.
        /// </summary>
        private LabelOverlappingRule overlappingRule;
        private LabelDuplicationRule duplicationRule;
        /// <summary>
        /// CentroidOfBound uses the centre of the polygon's bound. Any other value uses the
        /// polygon's own centroid, and GetCentroid then adjusts either one to lie inside.
        /// </summary>
        private AreaLabelLocation labelLocation;

        /// <summary>
        /// Initializes a new instance of the LabelStyle.
        /// </summary>
        /// <param name="dataColumn">Gets or sets the datacolumn to draw.</param>
        /// <param name="font">Gets or sets the font of the text.</param>
        /// <param name="brush">Gets or sets the brush of the text.</param>
        /// <param name="outlinePen">Gets or sets the pen of the text.</param>
        public LabelStyle(string dataColumn, GeoFont font, GeoBrush brush, GeoPen outlinePen)
        {
            // A null font becomes Arial 12 and a null brush becomes black. A null outlinePen is
            // stored as given.
            this.font = font ?? new GeoFont("Arial", 12);
            this.brush = brush ?? GeoBrushes.Black;
            this.outlinePen = outlinePen;
            this.dataColumn = dataColumn;
            // With these defaults, point labels sit to the right of their point, vertically
            // centred. Line labels must fit within the longest segment exactly.
            alignment = GeoAlignment.CenterRight;
            splineType = LabelSplineType.Default;
            lineSegmentRatio = 1.0;
            DrawingQuality = DrawingQuality.HighQualityForLabel;
            Level = RenderingLevel.Top;
        }

        /// <summary>
        /// Gets or sets the brush of the text.
        /// </summary>
        public GeoBrush Brush
        {
            get { return brush; }
            set { brush = value; }
        }

        /// <summary>
        /// Gets or sets the datacolumn to draw.
        /// </summary>
        public string DataColumn
        {
            get { return dataColumn; }
            set { dataColumn = value; }
        }

        /// <summary>  
        /// Gets the dimension type.  
        /// </summary>  
        public override DimensionType DimensionType { get => DimensionType.Hybrid; }

        /// <summary>
        /// Gets or sets the duplicatioin rule of labels.
        /// </summary>
        public LabelDuplicationRule DuplicationRule
        {
            get { return duplicationRule; }
            set { duplicationRule = value; }
        }

        /// <summary>
        /// Gets or sets the font of the text.
        /// </summary>
        public GeoFont Font
        {
            get { return font; }
            set { font = value; }
        }

        /// <summary>
        /// Gets or sets the flag value indicating whether to draw horizontally.
        /// </summary>
        public bool ForceHorizontal
        {
            get { return forceHorizontal; }
            set { forceHorizontal = value; }
        }

        /// <summary>
        /// Gets or sets the flag value indicating whether to label all line segments on a multi-line.
        /// </summary>
        public bool LabelAllSegments
        {
            get { return labelAllSegments; }
            set { labelAllSegments = value; }
        }

        /// <summary>
        /// Gets or sets the mask margins in pixel numbers.
        /// </summary>
        public int MaskMargin
        {
            get { return maskMargin; }
            set { maskMargin = value; }
        }

        /// <summary>
        /// Gets or sets the pen of the text.
        /// </summary>
        public GeoPen OutlinePen
        {
            get { return outlinePen; }
            set { outlinePen = value; }
        }

        /// <summary>
        /// Gets or sets the overlapping rule of labels.
        /// </summary>
        public LabelOverlappingRule OverlappingRule
        {
            get { return overlappingRule; }
            set { overlappingRule = value; }
        }

        /// <summary>
        /// Gets or sets the alignment of label text against location(coordinate).
        /// </summary>
        public GeoAlignment Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        /// <summary>
        /// Gets or sets the spline type of a label.
        /// </summary>
        public LabelSplineType SplineType
        {
            get { return splineType; }
            set { splineType = value; }
        }

        /// <summary>
        /// Gets or sets the flag value indicating whether to suppress a entire label when it does not fit a polygon.
        /// </summary>
        public bool SuppressPartial
        {
            get { return suppressPartial; }
            set { suppressPartial = value; }
        }

        /// <summary>
        /// Gets or sets the Rotation.
        /// </summary>
        public double Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        /// <summary>
        /// Gets or sets the line segment ratio.
        /// </summary>
        public double LineSegmentRatio
        {
            get { return lineSegmentRatio; }
            set { lineSegmentRatio = value; }
        }

        public AreaLabelLocation AreaLabelLocation { get => labelLocation; set => labelLocation = value; }

        /// <summary>
        /// Gets or sets the wrap mode of a polygon label.
        /// </summary>
        public LabelWrapMode WrapMode
        {
            get { return wrapMode; }
            set { wrapMode = value; }
        }

        /// <summary>
        /// Gets or sets the FillStyle of the mask.
        /// </summary>
        public FillStyle Mask
        {
            get { return mask; }
            set { mask = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="GeoImage"/> of the icon.
        /// </summary>
        public GeoImage Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        /// <summary>
        /// Get a LabelStyle with random values.
        /// </summary>
        /// <param name="dataColumn">The datacolumn of the label.</param>
        /// <param name="alpha">Alpha value.</param>
        /// <returns>A LabelStyle.</returns>
        public static LabelStyle GetRandom(string dataColumn, byte alpha)
        {
            // The brush colour and the second colour each come from their own GeoColor.GetRandom
            // call with the same alpha, so every call gives an independent pair of colours.
            var result = new LabelStyle(
                dataColumn,
                new GeoFont(),
                new GeoSolidBrush(GeoColor.GetRandom(alpha)),
                GeoColor.GetRandom(alpha),
                0);

            return result;
        }

        /// <summary>
        /// Get a LabelStyle with random values and 255 alpha value.
        /// </summary>
        /// <param name="dataColumn">The datacolumn of the label.</param>
        /// <returns>A LabelStyle.</returns>
        public static LabelStyle GetRandom(string dataColumn)
        {
            // Forwards with alpha 255, so both random colours are fully opaque.
            return GetRandom(dataColumn, 255);
        }

        /// <summary>
        /// Gets the required column list.
        /// </summary>
        /// <returns>Column list.</returns>
        public Collection<string> GetRequiredColumns()
        {
            // A null or empty DataColumn yields an empty collection, and GetLabelCandidates then
            // finds no text to draw.
            var collection = new Collection<string>();

            if (!string.IsNullOrEmpty(dataColumn))
            {
                if (dataColumn.Contains('['))
                {
                    var tempValue = dataColumn;
                    // Each pass takes the name between the first '[' and the first ']' and removes
                    // every "[name]" occurrence, so repeated names are listed once. For example,
                    // "[A]-[B]-[A]" yields A, then B.
                    while (tempValue.Contains('['))
                    {
                        var startIndex = tempValue.IndexOf('[') + 1;
                        var columnName = tempValue.Substring(startIndex, tempValue.IndexOf(']') - startIndex);
                        tempValue = tempValue.Replace(string.Format("[{0}]", columnName), string.Empty);
                        collection.Add(columnName);
                    }
                }
                else
                    collection.Add(dataColumn);
            }

            return collection;
        }

        /// <summary>
        /// Gets the thumb nail.
        /// </summary>
        /// <param name="size">The size of the thumb nail.</param>
        /// <returns>Image.</returns>
        public override GeoImage GetThumbnail(GeoSize size)
        {
            // The renderer's bound matches the image size in meters, so the sample point at half
            // the width and height lands in the middle of the image.
            var result = new GeoImage(size.Width, size.Height);

            using (var renderer = Renderer.Open(result, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter))
            {
                renderer.DrawingQuality = DrawingQuality.HighQualityForLabel;

                var temp = Alignment;
                // Alignment is switched to Center so the sample text is centred on the point. The
                // previous value is put back after drawing.
                Alignment = GeoAlignment.Center;

                var feature = new Feature(new GeoPoint(size.Width * 0.5, size.Height * 0.5));
                // The sample value is stored under DataColumn, which is the key the single-column
                // path of GetLabelCandidates reads.
                feature.FieldValues.Add(dataColumn, "T");
                Draw(feature, renderer);

                renderer.Close();
                Alignment = temp;
            }

            return result;
        }

        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            // Features are drawn in sequence, and each accepted label is recorded on the renderer.
            // Under the overlap and duplication rules, earlier features therefore win over later
            // ones.
            foreach (var item in features)
            {
                Draw(item, renderer);
            }
        }

        /// <summary>
        /// Raises a GottenFieldValue event.
        /// </summary>
        /// <param name="e">A GottenFieldValueEventArgs object.</param>
        protected virtual void OnGottenFieldValue(GottenFieldValueEventArgs e)
        {
            // Raised from GetLabelCandidates before placement. Handlers may change
            // RequestingFieldValue, and a null or empty value then suppresses the label. A
            // geometry collection raises it once for itself and again for each member.
            GottenFieldValue?.Invoke(this, e);
        }

        public override void LoadFromXml(XElement state)
        {
            // Base state is read first, then fourteen keys matching those written by SaveAsXml.
            // Brush, Font and OutlinePen pass null as their fallback. Rotation, LabelAllSegments,
            // Mask and Icon are not read, so they keep their current values.
            base.LoadFromXml(state);

            Brush = StorageHelper.Get<GeoBrush>(state, "Brush", null);
            DataColumn = StorageHelper.Get<string>(state, "DataColumn");
            DuplicationRule = StorageHelper.Get<LabelDuplicationRule>(state, "DuplicationRule");
            Font = StorageHelper.Get<GeoFont>(state, "Font", null);
            ForceHorizontal = StorageHelper.Get<bool>(state, "ForceHorizontal");
            MaskMargin = StorageHelper.Get<int>(state, "MaskMargin");
            OutlinePen = StorageHelper.Get<GeoPen>(state, "OutlinePen", null);
            OverlappingRule = StorageHelper.Get<LabelOverlappingRule>(state, "OverlappingRule");
            Alignment = StorageHelper.Get<GeoAlignment>(state, "Alignment");
            AreaLabelLocation = StorageHelper.Get<AreaLabelLocation>(state, "AreaLabelLocation");
            SplineType = StorageHelper.Get<LabelSplineType>(state, "SplineType");
            SuppressPartial = StorageHelper.Get<bool>(state, "SuppressPartial");
            LineSegmentRatio = StorageHelper.Get<double>(state, "LineSegmentRatio");
            WrapMode = StorageHelper.Get<LabelWrapMode>(state, "WrapMode");
        }

        public override XElement SaveAsXml()
        {
            // The key names here must stay in step with LoadFromXml. Rotation, LabelAllSegments,
            // Mask and Icon are not written.
            var result = base.SaveAsXml();

            StorageHelper.Set(result, "Brush", brush);
            StorageHelper.Set(result, "DataColumn", DataColumn);
            StorageHelper.Set(result, "DuplicationRule", DuplicationRule);
            StorageHelper.Set(result, "Font", Font);
            StorageHelper.Set(result, "ForceHorizontal", ForceHorizontal);
            StorageHelper.Set(result, "MaskMargin", MaskMargin);
            StorageHelper.Set(result, "OutlinePen", OutlinePen);
            StorageHelper.Set(result, "OverlappingRule", OverlappingRule);
            StorageHelper.Set(result, "Alignment", Alignment);
            StorageHelper.Set(result, "AreaLabelLocation", AreaLabelLocation);
            StorageHelper.Set(result, "SplineType", SplineType);
            StorageHelper.Set(result, "SuppressPartial", SuppressPartial);
            StorageHelper.Set(result, "LineSegmentRatio", LineSegmentRatio);
            StorageHelper.Set(result, "WrapMode", WrapMode);

            return result;
        }

        private void Draw(Feature f, Renderer r)
        {
            // Required columns are recomputed from DataColumn on every call, so a change to
            // DataColumn takes effect on the next feature drawn.
            var requiredColumns = GetRequiredColumns();
            var labelCandidates = GetLabelCandidates(f, requiredColumns, r);

            // Checks run in the order duplication, overlap, visibility. A failing check skips only
            // that candidate.
            foreach (var item in labelCandidates)
            {
                if (IsDuplication(item, r))
                    continue;

                if (OverlapsWithExistingText(item, r))
                    continue;

                if (suppressPartial)
                {
                    // The render bound is cloned because GetScreenBoundArea converts coordinates
                    // in place; once projected, it gives the visible area in pixels.
                    var displayableArea = GetScreenBoundArea(r.RenderBound.Clone(), r).GetBound();
                    if (displayableArea != null && !displayableArea.Contains(item.ScreenArea))
                        continue;
                }

                // Recording happens before the mask, icon and text are drawn, and before the
                // per-position icon edge check. A candidate therefore counts as placed even if
                // that check later skips its text.
                r.LabelsInAllLayers[item.ScreenArea] = item.Text;

                if (mask != null)
                {
                    // GetScreenArea maps pixel coordinates back to world coordinates in place. A
                    // clone is converted, so the polygon stored as the dictionary key keeps its
                    // pixel values.
                    var maskArea = (GeoPolygon)item.ScreenArea.Clone();
                    GetScreenArea(maskArea, r);
                    mask.Draw(new[] { new Feature(maskArea) }, r);
                }

                // One reusable one-element array, because DrawText takes an array of positions.
                var labelPoints = new ScreenCoordinateF[1];
                // A spline candidate carries one LabelInfo per character. A wrapped polygon label
                // carries one per text line, and every other candidate carries exactly one.
                foreach (var ii in item.LabelInfos)
                {
                    labelPoints[0] = new ScreenCoordinateF(ii.ScreenPosition.X, ii.ScreenPosition.Y);

                    if (icon != null && icon.NativeImage != null)
                    {
                        var size = icon.GetSize();
                        var sizeX = (float)size.Width / 2;
                        var sizeY = (float)size.Height / 2;
                        // Example: a 16 by 16 icon needs 8 pixels on each side. A position at x 5
                        // gives 5 - 8 < 0, so it gets neither icon nor text.
                        if (ii.ScreenPosition.X - sizeX < 0 || ii.ScreenPosition.Y - sizeY < 0 || (ii.ScreenPosition.X + sizeX) > r.Width || ii.ScreenPosition.Y + sizeY > r.Height)
                            continue;

                        // Subtracting half the icon size from the offsets centres the image on the
                        // label point.
                        r.DrawImage(icon, labelPoints[0], size, 0, new ScreenCoordinateF(0, 0), OffsetX - sizeX, OffsetY - sizeY, Level);
                    }

                    r.DrawText(
                        labelPoints,
                        ii.Text,
                        outlinePen,
                        brush,
                        font,
                        (float)ii.AngleInDegree,
                        OffsetX,
                        OffsetY,
                        Level);
                }
            }
        }

        /// <summary>
        /// Returns true when the candidate must be skipped. UnlimitedDuplication and unknown rule
        /// values never skip.
        /// </summary>
        private bool IsDuplication(LabelCandidate currentLabelCandidate, Renderer renderer)
        {
            var result = false;
            switch (duplicationRule)
            {
                case LabelDuplicationRule.OneDuplicationPerQuadrant:
                    // The quadrant test splits the renderer's pixel size at its middle.
                    result = IsDuplicated(renderer.LabelsInAllLayers, currentLabelCandidate, renderer.Width, renderer.Height);
                    break;
                case LabelDuplicationRule.NoDuplication:
                    // IsNotDuplicated returns true when any recorded label already has exactly
                    // this text (ordinal comparison). NoDuplication therefore lets each text
                    // appear once per renderer.
                    result = IsNotDuplicated(renderer.LabelsInAllLayers, currentLabelCandidate);
                    break;
                case LabelDuplicationRule.UnlimitedDuplication:
                default:
                    break;
            }

            return result;
        }

        private bool OverlapsWithExistingText(LabelCandidate currentLabelCandidate, Renderer renderer)
        {
            if (overlappingRule == LabelOverlappingRule.AllowOverlapping)
                return false;

            // Any rule other than AllowOverlapping compares the candidate against every area
            // recorded so far, across all layers drawn on this renderer.
            var result = HasOverlappingLabels(renderer.LabelsInAllLayers, currentLabelCandidate);
            return result;
        }

        /// <summary>
        /// Setup a polygon that covers all vertices of the input GeoCoordinate list and rotates the polygon around the reference point.
        /// </summary>
        /// <param name="centroid">Specify the reference point of rotation.</param>
        /// <param name="widthInScreenUnit">Specify the width of rectangle mask.</param>
        /// <param name="heightInScreenUnit">Specify the height of rectangle mask.</param>
        /// <param name="rotationAngleInDegree">The counter clockwise rotation angle in degree.</param>
        /// <returns>Polygon.</returns>
        private GeoPolygon CreateRectangleMask(GeoPoint centroid, double widthInScreenUnit, double heightInScreenUnit, double rotationAngleInDegree)
        {
            // start point is upper-right
            var coordinates = new GeoPoint[5];
            // The centroid is the middle of the rectangle's top edge, not its centre. The corners
            // go right half the width, down the height (270), left the width (180) and back up
            // (90). Example: centroid (100,50), width 40, height 10 gives (120,50), (120,60),
            // (80,60), (80,50).
            coordinates[0] = MoveToAngularDist(centroid, widthInScreenUnit * 0.5, 0);
            coordinates[1] = MoveToAngularDist(coordinates[0], heightInScreenUnit, 270);
            coordinates[2] = MoveToAngularDist(coordinates[1], widthInScreenUnit, 180);
            coordinates[3] = MoveToAngularDist(coordinates[2], heightInScreenUnit, 90);

            // A nonzero margin pushes each corner outward along both sides it meets, growing the
            // width and the height by twice the margin.
            if (maskMargin != 0)
            {
                coordinates[0] = MoveToAngularDist(coordinates[0], maskMargin, 0);
                coordinates[0] = MoveToAngularDist(coordinates[0], maskMargin, 90);

                coordinates[1] = MoveToAngularDist(coordinates[1], maskMargin, 0);
                coordinates[1] = MoveToAngularDist(coordinates[1], maskMargin, 270);

                coordinates[2] = MoveToAngularDist(coordinates[2], maskMargin, 180);
                coordinates[2] = MoveToAngularDist(coordinates[2], maskMargin, 270);

                coordinates[3] = MoveToAngularDist(coordinates[3], maskMargin, 180);
                coordinates[3] = MoveToAngularDist(coordinates[3], maskMargin, 90);
            }
            // The first corner is repeated to close the ring.
            coordinates[4] = coordinates[0];

            var pgnCoordinates = new GeoCoordinate[5];
            pgnCoordinates[0] = new GeoCoordinate(
                coordinates[0].X,
                coordinates[0].Y);

            pgnCoordinates[1] = new GeoCoordinate(
                coordinates[1].X,
                coordinates[1].Y);

            pgnCoordinates[2] = new GeoCoordinate(
                coordinates[2].X,
                coordinates[2].Y);

            pgnCoordinates[3] = new GeoCoordinate(
                coordinates[3].X,
                coordinates[3].Y);

            pgnCoordinates[4] = new GeoCoordinate(
                coordinates[4].X,
                coordinates[4].Y);

            // Rotation is about the same top-edge midpoint and follows the on-screen
            // counter-clockwise convention of MoveToAngularDist.
            var pgn = CreateRotatedPolygon(pgnCoordinates, new GeoCoordinate(centroid.X, centroid.Y), rotationAngleInDegree);
            return pgn;
        }

        private LabelCandidate GetLabelInfoOnFollowingLine(LabelLineAdjuster lineAdjuster, string text, Renderer renderer)
        {
            LabelCandidate result = null;
            var baseline = lineAdjuster.MidLinePoint;
            var labelAngle = lineAdjuster.Angle;

            var lineLabelSize = renderer.MeasureText(text, font);
            // Returns null when the text is wider than the segment length times lineSegmentRatio,
            // so callers drop that line.
            if (lineLabelSize.Width > lineAdjuster.LineSegmentLength * lineSegmentRatio)
                return result;

            var ratioForDotPerInch = renderer.DotsPerInchEnlargeRatio;
            // Moving up (angle + 90) by half the text height plus the scaled OffsetY, then along
            // the segment by the scaled OffsetX, gives the top-edge midpoint that
            // CreateRectangleMask expects. With zero offsets, the rectangle straddles the segment
            // midpoint, half above and half below it.
            var sLabelCenter = MoveToAngularDist(baseline, (lineLabelSize.Height / 2) + (this.OffsetY * ratioForDotPerInch), labelAngle + 90);
            sLabelCenter = MoveToAngularDist(sLabelCenter, ratioForDotPerInch * this.OffsetX, labelAngle);

            var lableArea = CreateRectangleMask(sLabelCenter, lineLabelSize.Width, lineLabelSize.Height, labelAngle);
            // Stepping back down by half the height gives the text position. With zero offsets
            // this is the segment midpoint itself, which is also the centre of the label
            // rectangle.
            var lineLabelUpperLeft = MoveToAngularDist(sLabelCenter, lineLabelSize.Height / 2, labelAngle + 270);
            var labelInfo = new LabelInfo(new ScreenCoordinateF((float)lineLabelUpperLeft.X, (float)lineLabelUpperLeft.Y), text, labelAngle);

            var l = new Collection<LabelInfo>() { labelInfo };
            result = new LabelCandidate(text, lableArea, sLabelCenter, l);

            return result;
        }

        private LabelCandidate GetLabelInfoOnStraightLine(LabelLineAdjuster lineAdjuster, string text, Renderer renderer)
        {
            LabelCandidate result = null;

            var textWithoutUnderscore = text;
            var lineLabelSize = renderer.MeasureText(textWithoutUnderscore, font);
            // The width is checked against the slanted segment's length even though the text is
            // drawn horizontally.
            if (lineLabelSize.Width > lineAdjuster.LineSegmentLength * lineSegmentRatio)
            {
                return result;
            }

            var baseline = lineAdjuster.MidLinePoint;
            // OffsetY is subtracted because screen Y grows downward, so a positive OffsetY moves
            // the label up.
            var labelLocationX = baseline.X + OffsetX * renderer.DotsPerInchEnlargeRatio;
            var labelLocationY = baseline.Y - OffsetY * renderer.DotsPerInchEnlargeRatio;
            // The rectangle's upper-left corner is half the text size up and to the left of the
            // label point, so the area is centred on that point at angle zero. Example: point
            // (200,100) and text 60 by 12 give corner (170,94) and an area spanning x 170–230, y
            // 94–106.
            var lableLocation = new GeoPoint(
                labelLocationX - lineLabelSize.Width * 0.5,
                labelLocationY - lineLabelSize.Height * 0.5);
            var labelArea = CreateRectangleMask(lableLocation, lineLabelSize.Width, lineLabelSize.Height);
            var labelLocation = new ScreenCoordinateF((float)labelLocationX, (float)labelLocationY);
            var labelInfo = new LabelInfo(labelLocation, textWithoutUnderscore, 0);

            var l = new Collection<LabelInfo>() { labelInfo };
            result = new LabelCandidate(text, labelArea, new GeoPoint(labelLocation.X, labelLocation.Y), l);

            return result;
        }

        private LabelInfo GetLabelPosition(string text, double lineSegmentLength, GeoPoint locationOfLabelOnLine, double offset)
        {
            // Steps down (Rotation + 270) by half of the given length plus the offset. Callers
            // pass one text line's height and the total height of the lines above it, so each
            // point lands at the mid-height of its own line band.
            var offsetEndUpperLeft = MoveToAngularDist(locationOfLabelOnLine, (lineSegmentLength) / 2 + offset, Rotation + 270);
            var result = new LabelInfo(new ScreenCoordinateF((float)offsetEndUpperLeft.X, (float)offsetEndUpperLeft.Y), text, Rotation);

            return result;
        }

        private Collection<LabelCandidate> GetMultiLabelInfoOnMultiLines(GeoMultiLine geomtry, string text, Renderer renderer)
        {
            var result = new Collection<LabelCandidate>();
            // Each line is labelled on its own, and lines whose text does not fit return null and
            // are left out.
            foreach (var item in geomtry.Lines)
            {
                var lineResult = GetSingleLabelInfoOnSingleLine(item, text, renderer);
                if (lineResult != null)
                {
                    result.Add(lineResult);
                }
            }

            return result;
        }

        private Collection<LabelCandidate> GetMultiLabelInfoOnMultiPolygons(GeoMultiPolygon geomtry, string text, Renderer renderer)
        {
            var result = new Collection<LabelCandidate>();
            // One candidate per polygon is produced. Polygons whose chosen centroid lies far
            // off-screen return null and are left out.
            foreach (var item in geomtry.Polygons)
            {
                var polyResult = GetSingleLabelInfoOnSinglePolygon(item, text, renderer);
                if (polyResult != null)
                {
                    result.Add(polyResult);
                }
            }

            return result;
        }

        private Collection<LabelCandidate> GetMultiLabelInfoOnGeometryCollection(Feature feature, Renderer renderer)
        {
            Collection<LabelCandidate> result = new Collection<LabelCandidate>();
            var requiredColumns = GetRequiredColumns();
            var gc = (GeometryCollection)feature.Geometry;

            foreach (var item in gc.Geometries)
            {
                // An empty collection yields an empty list.
                if (result == null)
                    result = new Collection<LabelCandidate>();

                // Each member geometry becomes its own feature with the parent's field values and
                // Id, and goes back through GetLabelCandidates. That call clones and projects it,
                // and nested collections recurse the same way.
                var f = new Feature(item, feature.FieldValues) { Id = feature.Id };
                var collection = GetLabelCandidates(f, requiredColumns, renderer);
                foreach (var ii in collection)
                {
                    result.Add(ii);
                }
            }

            return result;
        }

        private LabelCandidate GetSingleLabelInfoOnSingleLine(GeoMultiLine geomtry, string text, Renderer renderer)
        {
            LabelCandidate result;
            var lineAdjuster = GetLongestLineSegment(geomtry, rotation);
            // Rotation is already included in the angle, so a horizontal segment with nonzero
            // rotation takes the following path. ForceHorizontal always takes the straight path.
            if (Math.Abs(lineAdjuster.Angle) < 0.000001 || this.forceHorizontal)
            {
                result = GetLabelInfoOnStraightLine(lineAdjuster, text, renderer);
            }
            else
            {
                result = GetLabelInfoOnFollowingLine(lineAdjuster, text, renderer);
            }

            return result;
        }

        private LabelCandidate GetSplineLabelInfoOnLine(GeoMultiLine geomtry, string text, Renderer renderer)
        {
            // Only the first line is used; both callers pass a multi-line holding a single line.
            var line = geomtry.Lines[0];
            var totalTextWidth = 0d;
            var charWidths = new float[text.Length];
            for (var i = 0; i < charWidths.Length; i++)
            {
                // Each character is measured alone through GetStringSizeInPixel, which measures
                // spaces as underscores.
                var charWidth = GetStringSizeInPixel(text[i].ToString(), font, renderer).Width;
                charWidths[i] = charWidth;
                totalTextWidth += charWidth;
            }

            // Coordinates are already in pixels and are read as meters, so the line length is a
            // pixel distance comparable with the measured text widths.
            var lineLength = line.GetLength(GeoUnit.Meter, LengthUnit.Meter);
            // ForceSplining gives up only when the whole text is longer than the whole line.
            if (splineType == LabelSplineType.ForceSplining && totalTextWidth > lineLength)
            {
                return null;
            }

            LabelCandidate result;
            var longestSegmentLength = line.GetSegments().Select(s => s.GetLength()).Max();
            // Example with a longest segment of 100 and a line of 300: a 150-pixel text spans
            // several segments and is splined. A 90-pixel text fits one segment and falls back to
            // the longest-segment path. A 350-pixel text under StandardSplining also falls back,
            // and is then rejected because 350 exceeds 100 times the default ratio.
            if ((totalTextWidth > longestSegmentLength && totalTextWidth < lineLength) || splineType == LabelSplineType.ForceSplining)
            {
                // The walk starts from one end of the line. Under ForceSplining it starts from the
                // end with the smaller Y (higher on screen); otherwise it starts from the end with
                // the smaller X.
                var startPointMode = StartPointMode.First;
                if (splineType == LabelSplineType.ForceSplining)
                {
                    if (line.Coordinates[0].Y > line.Coordinates[line.Coordinates.Count - 1].Y)
                    {
                        startPointMode = StartPointMode.Last;
                    }
                }
                else if (line.Coordinates[0].X > line.Coordinates[line.Coordinates.Count - 1].X)
                {
                    startPointMode = StartPointMode.Last;
                }

                // The text is centred along the line. With a line of 200 and text of 80, the first
                // point is 60 from the starting end, and each later point adds one character
                // width, ending at 140.
                var startPoint = line.GetPoint((lineLength - totalTextWidth) / 2, LengthUnit.Meter, GeoUnit.Meter, startPointMode);
                var charPositions = new Collection<GeoPoint>() { startPoint };
                var startDistance = (lineLength - totalTextWidth) * 0.5;
                var distance = 0d;
                for (var i = 0; i < text.Length; i++)
                {
                    distance += charWidths[i];
                    var charPosition = line.GetPoint(startDistance + distance, LengthUnit.Meter, GeoUnit.Meter, startPointMode);
                    // Null points are skipped, and GetLabelInfoOnSpline places one character per
                    // consecutive pair of points, so a missing point drops one character slot.
                    if (charPosition != null)
                    {
                        charPositions.Add(charPosition);
                    }
                }

                result = GetLabelInfoOnSpline(charPositions, text, renderer);
            }
            else
            {
                result = GetSingleLabelInfoOnSingleLine(geomtry, text, renderer);
            }

            return result;
        }

        private LabelCandidate GetLabelInfoOnSpline(IList<GeoPoint> coordinates, string text, Renderer renderer)
        {
            var labelInfos = new Collection<LabelInfo>();
            var charAreas = new Collection<GeoPolygon>();
            // Character i sits between points i and i+1 at that pair's angle, built with the same
            // top-edge-midpoint rectangle as the single-label paths. GetAngle is circular here, so
            // a pair running right to left gives an angle near 180 and keeps the characters in
            // travel order.
            for (var i = 0; i < coordinates.Count - 1; i++)
            {
                var charCenter = MidPoint(coordinates[i], coordinates[i + 1]);
                var angle = GetAngle(new GeoCoordinate(coordinates[i]), new GeoCoordinate(coordinates[i + 1]), true);
                var charSize = renderer.MeasureText(text[i].ToString(), font);
                double charWidth = charSize.Width;
                double charHeight = charSize.Height;

                var charPosition = MoveToAngularDist(charCenter, charHeight * 0.5 + OffsetY * renderer.DotsPerInchEnlargeRatio, angle + 90);
                charPosition = MoveToAngularDist(charPosition, OffsetX * renderer.DotsPerInchEnlargeRatio, angle);
                charAreas.Add(CreateRectangleMask(charPosition, charWidth, charHeight, angle));

                var charUpperLeft = MoveToAngularDist(charPosition, charHeight * 0.5, angle + 270);
                labelInfos.Add(new LabelInfo(new ScreenCoordinateF((float)charUpperLeft.X, (float)charUpperLeft.Y), text[i].ToString(), angle));
            }

            var charAreasPolygon = new GeoMultiPolygon(charAreas);
            // The candidate's area is the convex hull of all character rectangles, and its screen
            // centre is the middle of that hull's bound.
            var labelArea = new GeoPolygon(charAreasPolygon.GetConvexHull());
            return new LabelCandidate(text, labelArea, labelArea.GetBound().GetCentroid(), labelInfos);
        }

        private LabelCandidate GetSingleLabelInfoOnSingleLine(GeoLine geomtry, string text, Renderer renderer)
        {
            LabelCandidate result;
            // The line is wrapped in a multi-line because the spline and longest-segment methods
            // both take that type.
            var geoMultiLine = new GeoMultiLine();
            geoMultiLine.Lines.Add(geomtry);

            if (splineType == LabelSplineType.StandardSplining || splineType == LabelSplineType.ForceSplining)
            {
                result = GetSplineLabelInfoOnLine(geoMultiLine, text, renderer);
            }
            else
            {
                result = GetSingleLabelInfoOnSingleLine(geoMultiLine, text, renderer);
            }

            return result;
        }

        private Collection<LabelCandidate> GetSingleLabelInfoOnLongestLine(GeoMultiLine geomtry, string text, Renderer renderer)
        {
            var result = new Collection<LabelCandidate>();

            // Only the longest line by GetLength is labelled. The result holds zero or one
            // candidate.
            var geoLine = GetLongestLine(geomtry);
            var lineResult = GetSingleLabelInfoOnSingleLine(geoLine, text, renderer);
            if (lineResult != null)
            {
                result.Add(lineResult);
            }

            return result;
        }

        private Collection<LabelCandidate> GetSingleLabelInfoOnSinglePolygon(GeoMultiPolygon geomtry, string text, Renderer renderer)
        {
            // The polygon is chosen by GetLargestPolygon. The result holds zero or one candidate.
            var polygon = GetLargestPolygon(geomtry);
            var result = new Collection<LabelCandidate>();

            var lineResult = GetSingleLabelInfoOnSinglePolygon(polygon, text, renderer);
            if (lineResult != null)
            {
                result.Add(lineResult);
            }

            return result;
        }

        private LabelCandidate GetLabelInfomationOrMaskGeometrycc(GeoPoint centroid, string text, Renderer renderer)
        {
            LabelCandidate result;
            // A rotation within 0.000001 of zero uses the alignment-aware path. Any other rotation
            // ignores Alignment and centres the text on the point along the rotated direction.
            if (Math.Abs(rotation) < 0.000001)
            {
                result = GetLabelInfomationOrMaskGeometry(centroid, text, renderer);
            }
            else
            {
                result = GetLabelInfomationOrMaskGeometryWithRotation(centroid, text, renderer);
            }

            return result;
        }

        private LabelCandidate GetLabelInfomationOrMaskGeometryWithRotation(GeoPoint centroid, string text, Renderer renderer)
        {
            var textWithoutUnderscore = text;
            var textAreaSize = renderer.MeasureText(textWithoutUnderscore, font);
            var widthInScreenUnit = textAreaSize.Width;
            var heightInScreenUnit = textAreaSize.Height;

            var textStartPoint = new GeoPoint(centroid.X, centroid.Y);
            // Offsets here scale by DotsPerInch / 96, so at 192 DPI an OffsetY of 5 moves 10
            // pixels. Moving up by half the height, then applying the offsets, gives the
            // rectangle's top-edge midpoint.
            textStartPoint = MoveToAngularDist(textStartPoint, heightInScreenUnit * 0.5 + (OffsetY * (renderer.DotsPerInch / 96d)), rotation + 90);
            textStartPoint = MoveToAngularDist(textStartPoint, OffsetX * (renderer.DotsPerInch / 96d), rotation);
            var labelArea = CreateRectangleMask(textStartPoint, widthInScreenUnit, heightInScreenUnit, rotation);

            // Stepping back down by half the height gives the text position, which equals the
            // original point when both offsets are zero.
            var textPosition = MoveToAngularDist(textStartPoint, heightInScreenUnit * 0.5, rotation + 270);
            var labelInfo = new LabelInfo(new ScreenCoordinateF((float)textPosition.X, (float)textPosition.Y), textWithoutUnderscore, rotation);

            var l = new Collection<LabelInfo> { labelInfo };
            var result = new LabelCandidate(text, labelArea, textPosition, l);

            return result;
        }

        private LabelCandidate GetLabelInfomationOrMaskGeometry(GeoPoint centroid, string text, Renderer renderer)
        {
            var textWithoutUnderscore = text;
            var textAreaSize = renderer.MeasureText(textWithoutUnderscore, font);
            var widthInScreenUnit = textAreaSize.Width;
            var heightInScreenUnit = textAreaSize.Height;

            // Offsets scale by DotsPerInch / 96, and OffsetY is subtracted so that a positive
            // value moves the label up on screen.
            var textStartPoint = new GeoPoint(
                centroid.X + OffsetX * (renderer.DotsPerInch / 96d),
                centroid.Y - OffsetY * (renderer.DotsPerInch / 96d));

            // After the alignment shift, textStartPoint is the upper-left corner of the text box.
            // Example: point (100,100), text 40 by 10 and CenterRight give (100,95). The area then
            // spans x 100–140 and y 95–105, and the text centre is (120,100).
            textStartPoint = OffsetScreenPointByAlignment(textStartPoint, widthInScreenUnit, heightInScreenUnit, alignment);

            // we don't want to use rounded value. Instead, we need to use the exact center location.
            var stringCenter = new GeoPoint(textStartPoint.X + (widthInScreenUnit * 0.5), textStartPoint.Y + (heightInScreenUnit * 0.5));
            var labelArea = CreateRectangleMask(textStartPoint, widthInScreenUnit, heightInScreenUnit);
            var labelInfo = new LabelInfo(new ScreenCoordinateF((float)stringCenter.X, (float)stringCenter.Y), textWithoutUnderscore, 0);

            var l = new Collection<LabelInfo> { labelInfo };
            var result = new LabelCandidate(text, labelArea, stringCenter, l);

            return result;
        }

        private LabelCandidate GetSingleLabelInfoOnSinglePolygon(GeoPolygon geomtry, string text, Renderer renderer)
        {
            var labelText = text;
            var strings = GetLinesOfText(geomtry, labelText, renderer);
            var stringSizes = new ScreenBoundF[strings.Length];

            // Each wrapped line is measured separately, so the block can be sized and each line
            // placed.
            for (var i = 0; i < stringSizes.Length; i++)
            {
                stringSizes[i] = renderer.MeasureText(strings[i], font);
            }

            // The block's width is that of its widest line, and its height is the sum of all line
            // heights.
            double totalWidth = 0;
            double totalHeight = 0;
            for (var i = 0; i < stringSizes.Length; i++)
            {
                if (stringSizes[i].Width > totalWidth)
                {
                    totalWidth = stringSizes[i].Width;
                }

                totalHeight += stringSizes[i].Height;
            }

            var centroid = GetCentroid(geomtry);

            var screenCenter = new GeoPoint(renderer.Width * 0.5, renderer.Height * 0.5);
            var disX = Math.Abs(centroid.X - screenCenter.X);
            var disY = Math.Abs(centroid.Y - screenCenter.Y);
            // Example: on an 800 by 600 renderer, a centroid at x 9000 is 8600 from the centre,
            // more than 8000, so no label is produced.
            if (disX > renderer.Width * 10 || disY > renderer.Height * 10)
            {
                return null;
            }

            // Moving up by half the total height centres the text block vertically on the
            // centroid, before the offsets are applied.
            var textStartPoint = MoveToAngularDist(centroid, totalHeight * 0.5 + (OffsetY * (renderer.DotsPerInch / 96d)), rotation + 90);
            textStartPoint = MoveToAngularDist(textStartPoint, OffsetX * (renderer.DotsPerInch / 96d), rotation);

            var offset = 0d;
            var textPositions = new Collection<LabelInfo>();
            // Example with line heights 10, 10, 10: the start is 15 above the centroid, and the
            // three lines land 10 above it, on it, and 10 below it.
            for (var i = 0; i < stringSizes.Length; i++)
            {
                if (i != 0)
                {
                    offset += stringSizes[i - 1].Height;
                }

                var labelInfo = GetLabelPosition(strings[i], stringSizes[i].Height, textStartPoint, offset);
                textPositions.Add(labelInfo);
            }

            // One rectangle covers the whole block and is rotated with it, so overlap tests treat
            // the wrapped label as a unit.
            var labelArea = CreateRectangleMask(textStartPoint, totalWidth, totalHeight, rotation);
            return new LabelCandidate(text, labelArea, centroid, textPositions);
        }

        private Collection<LabelCandidate> GetLabelCandidates(Feature feature, Collection<string> requiredColumns, Renderer renderer)
        {
            var result = new Collection<LabelCandidate>();
            var tempValue = string.Empty;
            // The single-column path applies when there is exactly one required column and the
            // feature has DataColumn itself as a key. A plain column missing from the feature
            // leaves the text empty, so no label is drawn.
            if (requiredColumns.Count == 1 && feature.FieldValues.ContainsKey(DataColumn))
            {
                tempValue = feature.FieldValues[DataColumn].Trim();
            }
            else if (requiredColumns.Count > 1 || (requiredColumns.Count == 1 && dataColumn.Contains('[')))
            {
                tempValue = dataColumn;
                requiredColumns.ForEach(requiredColumn =>
                {
                    if (feature.FieldValues.ContainsKey(requiredColumn))
                        tempValue = tempValue.Replace(string.Format("[{0}]", requiredColumn), feature.FieldValues[requiredColumn].Trim());
                    else
                        tempValue = tempValue.Replace(string.Format("[{0}]", requiredColumn), string.Empty);
                });
                tempValue = tempValue.Trim();
            }

            var eventArgs = new GottenFieldValueEventArgs(tempValue, feature);
            OnGottenFieldValue(eventArgs);

            // The text used is whatever RequestingFieldValue holds after the handlers run.
            if (string.IsNullOrEmpty(eventArgs.RequestingFieldValue))
            {
                return result;
            }

            var requestingValue = eventArgs.RequestingFieldValue;
            // The geometry is cloned because the ConvertToDevice overloads overwrite coordinates
            // in place.
            var projectedGeometry = GetScreenBoundArea(feature.Geometry.Clone(), renderer);
            // The switch uses the original type. A single line or polygon is wrapped in its multi
            // form so that it shares the multi code path, and any type not listed yields an empty
            // list.
            switch (feature.Geometry.WellKnownType)
            {
                case WellKnownType.Point:
                    var pointResult = GetLabelInfomationOrMaskGeometrycc((GeoPoint)projectedGeometry, requestingValue, renderer);
                    if (pointResult != null)
                    {
                        result.Add(pointResult);
                    }

                    break;
                case WellKnownType.MultiPoint:
                    result = GetMultiLabelInfoOnMultiPoints((GeoMultiPoint)projectedGeometry, requestingValue, renderer);
                    break;
                case WellKnownType.LineString:
                    var geoMultiLine = new GeoMultiLine();
                    geoMultiLine.Lines.Add((GeoLine)projectedGeometry);
                    result = GetLabelInfoOnLines(geoMultiLine, requestingValue, renderer);
                    break;
                case WellKnownType.MultiLineString:
                    result = GetLabelInfoOnLines((GeoMultiLine)projectedGeometry, requestingValue, renderer);
                    break;
                case WellKnownType.Polygon:
                    var geoMultiPolygon = new GeoMultiPolygon();
                    geoMultiPolygon.Polygons.Add((GeoPolygon)projectedGeometry);
                    result = GetLabelInfoOnPolygons(geoMultiPolygon, requestingValue, renderer);
                    break;
                case WellKnownType.MultiPolygon:
                    result = GetLabelInfoOnPolygons((GeoMultiPolygon)projectedGeometry, requestingValue, renderer);
                    break;
                case WellKnownType.GeometryCollection:
                    // The unprojected feature is passed here because each member is projected
                    // separately on its recursive pass.
                    result = GetMultiLabelInfoOnGeometryCollection(feature, renderer);
                    break;
            }

            return result;
        }

        private Collection<LabelCandidate> GetMultiLabelInfoOnMultiPoints(GeoMultiPoint geomtry, string text, Renderer renderer)
        {
            var result = new Collection<LabelCandidate>();
            foreach (var item in geomtry.Points)
            {
                var pointResult = GetLabelInfomationOrMaskGeometrycc(item, text, renderer);
                if (pointResult != null)
                {
                    result.Add(pointResult);
                }
            }

            return result;
        }

        private Collection<LabelCandidate> GetLabelInfoOnLines(GeoMultiLine geomtry, string text, Renderer renderer)
        {
            // LabelAllSegments chooses between one candidate per line and a single candidate on
            // the longest line.
            var result = labelAllSegments ? GetMultiLabelInfoOnMultiLines(geomtry, text, renderer) : GetSingleLabelInfoOnLongestLine(geomtry, text, renderer);

            return result;
        }

        private Collection<LabelCandidate> GetLabelInfoOnPolygons(GeoMultiPolygon geomtry, string text, Renderer renderer)
        {
            // LabelAllSegments chooses between one candidate per polygon and a single candidate on
            // the largest polygon.
            var result = labelAllSegments ? GetMultiLabelInfoOnMultiPolygons(geomtry, text, renderer) : GetSingleLabelInfoOnSinglePolygon(geomtry, text, renderer);

            return result;
        }

        private GeoPoint GetCentroid(GeoPolygon polygon)
        {
            GeoPoint result;

            switch (labelLocation)
            {
                case AreaLabelLocation.CentroidOfBound:
                    result = polygon.GetBound().GetCentroid();
                    break;
                default:
                    result = polygon.GetCentroid();
                    break;
            }

            // A NaN centroid falls back to the first coordinate of the outer ring.
            if (double.IsNaN(result.X) || double.IsNaN(result.Y))
            {
                result = new GeoPoint(polygon.OuterRing.Coordinates[0]);
            }

            var centroid = result;

            // The chosen point is kept when the ray-casting test finds it inside the polygon.
            if (IsInsideInPolygon(polygon, result, polygon.GetBound()))
            {
                return centroid;
            }

            var bound = polygon.GetBound();
            var left = bound.UpperLeft.X;
            var top = bound.UpperLeft.Y;
            var right = bound.LowerRight.X;
            var bottom = bound.LowerRight.Y;

            // Otherwise, each candidate point lies halfway from the point toward the bound's top,
            // right, bottom or left edge, keeping the other coordinate. They are tried in that
            // order and the first one inside wins. If none is inside, the original point is
            // returned.
            var northGeoPoint = MidPoint(new GeoPoint(result.X, top), result);
            var eastGeoPoint = MidPoint(new GeoPoint(right, result.Y), result);
            var southGeoPoint = MidPoint(new GeoPoint(result.X, bottom), result);
            var westGeoPoint = MidPoint(new GeoPoint(left, result.Y), result);

            if (IsInsideInPolygon(polygon, northGeoPoint, bound))
            {
                centroid = northGeoPoint;
            }
            else if (IsInsideInPolygon(polygon, eastGeoPoint, bound))
            {
                centroid = eastGeoPoint;
            }
            else if (IsInsideInPolygon(polygon, southGeoPoint, bound))
            {
                centroid = southGeoPoint;
            }
            else if (IsInsideInPolygon(polygon, westGeoPoint, bound))
            {
                centroid = westGeoPoint;
            }

            return centroid;
        }

        private string[] GetLinesOfText(GeoPolygon polygon, string text, Renderer renderer)
        {
            var hasToWrap = false;
            switch (WrapMode)
            {
                case LabelWrapMode.AutoWrap:
                    var bound = polygon.GetBound();
                    // Both the text width and the polygon's bound width are in pixels at this
                    // stage, so they compare directly.
                    var size = renderer.MeasureText(text, font);
                    if (size.Width > bound.Width)
                        hasToWrap = true;
                    break;
                case LabelWrapMode.ForceWrap:
                    hasToWrap = true;
                    break;
            }

            var strings = new[] { text };
            if (hasToWrap)
                strings = GetLinesOfText(text);

            return strings;
        }

        private LabelLineAdjuster GetLongestLineSegment(GeoMultiLine line, double adjustRotation)
        {
            // Starting at double.MinValue means the first segment is always taken. The strict
            // comparison keeps the earliest of equally long segments.
            var maxSegmentLength = double.MinValue;
            var indexOfLine = 0;
            var indexOfLineSegment = 0;
            for (var i = 0; i < line.Lines.Count; i++)
            {
                var temp = line.Lines[i];
                var segments = temp.GetSegments().ToArray();
                for (var j = 0; j < segments.Length; j++)
                {
                    var length = segments[j].GetLength();
                    if (length > maxSegmentLength)
                    {
                        maxSegmentLength = length;
                        indexOfLine = i;
                        // j + 1 is stored so that segment j runs from Coordinates[j] to
                        // Coordinates[j + 1].
                        indexOfLineSegment = j + 1;
                    }
                }
            }

            var startCoordinate = line.Lines[indexOfLine].Coordinates[indexOfLineSegment - 1];
            var endCoordinate = line.Lines[indexOfLine].Coordinates[indexOfLineSegment];

            // After the swap, the start point is never to the right of the end point, so the
            // non-circular angle comes from the slope alone.
            SwapCoordinatesIfRtlWritingSystem(ref startCoordinate, ref endCoordinate);

            var angle = GetAngle(startCoordinate, endCoordinate);
            angle += adjustRotation;
            // The segment's midpoint is the anchor both line placement paths measure from.
            var midLinePoint = MidPoint(startCoordinate, endCoordinate);

            return new LabelLineAdjuster(midLinePoint, maxSegmentLength, angle);
        }

        private GeoPolygon CreateRectangleMask(GeoPoint position, double widthInScreenUnit, double heightInScreenUnit)
        {
            // The position is treated as the upper-left corner. It is shifted right by half the
            // width to the top-edge midpoint the four-argument overload expects, and no rotation
            // is applied.
            var center = new GeoPoint(
                 position.X + (widthInScreenUnit / 2),
                 position.Y);
            return CreateRectangleMask(center, widthInScreenUnit, heightInScreenUnit, 0);
        }

        #region Projection Helper Static Methods

        private static GeoPoint ConvertToDevice(GeoPoint point, Renderer r)
        {
            // Converts the point in place and returns the same object. Example: MinX 1000, MaxY
            // 5000 and resolution 10 map (1250,4800) to (25,20). Y is flipped, so a larger world Y
            // is higher on screen.
            point.X = ConvertXToDevice(point.X, r);
            point.Y = ConvertYToDevice(point.Y, r);
            return point;
        }

        private static GeoLine ConvertToDevice(GeoLine geomtry, Renderer r)
        {
            // Every coordinate is overwritten in place.
            foreach (var item in geomtry.Coordinates)
            {
                item.X = ConvertXToDevice(item.X, r);
                item.Y = ConvertYToDevice(item.Y, r);
            }

            return geomtry;
        }

        private static GeoPolygon ConvertToDevice(GeoPolygon geomtry, Renderer r)
        {
            // The outer ring and each inner ring are converted, and the same ring objects are
            // assigned back.
            geomtry.OuterRing = ConvertToDevice(geomtry.OuterRing, r);

            for (var i = 0; i < geomtry.InnerRings.Count; i++)
            {
                geomtry.InnerRings[i] = ConvertToDevice(geomtry.InnerRings[i], r);
            }

            return geomtry;
        }

        private static GeoPolygon GetScreenArea(GeoPolygon geomtry, Renderer r)
        {
            // This is the inverse of ConvertXToDevice and ConvertYToDevice. With the same numbers,
            // (25,20) becomes (1250,4800) again.
            Action<GeoCoordinate, Renderer> projectCoordinateToDevice = (v, rr) =>
            {
                v.X = rr.RenderBound.MinX + (v.X * rr.ResolutionX);
                v.Y = rr.RenderBound.MaxY - (v.Y * rr.ResolutionY);
            };

            // Outer and inner ring coordinates are all changed in place.
            foreach (var coordinate in geomtry.OuterRing.Coordinates.Concat(geomtry.InnerRings.SelectMany(ii => ii.Coordinates)))
                projectCoordinateToDevice(coordinate, r);

            return geomtry;
        }

        private static GeoRing ConvertToDevice(GeoRing geomtry, Renderer r)
        {
            // Every coordinate is overwritten in place.
            foreach (var item in geomtry.Coordinates)
            {
                item.X = ConvertXToDevice(item.X, r);
                item.Y = ConvertYToDevice(item.Y, r);
            }

            return geomtry;
        }

        private static GeoMultiPoint ConvertToDevice(GeoMultiPoint geomtry, Renderer r)
        {
            // Every point is overwritten in place.
            foreach (var item in geomtry.Points)
            {
                item.X = ConvertXToDevice(item.X, r);
                item.Y = ConvertYToDevice(item.Y, r);
            }

            return geomtry;
        }

        private static GeoMultiLine ConvertToDevice(GeoMultiLine geomtry, Renderer r)
        {
            // Each line is converted in place and assigned back to its slot.
            for (var i = 0; i < geomtry.Lines.Count; i++)
            {
                geomtry.Lines[i] = ConvertToDevice(geomtry.Lines[i], r);
            }

            return geomtry;
        }

        private static GeoMultiPolygon ConvertToDevice(GeoMultiPolygon geomtry, Renderer r)
        {
            // Each polygon is converted in place and assigned back to its slot.
            for (var i = 0; i < geomtry.Polygons.Count; i++)
            {
                geomtry.Polygons[i] = ConvertToDevice(geomtry.Polygons[i], r);
            }

            return geomtry;
        }

        private static GeometryCollection ConvertToDevice(GeometryCollection geomtry, Renderer r)
        {
            for (var i = 0; i < geomtry.Geometries.Count; i++)
            {
                // Members go through the type dispatch, so nested collections are converted
                // recursively.
                geomtry.Geometries[i] = GetScreenBoundArea(geomtry.Geometries[i], r);
            }

            return geomtry;
        }

        private static Geometry GetScreenBoundArea(Geometry geomtry, Renderer r)
        {
            var wellknowType = geomtry.WellKnownType;
            Geometry result = null;
            // The dispatch covers the seven well-known types; any other type throws
            // NotSupportedException.
            switch (wellknowType)
            {
                case WellKnownType.Point:
                    result = ConvertToDevice((GeoPoint)geomtry, r);
                    break;
                case WellKnownType.LineString:
                    result = ConvertToDevice((GeoLine)geomtry, r);
                    break;
                case WellKnownType.Polygon:
                    var bound = geomtry as GeoBound;
                    var polygon = bound != null ? (GeoPolygon)bound : (GeoPolygon)geomtry;
                    result = ConvertToDevice(polygon, r);
                    break;
                case WellKnownType.MultiPoint:
                    result = ConvertToDevice((GeoMultiPoint)geomtry, r);
                    break;
                case WellKnownType.MultiLineString:
                    result = ConvertToDevice((GeoMultiLine)geomtry, r);
                    break;
                case WellKnownType.MultiPolygon:
                    result = ConvertToDevice((GeoMultiPolygon)geomtry, r);
                    break;
                case WellKnownType.GeometryCollection:
                    result = ConvertToDevice((GeometryCollection)geomtry, r);
                    break;
                default:
                    throw new NotSupportedException("Unsupported Geometry Type.");
            }

            return result;
        }

        private static double ConvertXToDevice(double x, Renderer r)
        {
            return (x - r.RenderBound.MinX) / r.ResolutionX;
        }

        private static double ConvertYToDevice(double y, Renderer r)
        {
            return (r.RenderBound.MaxY - y) / r.ResolutionY;
        }

        private static double GetAngle(GeoCoordinate p1, GeoCoordinate p2, bool isCircular = false)
        {
            double result;
            if (Math.Abs(p1.X - p2.X) > 0.000001)
            {
                // The Y difference is reversed because screen Y grows downward. Example: (0,10) to
                // (10,0) gives atan(1), which is 45 degrees, rising to the right on screen.
                var val1 = (p1.Y - p2.Y) / (p2.X - p1.X);
                result = Math.Atan(val1) * 180 / Math.PI;

                // atan gives angle from -90 to 90. here we adopt screen coordinate, so need to change it
                if (isCircular && p1.X > p2.X)
                {
                    // With isCircular, (10,0) to (0,10) also gives 45, and 180 is then added to
                    // give 225, pointing down and to the left.
                    result += 180;
                }
            }
            else
            {
                // For a vertical pair, the result is 90 when the second point is higher on screen
                // and 270 otherwise, including when the two points are identical.
                result = p1.Y > p2.Y ? 90 : 270;
            }

            // keep angle consistent
            result = GeoCommonHelper.GetAngleInRange(result);
            return result;
        }
        #endregion

        #region GeoModel Helper Static Methods
        private static GeoPoint MoveToAngularDist(GeoPoint start, double dist, double angle)
        {
            // Angle 0 points right and 90 points up on screen. Example: (10,10) moved 5 at 90
            // becomes (10,5). A new point is returned and the start point is left unchanged.
            var rad = angle * Math.PI / 180;
            var x = start.X + (dist * Math.Cos(rad));
            var y = start.Y - (dist * Math.Sin(rad));
            return new GeoPoint(x, y);
        }

        private static void SwapCoordinatesIfRtlWritingSystem(ref GeoCoordinate start, ref GeoCoordinate end)
        {
            // Coordinates are swapped only when the start is strictly to the right; equal X keeps
            // the given order.
            if (start.X <= end.X)
                return;

            var temp = start;
            start = end;
            end = temp;
        }

        private static GeoPoint MidPoint(GeoCoordinate first, GeoCoordinate second)
        {
            return GetMidpoint(first.X, first.Y, second.X, second.Y);
        }

        private static GeoPoint MidPoint(GeoPoint first, GeoPoint second)
        {
            return GetMidpoint(first.X, first.Y, second.X, second.Y);
        }

        private static GeoPoint GetMidpoint(double ax, double ay, double bx, double by)
        {
            var centerX = (ax + bx) * 0.5;
            var centerY = (ay + by) * 0.5;
            return new GeoPoint(centerX, centerY);
        }

        private static GeoPoint OffsetScreenPointByAlignment(GeoPoint p, double width, double height, GeoAlignment align)
        {
            // Returns the upper-left corner of a width by height box placed so that the anchor
            // sits on its named side. Right keeps the box to the right of the point, Upper keeps
            // it above, and Center centres it. Example: UpperLeft gives (ax - width, ay - height),
            // a box above and to the left.
            var ax = p.X;
            var ay = p.Y;

            GeoPoint result = null;
            switch (align)
            {
                case GeoAlignment.UpperRight:
                    // upper right
                    result = new GeoPoint(ax, ay - height);
                    break;
                case GeoAlignment.CenterRight:
                    // center right
                    result = new GeoPoint(ax, ay - (height * 0.5));
                    break;
                case GeoAlignment.LowerRight:
                    // lower right
                    result = new GeoPoint(ax, ay);
                    break;
                case GeoAlignment.UpperLeft:
                    // upper left
                    result = new GeoPoint(ax - width, ay - height);
                    break;
                case GeoAlignment.CenterLeft:
                    // center left
                    result = new GeoPoint(ax - width, ay - (height * 0.5));
                    break;
                case GeoAlignment.LowerLeft:
                    // lower left
                    result = new GeoPoint(ax - width, ay);
                    break;
                case GeoAlignment.UpperCenter:
                    // upper center 
                    result = new GeoPoint(ax - (width * 0.5), ay - height);
                    break;
                case GeoAlignment.Center:
                    // center 
                    result = new GeoPoint(ax - (width * 0.5), ay - (height * 0.5));
                    break;
                case GeoAlignment.LowerCenter:
                    // lower center 
                    result = new GeoPoint(ax - (width * 0.5), ay);
                    break;
                default:
                    throw new NotSupportedException("Unsupported Alignment.");
            }

            return result;
        }

        private static ScreenBoundF GetStringSizeInPixel(string text, GeoFont textFont, Renderer renderer)
        {
            var stringForMeasure = text;
            // Each space is measured as an underscore.
            var stringWithoutUnderline = stringForMeasure.Replace(' ', '_');

            var result = renderer.MeasureText(stringWithoutUnderline, textFont);
            return result;
        }

        private static GeoPolygon CreateRotatedPolygon(GeoCoordinate[] vertexArray, GeoCoordinate rotationCenter, double rotationAngle)
        {
            // Only the outer ring is rotated. An angle within 0.000001 of zero returns the polygon
            // unrotated.
            var result = new GeoPolygon(vertexArray);
            if (Math.Abs(rotationAngle) < 0.000001)
                return result;

            var radian = (Math.PI / 180 * rotationAngle);
            var c = new GeoCoordinate(rotationCenter.X, rotationCenter.Y);
            for (var i = 0; i < result.OuterRing.Coordinates.Count; i++)
            {
                var p = result.OuterRing.Coordinates[i];
                // The angle is negated to match MoveToAngularDist. Rotating an offset of (w/2, 0)
                // by 90 gives (0, -w/2), which is directly above the centre on screen.
                result.OuterRing.Coordinates[i] = GetRotatedCoordinate(p, c, -radian);
            }

            return result;
        }

        private static GeoCoordinate GetRotatedCoordinate(GeoCoordinate p1, GeoCoordinate p2, double rotationAngle)
        {
            // Standard two-dimensional rotation of p1 about p2, with the angle in radians.
            var x = ((p1.X - p2.X) * Math.Cos(rotationAngle)) - ((p1.Y - p2.Y) * Math.Sin(rotationAngle)) + p2.X;
            var y = ((p1.X - p2.X) * Math.Sin(rotationAngle)) + ((p1.Y - p2.Y) * Math.Cos(rotationAngle)) + p2.Y;

            return new GeoCoordinate(x, y);
        }

        private static GeoPolygon GetLargestPolygon(GeoMultiPolygon multiPolygon)
        {
            // Size is ranked by bound width plus height, not by area. A 10 by 50 bound (60) beats
            // a 30 by 25 bound (55). OrderByDescending is stable, so on a tie the first polygon
            // listed wins.
            return multiPolygon.Polygons.Count == 1 ? multiPolygon.Polygons[0] :
                multiPolygon.Polygons.OrderByDescending(it =>
                {
                    var gb = it.GetBound();
                    return (gb.Width + gb.Height);
                }).First();
        }

        private static GeoLine GetLongestLine(GeoMultiLine multiline)
        {
            // On a tie the first line listed wins, and a single line is returned without
            // measuring.
            return multiline.Lines.Count == 1 ? multiline.Lines[0] : multiline.Lines.OrderByDescending(l => l.GetLength()).First();
        }

        private static bool IsInRange(double findVal, double abound, double bbound)
        {
            // The test is inclusive and accepts the two bounds in either order.
            return (findVal >= abound && findVal <= bbound) || (findVal <= abound && findVal >= bbound);
        }

        private static bool Contains(IEnumerable<GeoCoordinate> coordinates, GeoCoordinate coordinate)
        {
            // Coordinates within 1e-12 on both axes count as the same point, so a ray through a
            // shared vertex adds one crossing.
            return coordinates.Any(c => Math.Abs(c.X - coordinate.X) < 1e-12 && Math.Abs(c.Y - coordinate.Y) < 1e-12);
        }

        private static bool IsDuplicated(Dictionary<GeoPolygon, string> labelCandidates, LabelCandidate currentLabelCandidate, double width, double height)
        {
            if (labelCandidates == null)
                return false;

            var result = false;
            var halfWidth = width * 0.5;
            var halfHeight = height * 0.5;
            // Only recorded labels with exactly the same text are compared. The candidate's
            // ScreenCenter is checked against the centre of the recorded area's bound.
            foreach (var labelCandidate in labelCandidates)
            {
                if (string.CompareOrdinal(labelCandidate.Value, currentLabelCandidate.Text) != 0)
                {
                    continue;
                }

                var centroid = labelCandidate.Key.GetBound().GetCentroid();
                var textScreenCenterX = currentLabelCandidate.ScreenCenter.X;
                var textScreenCenterY = currentLabelCandidate.ScreenCenter.Y;
                // Example on 800 by 600: a recorded label centred at (100,100) and a candidate at
                // (300,250) share the upper-left quadrant, so the candidate is a duplicate. A
                // candidate at (500,250) is not. A point exactly on a half line matches no
                // quadrant.
                if (textScreenCenterX < halfWidth && centroid.X < halfWidth && textScreenCenterY < halfHeight && centroid.Y < halfHeight)
                //// 2nd quardrant
                {
                    result = true;
                    break;
                }

                if (textScreenCenterX > halfWidth && centroid.X > halfWidth && textScreenCenterY < halfHeight && centroid.Y < halfHeight)
                //// 1st quardrant
                {
                    result = true;
                    break;
                }

                if (textScreenCenterX > halfWidth && centroid.X > halfWidth && textScreenCenterY > halfHeight && centroid.Y > halfHeight)
                //// 4th quardrant
                {
                    result = true;
                    break;
                }

                if (textScreenCenterX < halfWidth && centroid.X < halfWidth && textScreenCenterY > halfHeight && centroid.Y > halfHeight)
                //// 3rd quardrant
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        private static bool IsNotDuplicated(Dictionary<GeoPolygon, string> labelCandidates, LabelCandidate currentLabelCandidate)
        {
            // Returns true when any recorded label has identical text, regardless of position.
            var result = labelCandidates != null && labelCandidates.Any(l => l.Value.Equals(currentLabelCandidate.Text, StringComparison.Ordinal));
            return result;
        }

        private static bool HasOverlappingLabels(Dictionary<GeoPolygon, string> labelCandidates, LabelCandidate currentLabelCandidate)
        {
            if (labelCandidates == null)
                return false;

            // Returns true when any recorded area is not disjoint from the candidate's area.
            var result = labelCandidates.Any(l => !currentLabelCandidate.ScreenArea.Disjoints(l.Key));
            return result;
        }

        private static string[] GetLinesOfText(string text)
        {
            var words = text.Split(' ');
            var lines = new List<string>() { words[0] };
            for (var i = 1; i < words.Length; i++)
            {
                // A word of at most two characters always joins the current line. From the third
                // word on, a longer word starts a new line. The second word starts one only if the
                // first word is longer than two. Example: "St of the Rocky Hill" gives "St of",
                // "the", "Rocky", "Hill".
                if (words[i].Length > 2 && (words[i - 1].Length > 2 || (i > 1 && words[i - 1].Length <= 2)))
                {
                    lines.Add(words[i]);
                }
                else
                {
                    lines[lines.Count - 1] = lines[lines.Count - 1] + " " + words[i];
                }
            }

            return lines.ToArray();
        }

        private GeoPolygon CreateRotatedRectangleMask(GeoPoint centroid, double widthInScreenUnit, double heightInScreenUnit, double rotationAngleInDegree)
        {
            // start point is upper-right
            var coordinates = new GeoPoint[5];
            coordinates[0] = MoveToAngularDist(centroid, widthInScreenUnit * 0.5, rotationAngleInDegree);
            coordinates[1] = MoveToAngularDist(coordinates[0], heightInScreenUnit, rotationAngleInDegree + 270);
            coordinates[2] = MoveToAngularDist(coordinates[1], widthInScreenUnit, rotationAngleInDegree + 180);
            coordinates[3] = MoveToAngularDist(coordinates[2], heightInScreenUnit, rotationAngleInDegree + 90);

            if (maskMargin != 0)
            {
                coordinates[0] = MoveToAngularDist(coordinates[0], maskMargin, rotationAngleInDegree);
                coordinates[0] = MoveToAngularDist(coordinates[0], maskMargin, rotationAngleInDegree + 90);

                coordinates[1] = MoveToAngularDist(coordinates[1], maskMargin, rotationAngleInDegree);
                coordinates[1] = MoveToAngularDist(coordinates[1], maskMargin, rotationAngleInDegree + 270);

                coordinates[2] = MoveToAngularDist(coordinates[2], maskMargin, rotationAngleInDegree + 180);
                coordinates[2] = MoveToAngularDist(coordinates[2], maskMargin, rotationAngleInDegree + 270);

                coordinates[3] = MoveToAngularDist(coordinates[3], maskMargin, rotationAngleInDegree + 180);
                coordinates[3] = MoveToAngularDist(coordinates[3], maskMargin, rotationAngleInDegree + 90);
            }

            coordinates[4] = coordinates[0];

            var pgn = new GeoPolygon();
            foreach (var item in coordinates)
            {
                pgn.OuterRing.Coordinates.Add(new GeoCoordinate((float)item.X, (float)item.Y));
            }

            return pgn;
        }

        private static bool IsInsideAreaFeature(GeoAreaBase first, GeoAreaBase second)
        {
            var boundA = first.GetBound();
            var boundB = second.GetBound();

            var result = !boundA.Disjoints(boundB);
            return result;
        }

        private static void AddCoordinatesIfLineStringCrossRectangleLeftSide(Collection<GeoCoordinate> crossingPoints, GeoRing ring, GeoPoint position, double boundRight)
        {
            // Collects the distinct points where the ring's segments cross the horizontal ray from
            // the position to boundRight.
            var lineStrings = ring.GetSegments();
            foreach (var item in lineStrings)
            {
                var crossingPoint = GetCrossingPoint(item, position.X, position.Y, boundRight);
                if (crossingPoint != null && !Contains(crossingPoints, crossingPoint))
                {
                    crossingPoints.Add(crossingPoint);
                }
            }
        }

        private static bool IsInsideInPolygon(GeoPolygon polygon, GeoPoint position, GeoBound bound)
        {
            var result = false;

            // A point outside the polygon's bound is rejected before any ray casting.
            var flag = position.Disjoints(bound);
            if (flag)
                return false;

            var crossingPoints = new Collection<GeoCoordinate>();
            var rings = new[] { polygon.OuterRing }.Concat(polygon.InnerRings);
            foreach (var item in rings)
            {
                // The ray runs one bound width to the right of the point, which is far enough to
                // leave the bound.
                AddCoordinatesIfLineStringCrossRectangleLeftSide(crossingPoints, item, position, position.X + bound.Width);
            }

            // The point is inside when the crossing count is odd. Math.IEEERemainder gives 1 or -1
            // for counts of 1 and 3, and 0 for 2.
            result = (crossingPoints.Count != 0) && (Math.IEEERemainder(crossingPoints.Count, 2) != 0);
            return result;
        }

        private static GeoCoordinate GetCrossingPoint(GeoLineSegment segment, double boundX1, double boundY1, double boundX2)
        {
            var lineX1 = segment.X1;
            var lineX2 = segment.X2;
            var lineY1 = segment.Y1;
            var lineY2 = segment.Y2;
            var boundY2 = boundY1;

            // Horizontal segments never count as crossings.
            if (lineY1 == lineY2)
            {
                return null;
            }
            else
            {
                // X is computed as a function of Y along the segment. Example: segment
                // (0,0)–(10,10) and a ray from (2,5) to x 12 give slope 1 and x 5. That point lies
                // within both ranges, so (5,5) is returned.
                var slope = (lineX2 - lineX1) / (lineY2 - lineY1);
                var yErrorVal = lineX1 - (slope * lineY1);
                var yIntersect = boundY2;
                var xIntersect = (slope * yIntersect) + yErrorVal;

                if (IsInRange(yIntersect, lineY1, lineY2) && IsInRange(xIntersect, lineX1, lineX2) && IsInRange(xIntersect, boundX1, boundX2))
                {
                    return new GeoCoordinate(xIntersect, yIntersect);
                }

                return null;
            }
        }
        #endregion
    }
}
