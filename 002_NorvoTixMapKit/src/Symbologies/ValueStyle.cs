/*
 * ValueStyle draws features by matching the value of one data column against a list of ValueItems,
 * each carrying its own styles. DrawCore builds a case-insensitive lookup from the item values and
 * reads each feature's trimmed field value. It raises GottenFieldValue, matches on the event args'
 * RequestingFieldValue, groups features by item, and then draws each item's styles over its group.
 * Static factories turn a list of field values plus a color ramp into items whose styles depend on
 * the requested dimension type. Both classes persist through StorageHelper XML, with a ValueStyle
 * nesting its items and each item nesting its styles.
 */
namespace NorvoTix.MapKit.Symbologies
{
    using NorvoTix.MapKit.Shared;
    using NorvoTix.MapKit.Geometries;
    using NorvoTix.MapKit.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml.Linq;

    /// <summary>
    /// Pairs one field value with the styles drawn for features whose value matches it;
    /// ValueStyle.DrawCore does the matching and ignores case.
    /// </summary>
    public class ValueItem : IStorable
    {
        #region Private Fields

        /// <summary>
        /// Created once in the constructor and never replaced; Styles hands out this same
        /// collection, so callers and LoadFromXml add styles to it directly.
        /// </summary>
        private Collection<Style> stylesCore;
        private string value;

        #endregion Private Fields

        #region Public Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueItem(string value, params Style[] styles)
            : this(value, (IEnumerable<Style>)styles)
        {
        }

        /// <summary>
        /// A null styles sequence gives an item with an empty style list instead of an exception;
        /// otherwise the sequence is enumerated once and each style is added to the new collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueItem(string value, IEnumerable<Style> styles)
        {
            this.value = value;
            this.stylesCore = new Collection<Style>();
            if (styles != null)
            {
                styles.ForEach(a => this.stylesCore.Add(a));
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public Collection<Style> Styles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.stylesCore;
            }
        }

        public string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.value = value;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Reads the "Value" key, then loads styles into the existing Styles collection; the keys
        /// must stay in step with SaveAsXml for a round trip to work.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadFromXml(XElement state)
        {
            this.Value = StorageHelper.ReadString(state, "Value");
            StorageHelper.LoadStorables(state, "Styles", this.Styles, e => StorageHelper.ReadStorable<Style>(e));
        }

        /// <summary>
        /// Writes the item under the element name "ValueItem" with the same "Value" and "Styles"
        /// keys that LoadFromXml reads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public XElement SaveAsXml()
        {
            XElement state = StorageHelper.PrepareStorableXElement(this, "ValueItem");
            StorageHelper.WriteString(state, "Value", this.Value);
            StorageHelper.SaveStorables(state, "Styles", this.Styles, StorageHelper.WriteStorable);
            return state;
        }

        #endregion Public Methods
    }

    public class ValueStyle : Style, IColumnRequirable
    {
        #region Private Fields

        /// <summary>
        /// Name of the feature field whose value selects which ValueItem draws a feature.
        /// </summary>
        private string dataColumn;
        private Collection<ValueItem> valueItemsCore;

        #endregion Private Fields

        #region Public Events

        public event EventHandler<GottenFieldValueEventArgs> GottenFieldValue;

        #endregion Public Events

        #region Public Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueStyle(string dataColumn, params ValueItem[] valueItems)
            : this(dataColumn, (IEnumerable<ValueItem>)valueItems)
        {
        }

        /// <summary>
        /// valueItems is enumerated at once with no null check, so it must not be null, unlike the
        /// styles argument of ValueItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueStyle(string dataColumn, IEnumerable<ValueItem> valueItems)
        {
            this.dataColumn = dataColumn;
            this.valueItemsCore = new Collection<ValueItem>();
            valueItems.ForEach(a => this.valueItemsCore.Add(a));
        }

        #endregion Public Constructors

        #region Public Properties

