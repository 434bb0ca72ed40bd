/*
 * Draws features with styles chosen by the value each feature holds in one data column. DrawCore
 * looks up the value item that matches each feature's value, groups the features by item, and then
 * draws each group with that item's styles. Static factories build items from a list of field
 * values, giving each value a color from a generated sequence and styles picked by dimension type.
 * The class also reports the columns that drawing needs and builds a thumbnail from its items'
 * styles. It stores its column and items in XML after the base style state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    public class ValueStyle : Style, IColumnRequirable
    {
        private string dataColumn;
        private Collection<ValueItem> valueItems;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueStyle(string dataColumn, params ValueItem[] valueItems)
            : this(dataColumn, (IEnumerable<ValueItem>)valueItems)
        {
        }

        /// <summary>
        /// No data column and no value items.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueStyle()
            : this(null)
        {
        }

        /// <summary>
        /// The sequence is copied into a new collection. The parameterless constructor reaches here
        /// through the params overload with an empty array, so the item collection is empty rather
        /// than null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueStyle(string dataColumn, IEnumerable<ValueItem> valueItems)
        {
            this.dataColumn = dataColumn;
            this.valueItems = new Collection<ValueItem>();
            valueItems.ForEach(v => this.valueItems.Add(v));
        }

        public string DataColumn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return dataColumn; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { dataColumn = value; }
        }

        public override DimensionType DimensionType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return DimensionType.Hybrid; }
        }

        /// <summary>
        /// The style counts as empty when it has no items, or when the data column is null, empty
        /// or whitespace.
        /// </summary>
        public override bool IsEmpty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return valueItems?.Count == 0 || string.IsNullOrWhiteSpace(dataColumn); }
        }

        public Collection<ValueItem> ValueItems
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return valueItems; }
        }

        /// <summary>
        /// The result is the largest margin among all styles of all items, or this style's own
        /// margin if that is larger.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetMarginForDrawing()
        {
            return Math.Max(valueItems.SelectMany(c => c.Styles.Select(s => s.Margin)).Max(), Margin);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueStyle Create(string dataColumn, IEnumerable<string> fieldValues, DimensionType dimensionType,
            GeoColorFamily colorFamily, GeoColor startColor, GeoColor endColor)
        {
            Collection<ValueItem> valueItems = GetValueItems(fieldValues, dimensionType, colorFamily, startColor,
                endColor);
            return new ValueStyle(dataColumn, valueItems);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueStyle Create(string dataColumn, IEnumerable<string> fieldValues, DimensionType dimensionType,
            GeoColorFamily colorFamily, GeoColor baseColor, float gradualTargetPercentage)
        {
            Collection<ValueItem> valueItems = GetValueItems(fieldValues, dimensionType, colorFamily, baseColor,
                gradualTargetPercentage);
            return new ValueStyle(dataColumn, valueItems);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<ValueItem> GetValueItems(IEnumerable<string> fieldValues, DimensionType dimensionType,
            GeoColorFamily colorFamily, GeoColor startColor, GeoColor endColor)
        {
            // One color is requested per field value, spread between startColor and endColor, and
            // GenerateValueItems pairs colors with values by index.
            int count = fieldValues.Count();
            return GenerateValueItems(GeoColor.GetColors(startColor, endColor, count), fieldValues, dimensionType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Collection<ValueItem> GetValueItems(IEnumerable<string> fieldValues, DimensionType dimensionType,
            GeoColorFamily colorFamily, GeoColor baseColor, float gradualTargetPercentage)
        {
            // Here the colors come from baseColor, colorFamily and gradualTargetPercentage, again
            // one per field value.
            int count = fieldValues.Count();
            return GenerateValueItems(GeoColor.GetColors(baseColor, count, colorFamily, gradualTargetPercentage),
                fieldValues,
                dimensionType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueStyle GetRandom(string dataColumn, IEnumerable<string> fieldValues, DimensionType dimensionType)
        {
            return GetRandom(dataColumn, fieldValues, dimensionType, GeoColorFamily.Default);
        }

        /// <summary>
        /// Two separate random colors serve as the start and end of the range, so the result can
        /// differ on each call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValueStyle GetRandom(string dataColumn, IEnumerable<string> fieldValues, DimensionType dimensionType,
            GeoColorFamily colorFamily)
        {
            return Create(dataColumn, fieldValues, dimensionType, colorFamily, GeoColor.GetRandom(),
                GeoColor.GetRandom());
        }

        public event EventHandler<GottenFieldValueEventArgs> GottenFieldValue;

        /// <summary>
        /// DrawCore raises this once per feature, carrying the trimmed field value and the feature,
        /// before the value is matched to an item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnGottenFieldValue(GottenFieldValueEventArgs e)
        {
            var handler = GottenFieldValue;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// The data column comes first, followed by any column needed by nested styles that
        /// implement IColumnRequirable, each added once. Duplicates are checked with the
        /// collection's default ordinal string equality, so "Name" and "name" would both be kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Collection<string> GetRequiredColumns()
        {
            Collection<string> requiredColumns = new Collection<string>();

            if (!string.IsNullOrEmpty(dataColumn))
            {
                requiredColumns.Add(dataColumn);
            }

            foreach (ValueItem item in valueItems)
            {
                foreach (Style style in item.Styles)
                {
                    IColumnRequirable requirable = style as IColumnRequirable;
                    if (requirable != null)
                    {
                        foreach (string column in requirable.GetRequiredColumns())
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoImage GetThumbnail(GeoSize size)
        {
            GeoImage image = new GeoImage(size.Width, size.Height);
            Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
            renderer.DrawingQuality = DrawingQuality.HighQuality;
            // Only the last style of each item is used, and items with no styles are skipped.
            var styles = valueItems.Select(v => v.Styles.LastOrDefault()).Where(s => s != null);
            int count = styles.Count();
            if (count > 0)
            {
                // At most four styles are drawn, each with the same position and size arguments,
                // so they stack in one place.
                int groupCount = count > 4 ? 4 : count;
                for (int i = 0; i < groupCount; i++)
                {
                    GeoImage tag = styles.ElementAt(i).GetThumbnail(size);
                    renderer.DrawImage(tag, new ScreenCoordinateF(0, 0), size, 0, new ScreenCoordinateF(0, 0));
                }
            }

            renderer.Close();

            return image;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            // The lookup from value to item ignores case, and when two items share a value apart
            // from case only the first is kept, so the later one gets no features.
            Dictionary<string, ValueItem> valueItemByValue =
                new Dictionary<string, ValueItem>(StringComparer.OrdinalIgnoreCase);

            foreach (ValueItem item in ValueItems)
            {
                if (!valueItemByValue.ContainsKey(item.Value))
                {
                    valueItemByValue.Add(item.Value, item);
                }
            }

            // Groups are keyed by item reference, since ValueItem has no equality override.
            Dictionary<ValueItem, Collection<Feature>> featuresByValue = new Dictionary<ValueItem, Collection<Feature>>();
            foreach (Feature feature in features)
            {
                // A feature without the data column is looked up as an empty string, and values
                // that are present are trimmed, so " Park " matches an item whose value is "park".
                GottenFieldValueEventArgs args = new GottenFieldValueEventArgs
                                                 (
                   feature.FieldValues.ContainsKey(dataColumn) ? feature.FieldValues[dataColumn].Trim() : string.Empty,
                    feature
                );

                OnGottenFieldValue(args);

                // The lookup reads RequestingFieldValue after the event handlers have run, and
                // features that match no item are not drawn.
                if (valueItemByValue.ContainsKey(args.RequestingFieldValue))
                {
                    ValueItem valueItem = valueItemByValue[args.RequestingFieldValue];
                    if (!featuresByValue.ContainsKey(valueItem))
                    {
                        featuresByValue.Add(valueItem, new Collection<Feature>());
                    }

                    featuresByValue[valueItem].Add(feature);
                }
            }

            // Drawing follows the order of ValueItems and, within each item, the order of its
            // styles, and items with no matched features draw nothing.
            foreach (ValueItem valueItem in valueItems)
            {
                foreach (Style style in valueItem.Styles)
                {
                    if (featuresByValue.ContainsKey(valueItem))
                    {
                        // Each nested style's Draw call is wrapped by
                        // RenderingHelper.UseDynamicRenderingLevel together with this style's
                        // Level.
                        RenderingHelper.UseDynamicRenderingLevel(style, Level, () => style.Draw(featuresByValue[valueItem], renderer));
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(XElement state)
        {
            // Base state is loaded first, matching SaveAsXml, which writes the base state before
            // DataColumn and ValueItems.
            base.LoadFromXml(state);
            DataColumn = state.ReadText("DataColumn");
            state.ReadCollection("ValueItems", ValueItems, StorageHelper.LoadStorable<ValueItem>);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement SaveAsXml()
        {
            XElement root = base.SaveAsXml();
            root.AppendText("DataColumn", DataColumn);
            root.AppendEnumerable("ValueItems", ValueItems, StorageHelper.SaveStorable);
            return root;
        }

        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Collection<ValueItem> GenerateValueItems(Collection<GeoColor> colors, IEnumerable<string> values, DimensionType dimensionType)
        {
            Collection<ValueItem> valueItems = new Collection<ValueItem>();
            string[] valueArray = values.ToArray();
            // Each field value becomes one item that reads colors[i], so the color list needs at
            // least one entry per value.
            for (int i = 0; i < values.Count(); i++)
            {
                ValueItem valueItem = new ValueItem(valueArray[i]);
                // Point gets a circle SymbolStyle, Linear a LineStyle and Area a FillStyle, while
                // Hybrid gets all three in that order. Any other dimension type yields an item
                // with no styles.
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
                    case DimensionType.Hybrid:
                        valueItem.Styles.Add(new SymbolStyle(SymbolType.Circle, colors[i], 5));
                        valueItem.Styles.Add(new LineStyle(colors[i], 2));
                        valueItem.Styles.Add(new FillStyle(colors[i]));
                        break;
                }
                valueItems.Add(valueItem);
            }
            return valueItems;
        }

        #endregion
    }
}
