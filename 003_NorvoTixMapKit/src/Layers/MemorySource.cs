using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a source that stores spatial data in memory
    /// </summary>
    public class MemorySource : FeatureSource, ISpatialIndexBuildable, IEnumerator<Feature>, IDisposable, System.Collections.IEnumerator, IEnumerable<Feature>, System.Collections.IEnumerable
    {
        private static readonly string transactionUpdateError = "The update transaction failed for an unknown reason.";
        private Collection<FeatureColumn> columns;
        private KeyedCollection<Feature> features;
        private QuadtreeIndex quadTreeIndex;
        private int recordIndexForEnumerator;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public MemorySource()
            : base()
        {
            recordIndexForEnumerator = -1;
            features = new KeyedCollection<Feature>();
            columns = new Collection<FeatureColumn>();
            // The same QuadtreeIndex instance is set as the base Index and kept in the field, so
            // both paths see the same index. It starts empty, so the linear scans are used until
            // it is built.
            Index = quadTreeIndex = new QuadtreeIndex(); //enable indexing by default
        }

        /// <summary>
        /// Gets the flags indicated types of editing is currently supported for this source.
        /// </summary>
        public override EditableTypes EditableTypes
        {
            get
            {
                return EditableTypes.All;
            }
        }

        /// <summary>
        /// Gets the columns contained in this source. 
        /// </summary>
        public Collection<FeatureColumn> Columns
        {
            get
            {
                return columns;
            }
        }

        /// <summary>
        /// Gets the collection contains features contained in this data source.
        /// </summary>
        public KeyedCollection<Feature> Features
        {
            get
            {
                return features;
            }
        }

        /// <summary>
        /// Occurs when the building spatial index is on processing.
        /// </summary>
        public event EventHandler<BuildingSpatialIndexProgressChangedEventArgs> BuildingSpatialIndexProgressChanged
        {
            // The handler is attached to the quadtree field directly. Replacing Index elsewhere
            // would not move handlers that are already subscribed.
            add { quadTreeIndex.BuildingSpatialIndexProgressChanged += value; }
            remove { quadTreeIndex.BuildingSpatialIndexProgressChanged -= value; }
        }

        /// <summary>
        /// Builds the spatial index if it hasn't been built already.
        /// </summary>
        public void BuildIndex()
        {
            BuildIndex(false);
        }

        /// <summary>
        /// Builds the spatial index.
        /// You can optionally force a rebuild if the index is already built by setting the parameter to true.
        /// </summary>
        public void BuildIndex(bool overwrite)
        {
            // A rebuild happens when there is no index, when the index is empty, or when overwrite
            // is set. The source is opened first if needed.
            if ((Index == null || Index.IsEmpty) || overwrite)
            {
                if (!IsOpened) Open();
                quadTreeIndex.Build(features);
            }
        }

        /// <summary>
        /// Returns the column in current layer.
        /// </summary>
        /// <returns>The collection contains all columns</returns>
        protected override Collection<FeatureColumn> GetColumnsCore()
        {
            // A copy of the list is returned, so callers cannot change the source's columns
            // through it.
            return new Collection<FeatureColumn>(columns.ToList());
        }

        /// <summary>
        /// Converts a unifiedColumn table to FeatureColumn table
        /// </summary>
        /// <param name="unifiedColumns">The umnified columns</param>
        /// <returns>The collection contains all feature columns</returns>
        public override Collection<FeatureColumn> ConvertToFeatureColumns(IEnumerable<UnifiedColumn> unifiedColumns)
        {
            Collection<FeatureColumn> result = new Collection<FeatureColumn>();
            unifiedColumns.ForEach(c => result.Add(new FeatureColumn(c.ColumnName, c.ColumnType.ToString(), c.MaxLength)));
            return result;
        }

        /// <summary>
        /// Loads its state from xml element.
        /// </summary>
        /// <param name="state">The xml element to load from</param>
        public override void LoadFromXml(XElement state)
        {
            // Features are read before columns, while SaveAsXml writes columns first. The loaded
            // items are added to the existing collections, and the index is not rebuilt here.
            base.LoadFromXml(state);
            state.ReadCollection("Features", Features, StorageHelper.LoadStorable<Feature>);
            state.ReadCollection("Columns", Columns, StorageHelper.LoadStorable<FeatureColumn>);
        }

        /// <summary>
        /// Serializes current object into an xml element.
        /// </summary>
        /// <returns>Serialized xml element</returns>
        public override XElement SaveAsXml()
        {
            XElement state = base.SaveAsXml();
            state.AppendEnumerable("Columns", Columns, StorageHelper.SaveStorable);
            state.AppendEnumerable("Features", Features, StorageHelper.SaveStorable);
            return state;
        }

        /// <summary>
        /// Gets the count of features in this source.
        /// </summary>
        /// <returns>The count of features.</returns>
        protected override int GetCountCore()
        {
            return features.Count;
        }

        /// <summary>
        /// Gets the features by specified required columns. 
        /// Subclass may override this function to maximum the performance.
        /// </summary>
        /// <param name="columns">The required columns of feature</param>
        /// <returns>All features</returns>
        protected override IEnumerable<Feature> GetFeaturesCore(IEnumerable<string> columns)
        {
            // Each feature is cloned with only the requested columns, so changes made to the
            // results do not reach the stored features.
            return features.Select(f => f.Clone(columns));
        }

        protected override EditingResult ApplyEditingCore()
        {
            EditingResult transactionResult = new EditingResult();

            //columns
            ProcessRemoveColumnBuffer(EditingTransaction.GetRemovedColumns(), transactionResult);
            ProcessEditColumnBuffer(EditingTransaction.GetUpdatedColumns(), transactionResult);
            ProcessAddColumnBuffer(EditingTransaction.GetAddedColumns(), transactionResult);

            //features and indexes
            ProcessRemoveBuffer(EditingTransaction.GetRemovedFeatureIds(), transactionResult);
            ProcessAddBuffer(EditingTransaction.GetAddedFeatures(), transactionResult);
            ProcessEditBuffer(EditingTransaction.GetUpdatedFeatures(), transactionResult);

            //commit buffers
            transactionResult.IsCanceled = false;

            return transactionResult;
        }

        /// <summary>
        /// Gets the bounding box of this entire data source.
        /// </summary>
        /// <returns>The boundary of current source</returns>
        protected override GeoBound GetBoundCore()
        {
            // The null-conditional operator only protects against the collection reference being
            // null. An empty collection is still passed through to CreateToInclude.
            return GeoBound.CreateToInclude(features?.Select(f => f.GetBound()));
        }

        /// <summary>
        /// Gets the features to draw.
        /// </summary>
        /// <param name="drawingBound">The bounding box of current render target</param>
        /// <param name="columns">The required columns</param>
        /// <param name="drawingFilter">To filter the feature to be return</param>
        /// <returns>Features to draw</returns>
        protected override Collection<Feature> GetFeaturesToDrawCore(GeoBound drawingBound, IEnumerable<string> columns, DrawingFilter drawingFilter, CancellationTokenSource cancellationTokenSource)
        {
            // The index is used only when it is both enabled and built. Otherwise every feature is
            // cloned and bound-tested, which costs time in proportion to the feature count.
            if (quadTreeIndex.IsEnabled && !quadTreeIndex.IsEmpty)
            {
                return FeatureLayerHelper.GetFeaturesToDrawEx(this, quadTreeIndex, drawingBound, columns, drawingFilter, cancellationTokenSource);
            }
            else
            {
                Collection<Feature> drawingFeatures = new Collection<Feature>();
                foreach (Feature item in GetFeaturesCore(columns))
                {
                    // On cancellation, the features gathered so far are returned rather than an
                    // empty collection.
                    if (cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested) return drawingFeatures;
                    GeoBound bound = item.GetBound();
                    if (!drawingBound.Disjoints(bound))
                    {
                        // The bound carries the feature id so the drawing filter can decide per
                        // feature using just the bound.
                        bound.Id = item.Id;
                        if (drawingFilter.Filter(bound) == DrawingFilterResult.Include)
                        {
                            drawingFeatures.Add(item);
                        }
                    }
                }
                return drawingFeatures;
            }
        }

        /// <summary>
        /// Gets the features by specified identifiers
        /// </summary>
        /// <param name="ids">The identifiers</param>
        /// <param name="columns">The specified columns to return</param>
        /// <returns>The features with specified identifiers</returns>
        protected override IEnumerable<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> columns)
        {
            // For each feature, every requested id is checked. For example, 1,000 features and 50
            // ids means up to 50,000 comparisons. Features are returned in source order, not in id
            // order, and a duplicate id does not produce duplicate results.
            return features.Where(f => ids.Any(id => id == f.Id)).Select(f => f.Clone(columns));
        }

        /// <summary>
        /// Gets a collection of features intersecting with the received bound.
        /// </summary>
        /// <param name="bound">The bounding box of the request</param>
        /// <returns>The collection contains all features intersecting with the specified box.</returns>
        protected override IEnumerable<Feature> GetFeaturesIntersectsBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            return GetFeaturesFromSpatialQuery(bound, SpatialQueryMode.Intersecting, columns);
        }

        /// <summary>
        /// Gets a collection of features outside with the received bound.
        /// </summary>
        /// <param name="bound">The bounding box of the request</param>
        /// <returns>The collection contains all features outside with the specified box.</returns>
        protected override IEnumerable<Feature> GetFeaturesOutsideBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            return GetFeaturesFromSpatialQuery(bound, SpatialQueryMode.Disjointed, columns);
        }

        private IEnumerable<Feature> GetFeaturesFromSpatialQuery(Geometry geometry, SpatialQueryMode spatialQueryMode, IEnumerable<string> columns)
        {
            if (quadTreeIndex.IsEnabled && !quadTreeIndex.IsEmpty)
            {
                return FeatureLayerHelper.SpatialQueryEx(this, quadTreeIndex, geometry, spatialQueryMode, columns);
            }
            else
            {
                // This is evaluated lazily: the geometry tests run when the result is enumerated,
                // against whatever the features hold at that moment. A mode not listed in the
                // switch matches nothing.
                return features.Where(f =>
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
                })
                .Select(f => f.Clone(columns));
            }
        }

        /// <summary>
        /// Added columns are appended without a duplicate check. Each one counts as a success, and
        /// a name already present will exist twice.
        /// </summary>
        private void ProcessAddColumnBuffer(Collection<FeatureColumn> addColumnBuffer, EditingResult transactionResult)
        {
            foreach (FeatureColumn newColumn in addColumnBuffer)
            {
                columns.Add(newColumn);
                transactionResult.SuccessCount++;
            }
        }

        private void ProcessEditColumnBuffer(Dictionary<string, FeatureColumn> editColumnBuffer, EditingResult transactionResult)
        {
            foreach (KeyValuePair<string, FeatureColumn> editColumn in editColumnBuffer)
            {
                FeatureColumn column = columns.FirstOrDefault(c => c.Name == editColumn.Key);
                if (column != null)
                {
                    int index = Columns.IndexOf(column);
                    // A null replacement keeps the existing column and still counts as a success.
                    // Only a missing name is a failure.
                    columns[index] = editColumn.Value ?? column;
                    transactionResult.SuccessCount++;
                }
                else
                {
                    // FailureReasons is keyed by the column name, so the same missing name
                    // appearing twice in one buffer could throw on Add.
                    transactionResult.FailureReasons.Add(editColumn.Key, transactionUpdateError);
                    transactionResult.FailureCount++;
                }
            }
        }

        private void ProcessRemoveColumnBuffer(Collection<string> removeColumnBuffer, EditingResult transactionResult)
        {
            foreach (string removeColumn in removeColumnBuffer)
            {
                FeatureColumn column = columns.FirstOrDefault(c => c.Name == removeColumn);
                if (column != null)
                {
                    columns.Remove(column);
                    transactionResult.SuccessCount++;
                }
                else
                {
                    transactionResult.FailureReasons.Add(removeColumn, transactionUpdateError);
                    transactionResult.FailureCount++;
                }
            }
        }

        private void ProcessEditBuffer(KeyedCollection<Feature> editBuffer, EditingResult transactionResult)
        {
            foreach (Feature editFeature in editBuffer)
            {
                Feature feature = features.FirstOrDefault(f => f.Id == editFeature.Id);
                if (feature != null)
                {
                    int index = features.IndexOf(feature);
                    // The stored feature is a clone, so later changes to the transaction's feature
                    // object do not reach the source. The index is refreshed from the edit
                    // feature, which carries the same id.
                    features[index] = editFeature.Clone();
                    // Extra values are pruned from the stored clone, not from the edit feature. A
                    // field whose column was not in the column list is dropped silently and still
                    // counts as a success.
                    foreach (string key in editFeature.FieldValues.Keys)
                    {
                        //if editFeature has more column than table, remove the extra value
                        if (!columns.Any(c => c.Name == key))
                        {
                            features[index].FieldValues.Remove(key);
                        }
                    }
                    // The index is only kept in step while it has content. An empty index is left
                    // empty, so queries keep using the linear scan until BuildIndex fills it.
                    if (!quadTreeIndex.IsEmpty)
                    {
                        // Remove then insert is how the index picks up a changed geometry.
                        // Inserting alone could leave an entry for the old bound under the same
                        // id.
                        quadTreeIndex.Remove(editFeature.Id);
                        quadTreeIndex.Insert(editFeature);
                    }
                    transactionResult.SuccessCount++;
                }
                else
                {
                    transactionResult.FailureCount++;
                    transactionResult.FailureReasons.Add(editFeature.Id, transactionUpdateError);
                }
            }
        }

        /// <summary>
        /// Adding never fails here: every feature in the buffer is counted as a success, and no
        /// duplicate-id check is made.
        /// </summary>
        private void ProcessAddBuffer(KeyedCollection<Feature> addBuffer, EditingResult transactionResult)
        {
            foreach (Feature newFeature in addBuffer)
            {
                // A clone is stored, and Last() is then used to prune it. This relies on Add
                // appending to the end of the collection.
                features.Add(newFeature.Clone());
                Feature feature = features.Last();
                foreach (string key in newFeature.FieldValues.Keys)
                {
                    //if newFeature has more column than table, remove the extra value
                    if (!columns.Any(c => c.Name == key))
                    {
                        feature.FieldValues.Remove(key);
                    }
                }
                // Same rule as edits: when the index is empty it is not populated piecemeal,
                // because a partly filled index would return incomplete results to indexed
                // queries.
                if (!quadTreeIndex.IsEmpty)
                {
                    quadTreeIndex.Insert(newFeature);
                }
                transactionResult.SuccessCount++;
            }
        }

        private void ProcessRemoveBuffer(Collection<string> removeBuffer, EditingResult transactionResult)
        {
            foreach (string item in removeBuffer)
            {
                Feature feature = features.FirstOrDefault(f => item == f.Id);
                if (feature != null)
                {
                    features.Remove(feature);
                    if (!quadTreeIndex.IsEmpty)
                    {
                        quadTreeIndex.Remove(item);
                    }
                    transactionResult.SuccessCount++;
                }
                else
                {
                    transactionResult.FailureCount++;
                    transactionResult.FailureReasons.Add(item, transactionUpdateError);
                }
            }
        }

        /// <summary>
        /// These members come from the IEnumerator implementation, which keeps its own cursor
        /// separate from GetEnumerator. MoveNext moves the cursor; Current is only valid after
        /// MoveNext has returned true and before Reset.
        /// </summary>
        public Feature Current { get { return features[recordIndexForEnumerator]; } }
        object System.Collections.IEnumerator.Current { get { return Current; } }
        public void Dispose() { }
        /// <summary>
        /// Foreach uses this method and enumerates the collection directly. It does not touch
        /// recordIndexForEnumerator.
        /// </summary>
        public System.Collections.Generic.IEnumerator<Feature> GetEnumerator() { return features.GetEnumerator(); }
        public bool MoveNext() { recordIndexForEnumerator++; return (recordIndexForEnumerator < features.Count); }
        public void Reset() { recordIndexForEnumerator = -1; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