        public string DataColumn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.dataColumn;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.dataColumn = value;
            }
        }

        /// <summary>
        /// Reports Hybrid whatever styles the items hold.
        /// </summary>
        public override DimensionType DimensionType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return DimensionType.Hybrid; }
        }

        /// <summary>
        /// True when there are no items or the column name is null, empty or whitespace; for
        /// example, a DataColumn of "  " makes the style empty even when it has items.
        /// </summary>
        public override bool IsEmpty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.valueItemsCore?.Count == 0 || string.IsNullOrWhiteSpace(this.dataColumn); }
        }

        public Collection<ValueItem> ValueItems
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.valueItemsCore; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns the largest Margin among every style of every item, or this style's own Margin
        /// if that is larger; DefaultIfEmpty(0) keeps Max from throwing when no item has styles.
        /// For example, nested margins 3 and 7 with an own margin of 5 give 7.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetMarginForDrawing()
        {
            return Math.Max(this.valueItemsCore.SelectMany(c => { return c.Styles.Select(s => s.Margin); }).DefaultIfEmpty(0).Max(), this.Margin);
        }

        /// <summary>
        /// Builds a ramp running from startColor to endColor with one color per field value and
        /// wraps the resulting items in a new style.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueStyle Create(string dataColumn, IEnumerable<string> fieldValues, DimensionType dimensionType, GeoColorFamily colorFamily, GeoColor startColor, GeoColor endColor)
        {
            Collection<ValueItem> valueItems = GetValueItems(fieldValues, dimensionType, colorFamily, startColor, endColor);
            ValueStyle style = new ValueStyle(dataColumn, valueItems);
            return style;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueStyle Create(string dataColumn, IEnumerable<string> fieldValues, DimensionType dimensionType, GeoColorFamily colorFamily, GeoColor baseColor, float gradualTargetPercentage)
        {
            Collection<ValueItem> valueItems = GetValueItems(fieldValues, dimensionType, colorFamily, baseColor, gradualTargetPercentage);
            ValueStyle style = new ValueStyle(dataColumn, valueItems);
            return style;
        }

        /// <summary>
        /// Counting fieldValues makes GetColors return as many colors as there are values, which
        /// keeps colors[i] in range inside ProtectedGetValueItems.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<ValueItem> GetValueItems(IEnumerable<string> fieldValues, DimensionType dimensionType, GeoColorFamily colorFamily, GeoColor startColor, GeoColor endColor)
        {
            var count = fieldValues.Count();

            Collection<GeoColor> colors = GeoColor.GetColors(startColor, endColor, count);

            return ProtectedGetValueItems(colors, fieldValues, dimensionType);
        }

        /// <summary>
        /// Same as the ramp overload, except that the colors are derived from one base color, the
        /// color family and gradualTargetPercentage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<ValueItem> GetValueItems(IEnumerable<string> fieldValues, DimensionType dimensionType, GeoColorFamily colorFamily, GeoColor baseColor, float gradualTargetPercentage)
        {
            var count = fieldValues.Count();

            Collection<GeoColor> colors = GeoColor.GetColors(baseColor, count, colorFamily, gradualTargetPercentage);

            return ProtectedGetValueItems(colors, fieldValues, dimensionType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueStyle GetRandom(string dataColumn, IEnumerable<string> fieldValues, DimensionType dimensionType)
        {
            return GetRandom(dataColumn, fieldValues, dimensionType, GeoColorFamily.Default);
        }

        /// <summary>
        /// Uses two random colors as the ramp ends, so repeated calls give different palettes for
        /// the same values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueStyle GetRandom(string dataColumn, IEnumerable<string> fieldValues, DimensionType dimensionType, GeoColorFamily colorFamily)
        {
            return Create(dataColumn, fieldValues, dimensionType, colorFamily, GeoColor.GetRandom(), GeoColor.GetRandom());
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Raised once for each feature in DrawCore before the lookup; the lookup uses the args'
        /// RequestingFieldValue as it stands after the event, and an override can act without
        /// attaching a handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnGottenFieldValue(GottenFieldValueEventArgs e)
        {
            this.GottenFieldValue?.Invoke(this, e);
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Lists DataColumn first when it is not empty, then the columns required by nested styles
        /// that implement IColumnRequirable, skipping names already present with a case-sensitive
        /// check. For example, DataColumn "Type" with a nested style requiring "Type" and "Name"
        /// gives ["Type", "Name"].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Collection<string> GetRequiredColumns()
        {
            Collection<string> requiredColumns = new Collection<string>();

            if (!string.IsNullOrEmpty(this.DataColumn))
                requiredColumns.Add(this.DataColumn);

            foreach (ValueItem valueItem in this.ValueItems)
            {
                foreach (Style style in valueItem.Styles)
                {
                    var columnRequirable = style as IColumnRequirable;
                    if (null != columnRequirable)
                    {
                        var columns = columnRequirable.GetRequiredColumns();
                        foreach (string column in columns)
                        {
                            if (!requiredColumns.Contains(column))
                            {
                                requiredColumns.Add(column);
                            }
                        }
                    }
                }
            }
            return requiredColumns;
        }

        /// <summary>
        /// Draws the last style of each item, up to four of them, each at the origin and at full
        /// size, so later thumbnails overlay earlier ones; the renderer is closed before the image
        /// is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoImage GetThumbnail(GeoSize size)
        {
            var image = new GeoImage(size.Width, size.Height);
            var renderer = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
            renderer.DrawingQuality = DrawingQuality.HighQuality;

            // A lazy query: Count and each ElementAt call enumerate it again, and items with no
            // styles drop out.
            var thumbnailStyles = this.ValueItems.Select(v => v.Styles.LastOrDefault()).Where(s => s != null);
            var thumbnailCount = thumbnailStyles.Count();
            if (thumbnailCount > 0)
            {
                // Caps the overlay at four, so with six items only the first four items'
                // thumbnails are drawn.
                var maxCount = thumbnailCount > 4 ? 4 : thumbnailCount;
                for (int i = 0; i < maxCount; i++)
                {
                    var thumbnailStyle = thumbnailStyles.ElementAt(i);
                    var thumbnailImage = thumbnailStyle.GetThumbnail(size);
                    renderer.DrawImage(thumbnailImage, new ScreenCoordinateF(0f, 0f), size, 0, new ScreenCoordinateF(0f, 0f));
                }
            }

            renderer.Close();
            return image;
        }

        #endregion Public Methods

        #region Protected Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            Dictionary<ValueItem, Collection<Feature>> featuresByValue;

            // Matching ignores case, and the first item with a given value wins; a later item
            // valued "ROAD" after "Road" never receives features and so is never drawn.
            Dictionary<string, ValueItem> valueItemsByValue = new Dictionary<string, ValueItem>(StringComparer.OrdinalIgnoreCase);
            foreach (ValueItem valueItem in this.ValueItems)
            {
                if (!valueItemsByValue.ContainsKey(valueItem.Value))
                {
                    valueItemsByValue.Add(valueItem.Value, valueItem);
                }
            }

            featuresByValue = new Dictionary<ValueItem, Collection<Feature>>();
            foreach (Feature feature in features)
            {
                // A feature without the column yields an empty string, and values are trimmed, so
                // " road " matches an item valued "Road".
                string fieldValue = feature.FieldValues.ContainsKey(this.DataColumn) ? feature.FieldValues[this.DataColumn].Trim() : string.Empty;
                GottenFieldValueEventArgs requestFieldValueValueEventArgs = new GottenFieldValueEventArgs(fieldValue, feature);
                this.OnGottenFieldValue(requestFieldValueValueEventArgs);

                // Features whose value matches no item are left out and not drawn.
                if (valueItemsByValue.ContainsKey(requestFieldValueValueEventArgs.RequestingFieldValue))
                {
                    ValueItem valueItem = valueItemsByValue[requestFieldValueValueEventArgs.RequestingFieldValue];

                    if (!featuresByValue.ContainsKey(valueItem))
                    {
                        featuresByValue.Add(valueItem, new Collection<Feature>());
                    }
                    featuresByValue[valueItem].Add(feature);
                }
            }

            // Drawing follows ValueItems order, then the style order within each item, so later
            // items render on top; items that matched no features are skipped.
            foreach (ValueItem valueItem in this.ValueItems)
            {
                foreach (var style in valueItem.Styles)
                {
                    if (featuresByValue.ContainsKey(valueItem))
                    {
                        // Each nested style draws its item's group through DrawWithZoomLevelCheck,
                        // passing this style's Level.
                        style.DrawWithZoomLevelCheck(this.Level, () => style.Draw(featuresByValue[valueItem], renderer));
                    }
                }
            }
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Loads the base Style state first, then DataColumn, then adds items into the existing
        /// ValueItems collection, using the same keys that SaveAsXml writes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            this.DataColumn = StorageHelper.ReadString(state, "DataColumn");
            StorageHelper.LoadStorables(state, "ValueItems", this.ValueItems, e => StorageHelper.ReadStorable<ValueItem>(e));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement SaveAsXml()
        {
            XElement state = base.SaveAsXml();
            StorageHelper.WriteString(state, "DataColumn", this.DataColumn);
            StorageHelper.SaveStorables(state, "ValueItems", this.ValueItems, StorageHelper.WriteStorable);
            return state;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Creates one item per value, in order, and gives item i the color colors[i], so colors
        /// must hold at least as many entries as there are values; values is enumerated twice, once
        /// by ToArray and once by Count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Collection<ValueItem> ProtectedGetValueItems(Collection<GeoColor> colors, IEnumerable<string> values, DimensionType dimensionType)
        {
            var valueItems = new Collection<ValueItem>();
            var valuesArray = values.ToArray();
            var count = values.Count();
            for (int i = 0; i < count; i++)
            {
                ValueItem valueItem = new ValueItem(valuesArray[i]);
                switch (dimensionType)
                {
                    case DimensionType.Point:
                        valueItem.Styles.Add(new SymbolStyle(SymbolType.Circle, colors[i], 5));
                        break;
                    case DimensionType.Linear:
                        valueItem.Styles.Add(new LineStyle(colors[i], 2));
                        break;

                    case DimensionType.Area:
                        valueItem.Styles.Add(new FillStyle(colors[i]));
                        break;

                    // Hybrid items get a size-5 circle symbol, a width-2 line and a fill, all in
                    // the same color, so one item can draw points, lines and areas.
                    case DimensionType.Hybrid:
                        valueItem.Styles.Add(new SymbolStyle(SymbolType.Circle, colors[i], 5));
                        valueItem.Styles.Add(new LineStyle(colors[i], 2));
                        valueItem.Styles.Add(new FillStyle(colors[i]));
                        break;

                    // Unknown and unlisted dimension types still produce an item, but it has no
                    // styles and therefore draws nothing.
                    case DimensionType.Unknown:
                    default:
                        break;
                }
                valueItems.Add(valueItem);
            }
            return valueItems;
        }

        #endregion Private Methods
    }
}
