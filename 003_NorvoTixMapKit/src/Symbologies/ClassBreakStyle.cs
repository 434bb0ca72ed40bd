using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents a class break styling strategy, you can style every class breaks with different styles.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The Class Break styling setting works similar like Attribute styling setting. In this method, users 
    /// can define break values based on attribute fields. For example, you may breaks color based on population 
    /// values: less than 1,000,000, between 1,000,000 and 5,000,000, and greater than 5,000,000.
    ///</para>
    ///<para>
    /// Users will first find the correct class it belongs. Then it will use the style set for that class.
    /// </para>
    /// <para>
    /// It is possible to add zero Class Break style to a layer possibly if the user doesn't particularly need to change 
    /// outlook of the layer.
    /// </para>
    /// </remarks>
    public class ClassBreakStyle : Style, IColumnRequirable
    {
        private string dataColumn;
        private Collection<ClassBreak> classBreaks;

        private BreakValueInclusion breakValueInclusion;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassBreakStyle"/> class.
        /// </summary>
        /// <param name="dataColumn">The data column.</param>
        /// <param name="classBreaks">The class breaks.</param>
        public ClassBreakStyle(string dataColumn, IEnumerable<ClassBreak> classBreaks) : this(dataColumn, classBreaks, BreakValueInclusion.IncludeValue)
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassBreakStyle"/> class with no data column and no class breaks.
        /// </summary>
        public ClassBreakStyle() : this(null, new ClassBreak[0])
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassBreakStyle"/> class.
        /// </summary>
        /// <param name="dataColumn">
        /// The data column.
        /// </param>
        /// <param name="classBreaks">
        /// The class breaks.
        /// </param>
        /// <param name="breakValueInclusion">
        /// The break value inclusion.
        /// </param>
        public ClassBreakStyle(string dataColumn, IEnumerable<ClassBreak> classBreaks, BreakValueInclusion breakValueInclusion)
        {
            this.dataColumn = dataColumn;
            this.classBreaks = new Collection<ClassBreak>();
            // Breaks are copied into a new collection, so later changes to the argument do not
            // reach this style; the Break objects themselves are shared.
            classBreaks.ForEach(c => this.classBreaks.Add(c));
            this.breakValueInclusion = breakValueInclusion;
        }
        /// <summary>
        /// This event is triggered when field value could be gotten. User can supply logics to processing the value.
        /// </summary>
        public event EventHandler<GottenFieldValueEventArgs> GottenFieldValue;

        /// <summary>
        /// Gets or sets the break value inclusion.
        /// </summary>
        /// <value>
        /// The break value inclusion.
        /// </value>
        public BreakValueInclusion BreakValueInclusion { get { return breakValueInclusion; } set { breakValueInclusion = value; } }

        /// <summary>
        /// Gets or sets the class breaks.
        /// </summary>
        /// <value>The class breaks.</value>
        /// <remarks>
        /// Different values should be added or won't be applied.
        /// </remarks>
        public Collection<ClassBreak> ClassBreaks { get { return classBreaks; } }

        /// <summary>
        /// Gets the dimension type of the styling setting. Some styling settings support multiple dimensions 
        /// which applys to different features. When this occurs, the enum is set to hybrid.
        /// </summary>
        /// <value>The dimension.</value>
        public override DimensionType DimensionType
        {
            // Hybrid because the breaks may hold point, line and fill styles together.
            get { return DimensionType.Hybrid; }
        }


        /// <summary>
        /// Gets the margin needed when drawing. For most styling settings, the margin is zero.
        /// </summary>
        public override int GetMarginForDrawing()
        {
            // The largest margin among all break styles and this style, so nothing drawn by a
            // break is clipped. With no breaks the own Margin is used.
            return System.Math.Max(classBreaks.SelectMany(c => c.Styles.Select(s => s.Margin)).DefaultIfEmpty(Margin).Max(), Margin);
        }

        /// <summary>
        /// Gets a value indicating whether if the styling setting applies to the data source 
        /// and configuration specified. Users could specify a setting with no effects.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public override bool IsEmpty
        {
            // With no breaks or no column nothing can be drawn. A null break collection is not
            // counted as empty here.
            get { return classBreaks?.Count == 0 || String.IsNullOrWhiteSpace(dataColumn); }
        }

        /// <summary>
        /// Data column. From this column, class break values are generated for styling.
        /// </summary>
        public string DataColumn { get { return dataColumn; } set { dataColumn = value; } }

        /// <summary>
        /// Creates a <see cref="ClassBreakStyle"/> using given parameters.
        /// </summary>
        public static ClassBreakStyle Create(string dataColumn, double maxValue, double minValue, int breakCount, DimensionType dimensionType, GeoColorFamily colorFamily, GeoColor baseColor, float gradualTargetPercentage)
        {
            Collection<ClassBreak> classBreaks = GetClassBreaks(maxValue, minValue, breakCount, dimensionType, colorFamily, baseColor, gradualTargetPercentage);
            return new ClassBreakStyle(dataColumn, classBreaks);
        }

        public static ClassBreakStyle Create(string dataColumn, double maxValue, double minValue, int breakCount, DimensionType dimensionType, GeoColor colorForMaxValue, GeoColor colorForMinValue)
        {
            Collection<ClassBreak> classBreaks = GetClassBreaks(maxValue, minValue, breakCount, dimensionType, colorForMaxValue, colorForMinValue);
            return new ClassBreakStyle(dataColumn, classBreaks);
        }

        /// <summary>
        /// Gets a random <see cref="ClassBreakStyle" />.
        /// </summary>
        public static ClassBreakStyle GetRandom(string dataColumn, int maxValue, int minValue, int breakCount, DimensionType dimensionType)
        {
            return GetRandom(dataColumn, maxValue, minValue, breakCount, dimensionType, GeoColorFamily.Default);
        }

        /// <summary>
        /// Gets a random <see cref="ClassBreakStyle" />.
        /// </summary>
        public static ClassBreakStyle GetRandom(string dataColumn, int maxValue, int minValue, int breakCount, DimensionType dimensionType, GeoColorFamily colorFamily)
        {
            // colorFamily is not passed on; the ramp runs between two random colours.
            return Create(dataColumn, maxValue, minValue, breakCount, dimensionType, GeoColor.GetRandom(), GeoColor.GetRandom());
        }

        /// <summary>
        /// Returns a list of <see cref="ClassBreak"/>.
        /// </summary>
        public static Collection<ClassBreak> GetClassBreaks(double maxValue, double minValue, int breakCount, DimensionType dimensionType, GeoColorFamily colorFamily, GeoColor baseColor, float gradualTargetPercentage)
        {
            // The colour ramp is built with breakCount entries, one per generated break.
            Collection<GeoColor> colors = GeoColor.GetColors(baseColor, breakCount, colorFamily, gradualTargetPercentage);
            return ClassBreakStyle.GenerateClassBreaks(colors, maxValue, minValue, breakCount, dimensionType);
        }

        /// <summary>
        /// Returns a list of <see cref="ClassBreak" />.
        /// </summary>
        public static Collection<ClassBreak> GetClassBreaks(double maxValue, double minValue, int breakCount, DimensionType dimensionType, GeoColor colorForMaxValue, GeoColor colorForMinValue)
        {
            // Ramp runs from the min colour to the max colour, matching ascending break values.
            Collection<GeoColor> colors = GeoColor.GetColors(colorForMinValue, colorForMaxValue, breakCount);
            return ClassBreakStyle.GenerateClassBreaks(colors, maxValue, minValue, breakCount, dimensionType);
        }

        /// <summary>
        /// Gets required columns for rendering.
        /// </summary>
        /// <returns>The required columns.</returns>
        public Collection<string> GetRequiredColumns()
        {
            // The data column comes first, then any columns the break styles need, without
            // duplicates.
            Collection<string> columns = new Collection<string>();
            if (!String.IsNullOrEmpty(dataColumn))
            {
                columns.Add(dataColumn);
            }

            foreach (ClassBreak cb in classBreaks)
            {
                foreach (Style style in cb.Styles)
                {
                    IColumnRequirable requirableStyle = style as IColumnRequirable;
                    if (requirableStyle != null)
                    {
                        
                        foreach (string column in requirableStyle.GetRequiredColumns())
                        {
                            if (!columns.Contains(column))
                            {
                                columns.Add(column);
                            }
                        }
                    }
                }
            }
            return columns;
        }


        /// <summary>
        /// Gets the thumbnail image of the styling setting, drawn from the last style of each of 
        /// the first four class breaks that have one.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns>The thumbnail.</returns>
        public override GeoImage GetThumbnail(GeoSize size)
        {
            GeoImage rs = new GeoImage(size.Width, size.Height);
            Renderer renderer = Renderer.Open(rs, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
            renderer.DrawingQuality = DrawingQuality.HighQuality;

            // Only the last style of each break is used, and breaks with no styles are dropped, so
            // the preview may stand for fewer breaks than the style holds.
            IEnumerable<Style> styles = classBreaks.Select(c => c.Styles.LastOrDefault()).Where(s => s != null);
            int styleCount = styles.Count();
            if (styleCount > 0)
            {
                // At most four previews are layered, each drawn over the full image at the origin.
                int length = styleCount > 4 ? 4 : styleCount;
                for (int i = 0; i < length; i++)
                {
                    GeoImage thumbnail = styles.ElementAt(i).GetThumbnail(size);
                    renderer.DrawImage(thumbnail, new ScreenCoordinateF(0, 0), size, 0, new ScreenCoordinateF(0, 0));
                }
            }

            // The renderer must be closed before the image is returned.
            renderer.Close();
            return rs;
        }

        /// <summary>
        /// Provides the real draw logic of the styling setting.
        /// </summary>
        /// <param name="features">The features.</param>
        /// <param name="renderer">The renderer.</param>
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            // Breaks are sorted on every draw because the public collection may be filled in any
            // order and GetClassBreak relies on ascending values.
            Collection<ClassBreak> sortedClassBreaks = GetSortedClassBreak(classBreaks);
            ValidationHelper.CheckClassBreaksAreValid(sortedClassBreaks);

            foreach (Feature feature in features)
            {
                double columnValue = Double.NaN;
                // A feature without the column gets an empty string, which fails to parse and is
                // skipped unless a GottenFieldValue handler supplies a value.
                string value = feature.FieldValues.ContainsKey(dataColumn) ? feature.FieldValues[dataColumn] : String.Empty;
                GottenFieldValueEventArgs args = new GottenFieldValueEventArgs(value, feature);
                OnGottenFieldValue(args);
                // Parsing uses the invariant culture so stored numbers read the same on every
                // device locale. Exponents and currency symbols are not accepted, so such values
                // are not drawn.
                if (Double.TryParse(args.RequestingFieldValue, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out columnValue))
                {
                    ClassBreak classBreak = GetClassBreak(columnValue, breakValueInclusion, sortedClassBreaks);
                    if (classBreak != null)
                    {
                        // Each feature is drawn on its own because features in one batch may fall
                        // into different breaks.
                        Feature[] tmpFeatures = new Feature[] { feature };
                        foreach (Style style in classBreak.Styles)
                        {
                            // Every style of the matched break draws the feature, in collection
                            // order.
                            RenderingHelper.UseDynamicRenderingLevel(style, Level, () =>
                            {
                                style.Draw(tmpFeatures, renderer);
                            });
                        }
                    }
                }
                else
                {
                    columnValue = Double.NaN;
                }
            }
        }

        /// <summary>
        /// Loads the setting from XML.
        /// </summary>
        /// <param name="state">The state.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            this.DataColumn = StorageHelper.ReadText(state, "DataColumn");
            this.BreakValueInclusion = StorageHelper.ReadEnum<BreakValueInclusion>(state, "BreakValueInclusion");
            // Loaded breaks are appended to the current collection, which is not cleared first.
            StorageHelper.ReadCollection<ClassBreak>(state, "ClassBreaks", ClassBreaks, e => StorageHelper.LoadStorable<ClassBreak>(e));
        }

        /// <summary>
        /// Returns a XML element for persistent storage. It usually denotes an internal state.
        /// </summary>
        /// <returns>
        /// A XML element.
        /// </returns>
        public override XElement SaveAsXml()
        {
            XElement rs = base.SaveAsXml();
            StorageHelper.AppendText(rs, "DataColumn", this.DataColumn);
            StorageHelper.AppendEnum(rs, "BreakValueInclusion", this.BreakValueInclusion);
            // Saved in collection order; the order is not significant because drawing sorts by
            // value.
            StorageHelper.AppendEnumerable(rs, "ClassBreaks", ClassBreaks, StorageHelper.SaveStorable);
            return rs;
        }

        /// <summary>
        /// Called when [gotten field value].
        /// </summary>
        /// <param name="e">The e.</param>
        protected virtual void OnGottenFieldValue(GottenFieldValueEventArgs e)
        {
            // A handler may replace RequestingFieldValue, and the replaced value is what gets
            // parsed.
            if (GottenFieldValue != null)
            {
                GottenFieldValue(this, e);
            }
        }

        #region Private methods and properties
        private static Collection<ClassBreak> GenerateClassBreaks(Collection<GeoColor> colors, double maxValue, double minValue, int breakCount, DimensionType dimensionType)
        {
            Collection<ClassBreak> classBreaks = new Collection<ClassBreak>();
            // Evenly spaced starts from minValue to maxValue inclusive. Example: min 0, max 100,
            // count 5 gives a step of 25 and breaks at 0, 25, 50, 75, 100. A count of 1 divides by
            // zero and yields an infinite or NaN step, so the only break value is NaN, or minValue
            // when max equals min.
            double step = (maxValue - minValue) / (breakCount - 1);
            for (int i = 0; i < breakCount; i++)
            {
                // The colour list is indexed by break, so it must hold at least breakCount
                // colours.
                ClassBreak cb = new ClassBreak(step * i + minValue);
                switch (dimensionType)
                {
                    case DimensionType.Point:
                        cb.Styles.Add(new SymbolStyle(SymbolType.Circle, colors[i], 5));
                        break;
                    case DimensionType.Linear:
                        cb.Styles.Add(new LineStyle(colors[i], 2));
                        break;
                    case DimensionType.Area:
                        cb.Styles.Add(new FillStyle(colors[i]));
                        break;
                    case DimensionType.Hybrid:
                        cb.Styles.Add(new SymbolStyle(SymbolType.Circle, colors[i], 5));
                        cb.Styles.Add(new LineStyle(colors[i], 2));
                        cb.Styles.Add(new FillStyle(colors[i]));
                        break;
                    // Unknown adds breaks with no styles; they match values but draw nothing.
                    case DimensionType.Unknown:
                        break;
                }
                classBreaks.Add(cb);
            }
            return classBreaks;
        }

        /// <summary>
        /// Picks the break whose range holds the value. With IncludeValue a value equal to a break
        /// belongs to that break; otherwise it belongs to the break below. Values below the first
        /// break, or equal to it when excluding, match nothing and return null. Anything at or past
        /// the last break takes the last break, so the top range is open-ended.
        /// </summary>
        private static ClassBreak GetClassBreak(double columnValue, BreakValueInclusion breakValueInclusion, Collection<ClassBreak> sortedClassBreaks)
        {
            if (sortedClassBreaks.Count == 0)
            {
                return null;
            }

            // Default for values not caught by the loop, i.e. values beyond the highest break.
            ClassBreak rs = sortedClassBreaks[sortedClassBreaks.Count - 1];
            if (breakValueInclusion == BreakValueInclusion.IncludeValue)
            {
                if (columnValue < sortedClassBreaks[0].Value)
                {
                    return null;
                }

                // Scans for the first break strictly above the value; the previous one owns it.
                // Example with breaks 0, 10, 20: 10 maps to the break 10, 15 maps to 10, 25 maps
                // to 20.
                for (int i = 1; i < sortedClassBreaks.Count; i++)
                {
                    if (columnValue < sortedClassBreaks[i].Value)
                    {
                        rs = sortedClassBreaks[i - 1];
                        break;
                    }
                }
            }
            else
            {
                if (columnValue <= sortedClassBreaks[0].Value)
                {
                    return null;
                }

                // Same scan with <=, so with breaks 0, 10, 20 the value 10 maps to the break 0 and
                // 20 maps to 10.
                for (int i = 1; i < sortedClassBreaks.Count; i++)
                {
                    if (columnValue <= sortedClassBreaks[i].Value)
                    {
                        rs = sortedClassBreaks[i - 1];
                        break;
                    }
                }
            }

            return rs;
        }

        private static Collection<ClassBreak> GetSortedClassBreak(ICollection<ClassBreak> classBreaks)
        {
            List<double> values = new List<double>();
            // A duplicate break value makes Dictionary.Add throw, so two breaks with the same
            // Value stop drawing entirely rather than one of them being skipped.
            Dictionary<double, ClassBreak> cbValuesDic = new Dictionary<double, ClassBreak>();
            foreach (ClassBreak cb in classBreaks)
            {
                values.Add(cb.Value);
                cbValuesDic.Add(cb.Value, cb);
            }
            values.Sort();
            Collection<ClassBreak> rs = new Collection<ClassBreak>();
            for (int i = 0; i < values.Count; i++)
            {
                rs.Add(cbValuesDic[values[i]]);
            }
            return rs;
        }
        #endregion
    }
}
