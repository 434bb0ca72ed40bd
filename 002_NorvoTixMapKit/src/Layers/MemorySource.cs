/*
 * MemorySource keeps features and column definitions in in-memory lists and serves every query
 * from them, either by a linear scan that returns cloned features or, when its quadtree index is
 * enabled and non-empty, through the index. Edits arrive as a transaction and are applied in a
 * fixed order: columns first, then features. Each step tallies successes and failures into one
 * EditingResult. The quadtree is patched alongside the feature list only once it holds entries.
 * The class also acts as its own cursor over the features through a shared position field,
 * separate from the enumerator that GetEnumerator hands out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Layers
{
    public class MemorySource : FeatureSource, ISpatialIndexBuildable, IEnumerator<Feature>, IEnumerable<Feature>
    {
        private Collection<FeatureColumn> columns;
        private NorvoTix.MapKit.Shared.KeyedCollection<Feature> features;
        private QuadtreeIndex quadtreeIndex;
        /// <summary>
        /// Cursor shared by Current, MoveNext and Reset; it starts at -1 so the first MoveNext
        /// lands on index 0.
        /// </summary>
        private int position = -1;

        public MemorySource()
        {
            this.features = new NorvoTix.MapKit.Shared.KeyedCollection<Feature>();
            this.columns = new Collection<FeatureColumn>();
            // The base Index and the private quadtreeIndex start as the same object, so the
            // index-aware query paths and BuildIndex work on one instance.
            Index = quadtreeIndex = new QuadtreeIndex();
        }

        public override EditableTypes EditableTypes
        {
            get { return EditableTypes.All; }
        }

        public Collection<FeatureColumn> Columns
        {
            get { return columns; }
        }

        public NorvoTix.MapKit.Shared.KeyedCollection<Feature> Features
        {
            get { return features; }
        }

        /// <summary>
        /// Handlers are attached directly to the quadtree created in the constructor, so they
        /// receive its build progress reports.
        /// </summary>
        public event EventHandler<BuildingSpatialIndexProgressChangedEventArgs> BuildingSpatialIndexProgressChanged
        {
            add { quadtreeIndex.BuildingSpatialIndexProgressChanged += value; }
            remove { quadtreeIndex.BuildingSpatialIndexProgressChanged -= value; }
        }

        public void BuildIndex()
        {
            BuildIndex(false);
        }

        /// <summary>
        /// Builds when there is no index, when it is empty, or when overwrite is true. The source
        /// is opened first if needed, then the quadtree is filled from the current feature list.
        /// </summary>
        public void BuildIndex(bool overwrite)
        {
            if ((Index == null || Index.IsEmpty) | overwrite)
            {
                if (!IsOpened) Open();
                quadtreeIndex.Build(features);
            }
        }

        protected override Collection<FeatureColumn> GetColumnsCore()
        {
            // Returns a new list so callers cannot add or remove columns here, though the
            // FeatureColumn objects themselves are shared.
            return new Collection<FeatureColumn>(columns.ToList());
        }

        public override Collection<FeatureColumn> ConvertToFeatureColumns(IEnumerable<UnifiedColumn> unifiedColumns)
        {
            Collection<FeatureColumn> result = new Collection<FeatureColumn>();
            unifiedColumns.ForEach(c => result.Add(new FeatureColumn(c.ColumnName, c.ColumnType, c.MaxLength)));
            return result;
        }

        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // Each collection is filled from its own named child element of the state passed in.
            state.Load<Feature>("Features", Features, e => e.Load<Feature>());
            state.Load<FeatureColumn>("Columns", Columns, e => e.Load<FeatureColumn>());
        }

        public override XElement SaveAsXml()
        {
            XElement state = base.SaveAsXml();
            state.Save("Columns", Columns, c => c.ToXml());
            state.Save("Features", Features, f => f.ToXml());
            return state;
        }

        protected override int GetCountCore()
        {
            return features.Count;
        }

        protected override IEnumerable<Feature> GetFeaturesCore(IEnumerable<string> columns)
        {
            // Deferred query: features are cloned, limited to the requested columns, only when
            // enumerated, so the result reflects the list at that moment.
            return features.Select(f => f.Clone(columns));
        }

        protected override EditingResult ApplyEditingCore()
        {
            // Column changes run before feature changes, so added and updated features are trimmed
            // against the final column set. Feature removals run before additions, so an id
            // present in both buffers ends up as the newly added copy.
            EditingResult result = new EditingResult();

            RemoveColumns(this.EditingTransaction.GetRemovedColumns(), result);
            UpdateColumns(this.EditingTransaction.GetUpdatedColumns(), result);
            AddColumns(this.EditingTransaction.GetAddedColumns(), result);

            RemoveFeatures(this.EditingTransaction.GetRemovedFeatureIds(), result);
            AddFeatures(this.EditingTransaction.GetAddedFeatures(), result);
            UpdateFeatures(this.EditingTransaction.GetUpdatedFeatures(), result);

            // Reported as not canceled even when FailureCount is above zero; callers must check
            // the counts.
            result.IsCanceled = false;
            return result;
        }

        protected override GeoBound GetBoundCore()
        {
            // The null-conditional passes null rather than an empty sequence if the feature list
            // is missing.
            return GeoBound.CreateToInclude(features?.Select(f => f.GetBound()));
        }

        protected override Collection<Feature> GetFeaturesToDrawCore(GeoBound drawingBound, IEnumerable<string> columns, DrawingFilter drawingFilter, CancellationTokenSource cancellationTokenSource)
        {
            // The quadtree path is taken only when the index is enabled and non-empty; otherwise
            // every feature is cloned and tested against the bound.
            if (quadtreeIndex.IsEnabled && !quadtreeIndex.IsEmpty) return FeatureLayerHelper.GetFeaturesToDrawCore(this, quadtreeIndex, drawingBound, columns, drawingFilter, cancellationTokenSource);
            Collection<Feature> result = new Collection<Feature>();
            IEnumerable<Feature> features = GetFeaturesCore(columns);

            foreach (Feature f in features)
            {
                // Cancellation stops the loop and returns the features gathered so far instead of
                // throwing.
                if (cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested) return result;
                GeoBound featureBound = f.GetBound();
                if (drawingBound.Disjoints(featureBound)) continue;
                // The bound carries the feature id so the drawing filter can tell which feature it
                // is judging; only Include results are kept.
                featureBound.Id = f.Id;
                DrawingFilterResult filterResult = drawingFilter.Filter(featureBound);
                if (filterResult == DrawingFilterResult.Include) result.Add(f);
            }
            return result;
        }

        protected override IEnumerable<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> columns)
        {
            // Each stored feature is checked against every id, so output follows storage order,
            // and repeated ids do not produce repeated features.
            return features.Where(f => ids.Any(id => id == f.Id)).Select(f => f.Clone(columns));
        }

        protected override IEnumerable<Feature> GetFeaturesIntersectsBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            return GetFeaturesSpatialQueryCore(bound, SpatialQueryMode.Intersecting, columns);
        }

        protected override IEnumerable<Feature> GetFeaturesOutsideBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            return GetFeaturesSpatialQueryCore(bound, SpatialQueryMode.Disjointed, columns);
        }

        private IEnumerable<Feature> GetFeaturesSpatialQueryCore(Geometry geometry, SpatialQueryMode spatialQueryMode, IEnumerable<string> columns)
        {
            if (quadtreeIndex.IsEnabled && !quadtreeIndex.IsEmpty)
                return FeatureLayerHelper.GetFeaturesSpatialQueryCore(this, quadtreeIndex, geometry, spatialQueryMode, columns);

            // Any mode not listed in the switch leaves result false, so such a query returns
            // nothing.
            Func<Feature, bool> filterFunction = f =>
            {
                bool result = false;
                switch (spatialQueryMode)
                {
                    case SpatialQueryMode.Containing:
                        result = f.Geometry.Contains(geometry);
                        break;
                    case SpatialQueryMode.Crossing:
                        result = f.Geometry.Crosses(geometry);
                        break;
                    case SpatialQueryMode.Disjointed:
                        result = f.Geometry.Disjoints(geometry);
                        break;
                    case SpatialQueryMode.Intersecting:
                        result = f.Geometry.Intersects(geometry);
                        break;
                    case SpatialQueryMode.Overlapping:
                        result = f.Geometry.Overlaps(geometry);
                        break;
                    case SpatialQueryMode.Touching:
                        result = f.Geometry.Touches(geometry);
                        break;
                    case SpatialQueryMode.Within:
                        result = f.Geometry.Within(geometry);
                        break;
                }
                return result;
            };
            // Filtering and cloning are deferred until the caller enumerates the result.
            return features.Where(filterFunction).Select(f => f.Clone(columns));
        }

        private void AddColumns(Collection<FeatureColumn> addColumnBuffer, EditingResult editingResult)
        {
            foreach (FeatureColumn addFeatureColumn in addColumnBuffer)
            {
                // No check for an existing column with the same name; every added column counts as
                // a success.
                columns.Add(addFeatureColumn);
                editingResult.SuccessCount++;
            }
        }

        /// <summary>
        /// One message is used for every failure, whether the key is a column name or a feature id.
        /// </summary>
        private static readonly string failureReason = "The update transaction failed for an unknown reason.";

        private void UpdateColumns(Dictionary<string, FeatureColumn> editColumnBuffer, EditingResult editingResult)
        {
            foreach (var editColumn in editColumnBuffer)
            {
                FeatureColumn matchedFeatureColumn = columns.FirstOrDefault(c => c.Name == editColumn.Key);
                if (matchedFeatureColumn != null)
                {
                    int index = Columns.IndexOf(matchedFeatureColumn);
                    // Replaces the column in place to keep its position. A null replacement keeps
                    // the old column yet still counts as a success.
                    columns[index] = editColumn.Value ?? matchedFeatureColumn;
                    editingResult.SuccessCount++;
                }
                else
                {
                    // The failure is keyed by the column name that had no match.
                    editingResult.FailureReasons.Add(editColumn.Key, failureReason);
                    editingResult.FailureCount++;
                }
            }
        }

        private void RemoveColumns(Collection<string> removeColumnBuffer, EditingResult editingResult)
        {
            foreach (var removeColumn in removeColumnBuffer)
            {
                FeatureColumn matchedFeatureColumn = columns.FirstOrDefault(c => c.Name == removeColumn);
                if (matchedFeatureColumn != null)
                {
                    columns.Remove(matchedFeatureColumn);
                    editingResult.SuccessCount++;
                }
                else
                {
                    editingResult.FailureReasons.Add(removeColumn, failureReason);
                    editingResult.FailureCount++;
                }
            }
        }

        private void UpdateFeatures(NorvoTix.MapKit.Shared.KeyedCollection<Feature> editBuffer, EditingResult editingResult)
        {
            foreach (Feature editFeature in editBuffer)
            {
                // Only the first feature with a matching id is replaced.
                Feature matchedFeature = features.FirstOrDefault(f => f.Id == editFeature.Id);
                if (matchedFeature != null)
                {
                    int pos = features.IndexOf(matchedFeature);
                    // A clone is stored so later changes to the caller's edit feature do not reach
                    // the source. Field values are then stripped from the clone for keys that are
                    // not defined columns. The loop reads the original's keys, so the dictionary
                    // being altered is never the one being iterated.
                    features[pos] = editFeature.Clone();
                    foreach (string key in editFeature.FieldValues.Keys)
                    {
                        if (!columns.Any(c => c.Name == key)) features[pos].FieldValues.Remove(key);
                    }
                    // The index is updated only after it has been built, by removing the old entry
                    // and inserting the edited feature under the same id.
                    if (!quadtreeIndex.IsEmpty)
                    {
                        quadtreeIndex.Remove(editFeature.Id);
                        quadtreeIndex.Insert(editFeature);
                    }
                    editingResult.SuccessCount++;
                }
                else
                {
                    editingResult.FailureCount++;
                    editingResult.FailureReasons.Add(editFeature.Id, failureReason);
                }
            }
        }

        private void AddFeatures(NorvoTix.MapKit.Shared.KeyedCollection<Feature> addBuffer, EditingResult editingResult)
        {
            foreach (Feature addFeature in addBuffer)
            {
                features.Add(addFeature.Clone());
                // The clone just appended is the last element, so unknown fields are stripped from
                // it and not from the caller's feature.
                Feature lastFeature = features.Last();
                foreach (string key in addFeature.FieldValues.Keys)
                {
                    if (!columns.Any(c => c.Name == key)) lastFeature.FieldValues.Remove(key);
                }
                // An index that is still empty stays empty. New features reach it only when it
                // already holds entries or when BuildIndex runs.
                if (!quadtreeIndex.IsEmpty) quadtreeIndex.Insert(addFeature);
                editingResult.SuccessCount++;
            }
        }

        private void RemoveFeatures(Collection<string> removeBuffer, EditingResult editingResult)
        {
            foreach (string item in removeBuffer)
            {
                // Only the first feature with this id is removed; an unknown id is counted as a
                // failure with the shared message.
                Feature matchedFeature = features.FirstOrDefault(f => item == f.Id);
                if (matchedFeature != null)
                {
                    features.Remove(matchedFeature);
                    if (!quadtreeIndex.IsEmpty) quadtreeIndex.Remove(item);
                    editingResult.SuccessCount++;
                }
                else
                {
                    editingResult.FailureCount++;
                    editingResult.FailureReasons.Add(item, failureReason);
                }
            }
        }

        #region IEnumerator<Feature> Members

        public Feature Current
        {
            // Reads the feature at the cursor, so it is meaningful only after MoveNext has
            // returned true.
            get { return features[position]; }
        }

        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return Current; }
        }

        #endregion

        public void Dispose()
        {
        }

        #region IEnumerable<Feature> Members

        public IEnumerator<Feature> GetEnumerator()
        {
            // Hands out the list's own enumerator, so foreach over this source never touches
            // position, MoveNext or Reset.
            return features.GetEnumerator();
        }

        #endregion

        #region IEnumerator Members

        public bool MoveNext()
        {
            // The cursor keeps advancing past the end; Reset is the only way back to the start.
            position++;
            return (position < features.Count);
        }

        public void Reset()
        {
            // Setting -1 means the next MoveNext starts again at the first feature.
            position = -1;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
