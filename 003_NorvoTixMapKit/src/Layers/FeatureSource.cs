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
    /// Defines a source of the data.
    /// </summary>
    public abstract class FeatureSource : IStorable
    {
        /// <summary>
        /// The back storage projection field.
        /// </summary>
        private Projection projection;

        /// <summary>
        /// The back storage editing transaction field.
        /// </summary>
        private EditingTransaction editingTransaction;

        /// <summary>
        /// A cache contains FeatureColumns object which has been gotten.
        /// </summary>
        private Collection<FeatureColumn> columnsCache;

        /// <summary>
        /// The back storage query filter field.
        /// </summary>
        private DataFilter filter;

        /// <summary>
        /// A collection contains filtered feature's IDs.
        /// </summary>
        private List<string> filteredIds = new List<string>();

        /// <summary>
        /// The back storage "GettingFeaturesToDraw" event field.
        /// </summary>
        private EventHandler<GettingFeaturesToDrawEventArgs> gettingFeaturesToDrawEvent;

        /// <summary>
        /// The back storage "GottenFeaturesToDraw" event field.
        /// </summary>
        private EventHandler<GottenFeaturesToDrawEventArgs> gottenFeaturesToDrawEvent;

        /// <summary>
        /// The back storage spatial index field.
        /// </summary>
        private IIndex index;

        /// <summary>
        /// A flag indicates whether a source being opened.
        /// </summary>
        private bool isOpened;

        /// <summary>
        /// Raises when getting features to draw.
        /// </summary>
        public event EventHandler<GettingFeaturesToDrawEventArgs> GettingFeaturesToDraw
        {
            add
            {
                // Lock-free subscribe. The handler is combined into a snapshot, and the new
                // delegate is stored only if the field still holds that snapshot. If another
                // thread changed it in between, CompareExchange returns the newer value and the
                // loop retries, so neither change is lost.
                EventHandler<GettingFeaturesToDrawEventArgs> oldValue;
                EventHandler<GettingFeaturesToDrawEventArgs> value2 = this.gettingFeaturesToDrawEvent;
                do
                {
                    oldValue = value2;
                    EventHandler<GettingFeaturesToDrawEventArgs> value3 = (EventHandler<GettingFeaturesToDrawEventArgs>)Delegate.Combine(oldValue, value);
                    // CompareExchange returns the value the field held before the call. The loop
                    // ends only when that equals the snapshot, meaning the swap took effect.
                    value2 = System.Threading.Interlocked.CompareExchange(ref this.gettingFeaturesToDrawEvent, value3, oldValue);
                }
                while ((object)value2 != (object)oldValue);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
                // added leaves the delegate unchanged.
                EventHandler<GettingFeaturesToDrawEventArgs> oldValue;
                EventHandler<GettingFeaturesToDrawEventArgs> value2 = this.gettingFeaturesToDrawEvent;
                do
                {
                    oldValue = value2;
                    EventHandler<GettingFeaturesToDrawEventArgs> value3 = (EventHandler<GettingFeaturesToDrawEventArgs>)Delegate.Remove(oldValue, value);
                    value2 = System.Threading.Interlocked.CompareExchange(ref this.gettingFeaturesToDrawEvent, value3, oldValue);
                }
                while ((object)value2 != (object)oldValue);
            }
        }

        /// <summary>
        /// Raises when gotten features to draw.
        /// </summary>
        public event EventHandler<GottenFeaturesToDrawEventArgs> GottenFeaturesToDraw
        {
            add
            {
                // Lock-free subscribe. It retries until the combined delegate replaces the exact
                // snapshot it was built from, so concurrent subscriptions are not lost.
                EventHandler<GottenFeaturesToDrawEventArgs> oldValue;
                EventHandler<GottenFeaturesToDrawEventArgs> value2 = this.gottenFeaturesToDrawEvent;
                do
                {
                    oldValue = value2;
                    EventHandler<GottenFeaturesToDrawEventArgs> value3 = (EventHandler<GottenFeaturesToDrawEventArgs>)Delegate.Combine(oldValue, value);
                    value2 = System.Threading.Interlocked.CompareExchange(ref this.gottenFeaturesToDrawEvent, value3, oldValue);
                }
                while ((object)value2 != (object)oldValue);
            }
            remove
            {
                // Lock-free unsubscribe with the same compare-and-retry rule as add.
                EventHandler<GottenFeaturesToDrawEventArgs> oldValue;
                EventHandler<GottenFeaturesToDrawEventArgs> value2 = this.gottenFeaturesToDrawEvent;
                do
                {
                    oldValue = value2;
                    EventHandler<GottenFeaturesToDrawEventArgs> value3 = (EventHandler<GottenFeaturesToDrawEventArgs>)Delegate.Remove(oldValue, value);
                    value2 = System.Threading.Interlocked.CompareExchange(ref this.gottenFeaturesToDrawEvent, value3, oldValue);
                }
                while ((object)value2 != (object)oldValue);
            }
        }

        /// <summary>
        /// Gets the spatial index of this feature source.
        /// </summary>
        public IIndex Index
        {
            get { return this.index; }
            protected set { this.index = value; }
        }

        /// <summary>
        /// Gets a value indicates whether this source has been opened.
        /// </summary>
        public bool IsOpened
        {
            get { return this.isOpened; }
            protected set { this.isOpened = value; }
        }

        /// <summary>
        /// Gets or sets the projection.
        /// </summary>
        public Projection Projection
        {
            get { return this.projection; }
            set { this.projection = value; }
        }

        /// <summary>
        /// Gets the editing types of this source.
        /// </summary>
        public virtual EditableTypes EditableTypes => EditableTypes.None;

        /// <summary>
        /// Gets the current editing transaction.
        /// </summary>
        protected EditingTransaction EditingTransaction => this.editingTransaction;

        /// <summary>
        /// Gets or sets the query filter.
        /// </summary>
        public DataFilter Filter
        {
            get { return this.filter; }
            set { this.filter = value; }
        }

        /// <summary>
        /// Gets the collection contains filtered feature's IDs.
        /// </summary>
        public List<string> FilteredIds
        {
            get { return this.filteredIds; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureSource"/> class.
        /// </summary>
        protected FeatureSource()
        {
            // Each source starts with a Proj4Projection and an empty transaction, so Projection is
            // non-null unless a caller sets it to null.
            this.projection = new Proj4Projection();
            this.editingTransaction = new EditingTransaction();
        }

        /// <summary>
        /// Gets all features from the underlying data.
        /// </summary>
        /// <param name="columns">An exists column names set which you wnat to contain in the returned feature.</param>
        /// <returns>An enumerator of features whose type is feature.</returns>
        protected abstract IEnumerable<Feature> GetFeaturesCore(IEnumerable<string> columns);

        /// <summary>
        /// Applies this editing transaction.
        /// </summary>
        /// <returns>An editing result of this editing transaction.</returns>
        public EditingResult ApplyEditing()
        {
            // The editability check comes first, so a read-only source throws before it is opened
            // or any cache is touched.
            ValidationHelper.CheckIsEditable(this.EditableTypes);

            this.Open();
            // Applied edits may add, remove or change columns, so the column cache is dropped and
            // the next GetColumns call reads the schema again.
            this.columnsCache?.Clear();
            var result = this.ApplyEditingCore();

            // The transaction is cleared only after ApplyEditingCore returns. If it throws, the
            // pending edits are kept and can be applied again or cancelled.
            this.editingTransaction.Clear();
            return result;
        }

        /// <summary>
        /// Applies this editing transaction.
        /// </summary>
        /// <returns>An editing result of this editing transaction.</returns>
        protected virtual EditingResult ApplyEditingCore()
        {
            // The base source supports no editing. A subclass that reports any EditableTypes must
            // override this, or ApplyEditing throws after the checks pass.
            throw new NotSupportedException("Applying this editing transaction does not support.");
        }

        /// <summary>
        /// Cancels current editing.
        /// </summary>
        public void CancelEditing()
        {
            // Cancelling only discards pending edits. It does not open the source or clear the
            // column cache.
            ValidationHelper.CheckIsEditable(this.EditableTypes);

            this.editingTransaction.Clear();
        }

        /// <summary>
        /// Adds a feature.
        /// </summary>
        /// <param name="feature">The feature to add.</param>
        public virtual void AddFeature(Feature feature)
        {
            ValidationHelper.CheckIsSupportEditingType(EditableTypes, EditableTypes.FeatureAdding);
            ValidationHelper.CheckParamIsNotNull(feature, "feature");
            Open();
            // Pending features are stored in the source's own projection, so the transaction never
            // needs the display projection when it is applied.
            var featureToDraw = projection != null ? projection.ConvertToSource(feature) : feature;
            this.editingTransaction.AddFeature(featureToDraw);
        }

        /// <summary>
        /// Adds a set of features to this source.
        /// </summary>
        /// <param name="features">A set of features.</param>
        public void AddFeatures(IEnumerable<Feature> features)
        {
            // Each feature goes through AddFeature with its own checks and conversion. A null in
            // the sequence throws partway through, after the earlier features were queued.
            foreach (var feature in features)
            {
                this.AddFeature(feature);
            }
        }

        /// <summary>
        /// Removes a feature from this feature source.
        /// </summary>
        /// <param name="feature">The feature to remove.</param>
        public void RemoveFeature(Feature feature)
        {
            // The feature must not be null; only its Id is used.
            this.RemoveFeature(feature.Id);
        }

        /// <summary>
        /// Removes a set of features from this source.
        /// </summary>
        /// <param name="features">A set of features.</param>
        public void RemoveFeatures(IEnumerable<Feature> features)
        {
            this.RemoveFeatures(features.Select(f => f.Id));
        }

        /// <summary>
        /// Removes a feature from this feature source by a specific identity.
        /// </summary>
        /// <param name="id">The feature's identity.</param>
        public virtual void RemoveFeature(string id)
        {
            ValidationHelper.CheckIsSupportEditingType(EditableTypes, EditableTypes.FeatureRemoving);
            Open();
            // A null or empty id is ignored silently, but the editability check and Open still run
            // first.
            if (!string.IsNullOrEmpty(id))
            {
                this.editingTransaction.RemoveFeature(id);
            }
        }

        /// <summary>
        /// Removes a set of features from this source.
        /// </summary>
        /// <param name="ids">A set of identities.</param>
        public void RemoveFeatures(IEnumerable<string> ids)
        {
            foreach (var id in ids)
            {
                this.RemoveFeature(id);
            }
        }

        /// <summary>
        /// Updates a feature.
        /// </summary>
        /// <param name="feature">The feature to update.</param>
        public virtual void UpdateFeature(Feature feature)
        {
            ValidationHelper.CheckIsSupportEditingType(EditableTypes, EditableTypes.FeatureUpdating);
            ValidationHelper.CheckParamIsNotNull(feature, "feature");
            Open();
            // Like adding, an update is queued in source coordinates.
            var featureToDraw = projection != null ? projection.ConvertToSource(feature) : feature;
            this.editingTransaction.UpdateFeature(featureToDraw);
        }

        /// <summary>
        /// Updates a set of features.
        /// </summary>
        /// <param name="features"> A set of features.</param>
        public void UpdateFeatures(IEnumerable<Feature> features)
        {
            foreach (var feature in features)
            {
                this.UpdateFeature(feature);
            }
        }

        /// <summary>
        /// Removes a feature's column which specifies by a specific column name.
        /// </summary>
        /// <param name="column">The specifying column name.</param>
        public virtual void RemoveColumn(string column)
        {
            ValidationHelper.CheckIsSupportEditingType(EditableTypes, EditableTypes.ColumnRemoving);
            Open();
            // The name is passed to the transaction as is; no check is made here that the column
            // exists.
            this.editingTransaction.RemoveColumn(column);
        }

        /// <summary>
        /// Removes a set of columns.
        /// </summary>
        /// <param name="columns">A set of column names which need to remove.</param>
        public void RemoveColumns(IEnumerable<string> columns)
        {
            foreach (var column in columns)
            {
                this.RemoveColumn(column);
            }
        }

        /// <summary>
        /// Adds a column into this source.
        /// </summary>
        /// <param name="column">The column to add.</param>
        public virtual void AddColumn(FeatureColumn column)
        {
            ValidationHelper.CheckIsSupportEditingType(EditableTypes, EditableTypes.ColumnAdding);
            Open();
            this.editingTransaction.AddColumn(column);
        }

        /// <summary>
        /// Adds a set of columns into this source.
        /// </summary>
        /// <param name="columns">A set of columns.</param>
        public void AddColumns(IEnumerable<FeatureColumn> columns)
        {
            foreach (var column in columns)
            {
                this.AddColumn(column);
            }
        }

        /// <summary>
        /// Updates a column.
        /// </summary>
        /// <param name="oldColumn">The old column name.</param>
        /// <param name="newColumn">The new column to edit.</param>
        public virtual void UpdateColumn(FeatureColumn oldColumn, FeatureColumn newColumn)
        {
            ValidationHelper.CheckIsSupportEditingType(EditableTypes, EditableTypes.ColumnUpdating);
            Open();
            // Only the old column's name is used to find the column; its other properties are not
            // compared.
            this.editingTransaction.UpdateColumn(oldColumn.Name, newColumn);
        }

        /// <summary>
        /// Updates a set of columns.
        /// </summary>
        /// <param name="columnsToEdit">A set of column names to update.</param>
        public void UpdateColumns(IDictionary<FeatureColumn, FeatureColumn> columnsToEdit)
        {
            // Each key is the column to replace and its value is the replacement.
            foreach (var column in columnsToEdit)
            {
                this.UpdateColumn(column.Key, column.Value);
            }
        }

        /// <summary>
        /// Gets count of records in this feature source.
        /// </summary>
        /// <returns>The record's count.</returns>
        public int GetCount()
        {
            this.Open();
            return this.GetCountCore();
        }

        /// <summary>
        /// Gets count of records in this feature source.
        /// </summary>
        /// <returns>The record's count.</returns>
        protected virtual int GetCountCore()
        {
            // The default count enumerates every feature with no columns requested. Subclasses
            // that can count cheaply should override it.
            return this.GetFeaturesCore(null).Count();
        }

        /// <summary>
        /// Gets the count of forming records of this layer.
        /// </summary>
        /// <returns>The count of forming records.</returns>
        public virtual int GetDiscardedCount()
        {
            return 0;
        }

        /// <summary>
        /// Gets unique field values which specified column's name.
        /// </summary>
        /// <param name="columnName">A special column name.</param>
        /// <returns>A set of values.</returns>
        public Collection<string> GetUniqueFieldValues(string columnName)
        {
            this.Open();
            return this.GetUniqueFieldValuesCore(columnName);
        }

        /// <summary>
        /// Gets unique field values which specified column's name.
        /// </summary>
        /// <param name="columnName">A special column name.</param>
        /// <returns>A set of values.</returns>
        protected virtual Collection<string> GetUniqueFieldValuesCore(string columnName)
        {
            // This goes through the public GetFeatures, so hidden ids are excluded and geometries
            // are reprojected, even though only the one column is read. Distinct compares values
            // as ordinal strings, so "A" and "a" are kept apart.
            return new Collection<string>(this.GetFeatures(new[] { columnName })
                .Select(f => f.FieldValues[columnName])
                .Distinct()
                .ToList());
        }

        /// <summary>
        /// Gets all features.
        /// </summary>
        /// <returns>An enumerator of features whose type is feature.</returns>
        public virtual IEnumerable<Feature> GetFeatures()
        {
            // By default no attribute columns are requested, only what GetFeaturesCore returns for
            // an empty column list.
            return this.GetFeatures(RequireColumnsType.None);
        }

        /// <summary>
        /// Gets all features.
        /// </summary>
        /// <param name="requireColumnsType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>An enumerator of features whose type is feature.</returns>
        public IEnumerable<Feature> GetFeatures(RequireColumnsType requireColumnsType)
        {
            var columns = this.GetRequireColumns(requireColumnsType);
            return this.GetFeatures(columns);
        }

        /// <summary>
        /// Gets all features.
        /// </summary>
        /// <param name="columns">Exists only if you want to point what fields you want to load from the shapefile.</param>
        /// <returns>An enumerator of features whose type is feature.</returns>
        public IEnumerable<Feature> GetFeatures(IEnumerable<string> columns)
        {
            return this.GetFeatures(columns, this.projection);
        }

        /// <summary>
        /// Gets all features.
        /// </summary>
        /// <param name="columns">Exists only if you want to point what fields you want to load from the shapefile.</param>
        /// <param name="projection">Represents the projection used to convert data. If not provided, all data will use the default projection.</param>
        /// <returns>An enumerator of features whose type is feature.</returns>
        public IEnumerable<Feature> GetFeatures(IEnumerable<string> columns, Projection projection)
        {
            this.Open();
            var features = this.GetFeaturesCore(columns);

            // List.Contains is a linear scan, so this step costs roughly the feature count times
            // the hidden-id count.
            if (this.filteredIds.Count > 0)
            {
                features = features.Where(f => !this.filteredIds.Contains(f.Id));
            }

            // Because this method uses yield return, nothing in its body runs until the result is
            // enumerated, including Open and GetFeaturesCore. Reprojection writes the new geometry
            // back onto each feature object, so the yielded feature carries target coordinates.
            if (projection != null && projection.CanReproject)
            {
                foreach (var feature in features)
                {
                    feature.Geometry = projection.ConvertToTarget(feature.Geometry);
                    yield return feature;
                }
            }
            else
            {
                foreach (var feature in features)
                {
                    yield return feature;
                }
            }
        }

        /// <summary>
        /// Gets the bound of this feature source.
        /// </summary>
        /// <returns>The bound.</returns>
        public GeoBound GetBound()
        {
            this.Open();
            GeoBound bound = this.GetBoundCore();
            // A null bound from the core is passed through unchanged.
            if (bound != null && this.projection != null)
            {
                bound = this.projection.ConvertToTarget(bound);
            }

            return bound;
        }

        /// <summary>
        /// Gets the bound of this feature source which targets this feature source's projection.
        /// </summary>
        /// <returns>The bound.</returns>
        protected virtual GeoBound GetBoundCore()
        {
            GeoBound bound = null;
            foreach (var feature in this.GetFeaturesCore(null))
            {
                if (bound == null)
                {
                    bound = (GeoBound)feature.Geometry.GetBound().Clone();
                }
                else
                {
                    bound.Expand(feature.Geometry);
                }
            }

            return bound ?? new GeoBound(double.MinValue, double.MinValue, double.MinValue, double.MinValue);
        }

        /// <summary>
        /// Gets a specified column info.
        /// </summary>
        /// <param name="columnName">A column name.</param>
        /// <returns>A column info.</returns>
        public virtual FeatureColumn GetColumn(string columnName)
        {
            return this.GetColumns().FirstOrDefault(c => c.Name == columnName);
        }

        /// <summary>
        /// Gets all columns info.
        /// </summary>
        /// <returns>A set of column info.</returns>
        public Collection<FeatureColumn> GetColumns()
        {
            this.Open();
            // A null or empty cache is refilled, so a source that truly has no columns calls
            // GetColumnsCore every time.
            if (this.columnsCache == null || this.columnsCache.Count == 0)
            {
                this.columnsCache = this.GetColumnsCore();
            }

            // A copy is returned so callers cannot change the cached list.
            return new Collection<FeatureColumn>(this.columnsCache.ToList());
        }

        /// <summary>
        /// Gets all columns info.
        /// </summary>
        /// <returns>A set of column info.</returns>
        protected virtual Collection<FeatureColumn> GetColumnsCore()
        {
            return new Collection<FeatureColumn>();
        }

        /// <summary>
        /// Converts FeatureColumns to UnifiedColumns.
        /// </summary>
        /// <param name="featureColumns">Specifying columns' values.</param>
        /// <returns>A set of UnifiedColumns.</returns>
        public virtual Collection<UnifiedColumn> ConvertToUnifiedColumns(IEnumerable<FeatureColumn> featureColumns)
        {
            var result = new Collection<UnifiedColumn>();
            foreach (var featureColumn in featureColumns)
            {
                UnifiedColumn usc = new UnifiedColumn(featureColumn.Name, UnifiedColumnType.Text, featureColumn.MaxLength);
                UnifiedColumnType usct = UnifiedColumnType.Text;
                // Type names are matched without regard to case. For example "double" maps to
                // Number, and "Date" maps to Date. Any name not listed maps to Text.
                switch (featureColumn.DataType.ToUpperInvariant())
                {
                    case "FLOAT":
                    case "DOUBLE":
                    case "NUMBER":
                        {
                            usct = UnifiedColumnType.Number;
                            break;
                        }
                    case "LOGICAL":
                    case "BOOLEAN":
                        {
                            usct = UnifiedColumnType.Boolean;
                            break;
                        }
                    case "MEMO":
                        {
                            usct = UnifiedColumnType.Memo;
                            break;
                        }
                    case "DATE":
                        {
                            usct = UnifiedColumnType.Date;
                            break;
                        }
                    case "TEXT":
                    case "STRING":
                    default:
                        {
                            usct = UnifiedColumnType.Text;
                            break;
                        }
                }

                usc.ColumnType = usct;
                result.Add(usc);
            }

            return result;
        }

        /// <summary>
        /// Converts UnifiedColumns to Feature Columns.
        /// </summary>
        /// <param name="unifiedColumns">A set of UnifiedColumn contained specifying column's values.</param>
        /// <returns>Source columns.</returns>
        public virtual Collection<FeatureColumn> ConvertToFeatureColumns(IEnumerable<UnifiedColumn> unifiedColumns)
        {
            var result = new Collection<FeatureColumn>();
            unifiedColumns.ForEach(c =>
            {
                // The column type is passed on by its name.
                result.Add(new FeatureColumn(c.ColumnName, c.ColumnType.ToString(), c.MaxLength));
            });

            return result;
        }

        /// <summary>
        /// Gets a feature by a specific id.
        /// </summary>
        /// <param name="id">The feature's id.</param>
        /// <returns>The queried feature.</returns>
        public Feature GetFeatureById(string id)
        {
            return this.GetFeatureById(id, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets a feature by a specific id.
        /// </summary>
        /// <param name="id">The feature's id.</param>
        /// <param name="requireColumnsType">A filter to specify which columns will be return.</param>
        /// <returns>The queried feature.</returns>
        public Feature GetFeatureById(string id, RequireColumnsType requireColumnsType)
        {
            var columns = this.GetRequireColumns(requireColumnsType);
            return this.GetFeatureById(id, columns);
        }

        /// <summary>
        /// Gets a feature by a specific id.
        /// </summary>
        /// <param name="id">The feature's id.</param>
        /// <param name="columns">An exists column names set which you wnat to contain in the returned feature.</param>
        /// <returns>The queried feature.</returns>
        public Feature GetFeatureById(string id, IEnumerable<string> columns)
        {
            return this.GetFeatureById(id, columns, this.projection);
        }

        /// <summary>
        /// Gets a feature by a specific id.
        /// </summary>
        /// <param name="id">The feature's id.</param>
        /// <param name="columns">An exists column names set which you wnat to contain in the returned feature.</param>
        /// <param name="projection">A projection which use to reproject data.</param>
        /// <returns>The queried feature.</returns>
        public Feature GetFeatureById(string id, IEnumerable<string> columns, Projection projection)
        {
            // Returns null when no feature has this id.
            return this.GetFeaturesByIds(new[] { id }, columns, projection).FirstOrDefault();
        }

        /// <summary>
        /// Gets features by a specific set of ids.
        /// </summary>
        /// <param name="ids">The specific set of ids.</param>
        /// <param name="requireColumnsType">A filter to specify which columns will be return.</param>
        /// <returns>An enumerator of features which has specific ids.</returns>
        public IEnumerable<Feature> GetFeaturesByIds(IEnumerable<string> ids, RequireColumnsType requireColumnsType)
        {
            var columns = this.GetRequireColumns(requireColumnsType);
            return this.GetFeaturesByIds(ids, columns);
        }

        /// <summary>
        /// Gets features by a specific set of ids.
        /// </summary>
        /// <param name="ids">The specific set of ids.</param>
        /// <param name="columns">An exists column names set which you wnat to contain in the returned feature.</param>
        /// <returns>An enumerator of features which has specific ids.</returns>
        public IEnumerable<Feature> GetFeaturesByIds(IEnumerable<string> ids, IEnumerable<string> columns)
        {
            return this.GetFeaturesByIds(ids, columns, this.projection);
        }

        /// <summary>
        /// Gets features by a specific set of ids.
        /// </summary>
        /// <param name="ids">The specific set of ids.</param>
        /// <param name="columns">An exists column names set which you wnat to contain in the returned feature.</param>
        /// <param name="projection">A projection which use to reproject data.</param>
        /// <returns>An enumerator of features which has specific ids.</returns>
        public IEnumerable<Feature> GetFeaturesByIds(IEnumerable<string> ids, IEnumerable<string> columns, Projection projection)
        {
            this.Open();
            var features = this.GetFeaturesByIdsCore(ids, columns);
            // Unlike SpatialQuery, reprojection here also requires CanReproject.
            if (projection != null && projection.CanReproject)
            {
                // Conversion is lazy and runs as each feature is enumerated; a null result from
                // the core stays null.
                features = features?.Select(f => projection.ConvertToTarget(f));
            }

            return features;
        }

        /// <summary>
        /// Gets features by a specific set of ids.
        /// </summary>
        /// <param name="ids">The specific set of ids.</param>
        /// <param name="columns">An exists column names set which you wnat to contain in the returned feature.</param>
        /// <returns>An enumerator of features which has specific ids.</returns>
        protected virtual IEnumerable<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> columns)
        {
            // The default scans every feature and checks each against every id, roughly the
            // feature count times the id count. A duplicate id does not yield the feature twice.
            return this.GetFeaturesCore(columns).Where(f => ids.Any(id => f.Id == id));
        }

        /// <summary>
        /// Gets feature by a specified bound.
        /// </summary>
        /// <param name="drawingBound">A bound.</param>
        /// <param name="columns">An exists column names set which you wnat to contain in the returned feature.</param>
        /// <param name="screenWidth">The screen width value.</param>
        /// <param name="screenHeight">The screen height value.</param>
        /// <param name="cancellationTokenSource">A token source which control cancellation.</param>
        /// <returns>Returns all intersected features.</returns>
        public Collection<Feature> GetFeaturesToDraw(GeoBound drawingBound, IEnumerable<string> columns, double screenWidth, double screenHeight, CancellationTokenSource cancellationTokenSource)
        {
            this.Open();
            // The clone keeps the bound in the caller's target projection for the DrawingFilter,
            // while drawingBound is reassigned to source coordinates below. Without the clone both
            // would hold whichever value was assigned last.
            var clonedClipBound = (GeoBound)drawingBound.Clone();
            var needReproject = this.Projection != null && this.Projection.CanReproject;
            if (needReproject)
            {
                drawingBound = this.Projection.ConvertToSource(drawingBound);
            }

            // Screen sizes are truncated to int, so a width of 1023.7 becomes 1023.
            DrawingFilter drawingFilter = new DrawingFilter(clonedClipBound, this.Projection, (int)screenWidth, (int)screenHeight);

            var gettingFeaturesToDrawEventArgs =
                new GettingFeaturesToDrawEventArgs(drawingBound, columns, drawingFilter);
            this.OnGettingFeaturesToDraw(gettingFeaturesToDrawEventArgs);

            // If a handler cancels, the features it supplied are returned as they are. The core
            // fetch, the hidden-id and filter steps, reprojection and the GottenFeaturesToDraw
            // event are all skipped.
            if (gettingFeaturesToDrawEventArgs.Cancel)
            {
                return gettingFeaturesToDrawEventArgs.Features;
            }

            // The handler may have replaced the column list. The filter's column is added so
            // filter.Match can read its value even when the caller did not ask for it, and
            // Distinct keeps it from appearing twice.
            columns = this.ConcatFilterColumn(gettingFeaturesToDrawEventArgs.Columns);
            var features = this.GetFeaturesToDrawCore(drawingBound, columns, drawingFilter, cancellationTokenSource);

            // temp carries the chained conditions. The filter step below builds on the hidden-id
            // step, so a feature must pass both to be kept. The collection is rebuilt only when a
            // condition was applied.
            var temp = features as IEnumerable<Feature>;
            if (this.filteredIds.Count > 0)
            {
                temp = temp.Where(f => !this.filteredIds.Contains(f.Id));
                features = new Collection<Feature>(temp.ToList());
            }

            // 过滤
            if (this.filter != null)
            {
                temp = temp.Where(f => this.filter.Match(f));
                features = new Collection<Feature>(temp.ToList());
            }

            // Filtering runs on the features as fetched in source coordinates. Only the survivors
            // are reprojected, in place on their geometry.
            if (needReproject)
            {
                features.ForEach(f => f.Geometry = this.Projection.ConvertToTarget(f.Geometry));
            }

            // Features the drawing filter reduced to bounds are added back here with a simplified
            // geometry. These features never passed through the hidden-id or filter steps above.
            foreach (var filteredBound in gettingFeaturesToDrawEventArgs.DrawingFilter.FilteredBounds)
            {
                // On cancellation the partly built collection is returned at once, and
                // GottenFeaturesToDraw is not raised.
                if (cancellationTokenSource != null)
                {
                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        return features;
                    }
                }

                if (this.filteredIds.Contains(filteredBound.Id))
                {
                    continue;
                }

                // A feature the drawing filter already holds is reused. Otherwise it is fetched by
                // id, which opens the source and reprojects with this source's projection; its
                // geometry is replaced just below anyway.
                Feature feature = null;
                if (gettingFeaturesToDrawEventArgs.DrawingFilter.FilteredFeatures.Contains(filteredBound.Id))
                {
                    feature = gettingFeaturesToDrawEventArgs.DrawingFilter.FilteredFeatures[filteredBound.Id];
                }
                else
                {
                    feature = this.GetFeaturesByIds(new[] { filteredBound.Id }, columns).FirstOrDefault();
                }

                // The geometry becomes a simplified shape built from the filtered bound, using the
                // feature's own well-known type so that, for example, a line stays a line.
                var geometry = DrawingFilter.SimplifyBound(filteredBound, feature.Geometry.WellKnownType);
                feature.Geometry = geometry;

                // The filter is checked again because these features bypassed the earlier filter
                // step.
                if (this.filter == null || this.filter.Match(feature))
                {
                    features.Add(feature);
                }
            }

            // Features supplied by GettingFeaturesToDraw handlers are appended after the fetched
            // ones. GottenFeaturesToDraw handlers may replace the final set through
            // result.Features.
            var result =
                new GottenFeaturesToDrawEventArgs(features.Concat(gettingFeaturesToDrawEventArgs.Features));
            this.OnGottenFeaturesToDraw(result);
            return result.Features;
        }

        /// <summary>
        /// Gets feature by a specified bound.
        /// </summary>
        /// <param name="drawingBound">A bound.</param>
        /// <param name="columns">An exists column names set which you wnat to contain in the returned feature.</param>
        /// <param name="drawingFilter">The drawing filter of this drawing.</param>
        /// <param name="cancellationTokenSource">A token source which control cancellation.</param>
        /// <returns>Returns all intersected features.</returns>
        protected virtual Collection<Feature> GetFeaturesToDrawCore(GeoBound drawingBound, IEnumerable<string> columns, DrawingFilter drawingFilter, CancellationTokenSource cancellationTokenSource)
        {
            // Every feature is loaded into a list first, then kept only if its bounding box is not
            // disjoint from the drawing bound. This is a coarse box test, not an exact geometry
            // test.
            return new Collection<Feature>(this.GetFeaturesCore(columns)
                .ToList()
                .Where(f => !f.GetBound().Disjoints(drawingBound))
                .ToList());
        }

        /// <summary>
        /// Gets features set by a specified geometry and query mode.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="spatialQueryMode">A query mode.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> SpatialQuery(Geometry geometry, SpatialQueryMode spatialQueryMode)
        {
            return this.SpatialQuery(geometry, spatialQueryMode, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets features set by a specified geometry and query mode.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="spatialQueryMode">A query mode.</param>
        /// <param name="requireColumnsType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> SpatialQuery(Geometry geometry, SpatialQueryMode spatialQueryMode, RequireColumnsType requireColumnsType)
        {
            return this.SpatialQuery(geometry, spatialQueryMode, this.GetRequireColumns(requireColumnsType));
        }

        /// <summary>
        /// Gets features set by a specified geometry and query mode.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="spatialQueryMode">A query mode.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> SpatialQuery(Geometry geometry, SpatialQueryMode spatialQueryMode, IEnumerable<string> columns)
        {
            return this.SpatialQuery(geometry, spatialQueryMode, columns, this.projection);
        }

        /// <summary>
        /// Gets features set by a specified geometry and query mode.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="spatialQueryMode">A query mode.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <param name="projection">(Exists only if you want to specify the projection used to reproject.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> SpatialQuery(Geometry geometry, SpatialQueryMode spatialQueryMode, IEnumerable<string> columns, Projection projection)
        {
            this.Open();
            // Any non-null projection is used to convert the query geometry to source coordinates;
            // CanReproject is not consulted here.
            if (projection != null)
            {
                geometry = projection.ConvertToSource(geometry);
            }

            IEnumerable<Feature> result = null;
            // Each listed mode is handed to the internal query. A mode not listed leaves result
            // null, and null is returned.
            switch (spatialQueryMode)
            {
                case SpatialQueryMode.Containing:
                    result = this.SpatialQueryInternal(geometry, SpatialQueryMode.Containing, columns);
                    break;
                case SpatialQueryMode.Crossing:
                    result = this.SpatialQueryInternal(geometry, SpatialQueryMode.Crossing, columns);
                    break;
                case SpatialQueryMode.Disjointed:
                    result = this.SpatialQueryInternal(geometry, SpatialQueryMode.Disjointed, columns);
                    break;
                case SpatialQueryMode.Intersecting:
                    result = this.SpatialQueryInternal(geometry, SpatialQueryMode.Intersecting, columns);
                    break;
                case SpatialQueryMode.Overlapping:
                    result = this.SpatialQueryInternal(geometry, SpatialQueryMode.Overlapping, columns);
                    break;
                case SpatialQueryMode.Touching:
                    result = this.SpatialQueryInternal(geometry, SpatialQueryMode.Touching, columns);
                    break;
                case SpatialQueryMode.Within:
                    result = this.SpatialQueryInternal(geometry, SpatialQueryMode.Within, columns);
                    break;
            }

            if (projection != null)
            {
                // Results are converted back to the caller's projection lazily, one feature at a
                // time during enumeration.
                result = result?.Select(projection.ConvertToTarget);
            }

            return result;
        }

        /// <summary>
        /// Gets features set by which are contain the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesContaining(Geometry geometry)
        {
            return this.GetFeaturesContaining(geometry, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets features set by which are contain the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="requireColumnsType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesContaining(Geometry geometry, RequireColumnsType requireColumnsType)
        {
            return this.GetFeaturesContaining(geometry, this.GetRequireColumns(requireColumnsType));
        }

        /// <summary>
        /// Gets features set by which are contain the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesContaining(Geometry geometry, IEnumerable<string> columns)
        {
            return this.GetFeaturesContaining(geometry, columns, this.projection);
        }

        /// <summary>
        /// Gets features set by which are contain the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <param name="projection">(Exists only if you want to specify the projection used to reproject.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesContaining(Geometry geometry, IEnumerable<string> columns, Projection projection)
        {
            return this.SpatialQuery(geometry, SpatialQueryMode.Containing, columns, projection);
        }

        /// <summary>
        /// Gets features set by which are cross with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesCrossing(Geometry geometry)
        {
            return this.GetFeaturesCrossing(geometry, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets features set by which are cross with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="requireColumnType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesCrossing(Geometry geometry, RequireColumnsType requireColumnType)
        {
            return this.GetFeaturesCrossing(geometry, this.GetRequireColumns(requireColumnType));
        }

        /// <summary>
        /// Gets features set by which are cross with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesCrossing(Geometry geometry, IEnumerable<string> columns)
        {
            return this.GetFeaturesCrossing(geometry, columns, this.projection);
        }

        /// <summary>
        /// Gets features set by which are cross with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <param name="projection">(Exists only if you want to specify the projection used to reproject.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesCrossing(Geometry geometry, IEnumerable<string> columns, Projection projection)
        {
            return this.SpatialQuery(geometry, SpatialQueryMode.Crossing, columns, projection);
        }

        /// <summary>
        /// Gets features set by which are intersect with the specified bound.
        /// </summary>
        /// <param name="bound">A bound.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesIntersectsBound(GeoBound bound)
        {
            return this.GetFeaturesIntersectsBound(bound, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets features set by which are intersect with the specified bound.
        /// </summary>
        /// <param name="bound">A bound.</param>
        /// <param name="requireColumnsType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesIntersectsBound(GeoBound bound, RequireColumnsType requireColumnsType)
        {
            var columns = this.GetRequireColumns(requireColumnsType);
            return this.GetFeaturesIntersectsBound(bound, columns);
        }

        /// <summary>
        /// Gets features set by which are intersect with the specified bound.
        /// </summary>
        /// <param name="bound">A bound.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesIntersectsBound(GeoBound bound, IEnumerable<string> columns)
        {
            return this.GetFeaturesIntersectsBound(bound, columns, this.projection);
        }

        /// <summary>
        /// Gets features set by which are intersect with the specified bound.
        /// </summary>
        /// <param name="bound">A bound.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <param name="projection">(Exists only if you want to specify the projection used to reproject.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesIntersectsBound(GeoBound bound, IEnumerable<string> columns, Projection projection)
        {
            this.Open();
            // The conversion works on a copy, so the caller's bound object is not reassigned.
            var clonedBound = (GeoBound)bound.Clone();
            if (projection != null)
            {
                clonedBound = projection.ConvertToSource(clonedBound);
            }

            // The core receives a bound in source coordinates, and its results are converted back
            // below.
            var result = this.GetFeaturesIntersectsBoundCore(clonedBound, columns);

            if (projection != null)
            {
                result = result?.Select(projection.ConvertToTarget);
            }

            return result;
        }

        /// <summary>
        /// Gets features set by which are intersect with the specified bound.
        /// </summary>
        /// <param name="bound">A bound.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        protected virtual IEnumerable<Feature> GetFeaturesIntersectsBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            // Features are tested lazily as the caller enumerates them, against each feature's
            // full geometry.
            foreach (var feature in this.GetFeaturesCore(columns))
            {
                if (bound.Intersects(feature.Geometry))
                {
                    yield return feature;
                }
            }
        }

        /// <summary>
        /// Gets features set by which are outside the specified bound.
        /// </summary>
        /// <param name="bound">A bound.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesOutsideBound(GeoBound bound)
        {
            return this.GetFeaturesOutsideBound(bound, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets features set by which are outside the specified bound.
        /// </summary>
        /// <param name="bound">A bound.</param>
        /// <param name="requireColumnsType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesOutsideBound(GeoBound bound, RequireColumnsType requireColumnsType)
        {
            var columns = this.GetRequireColumns(requireColumnsType);
            return this.GetFeaturesOutsideBound(bound, columns);
        }

        /// <summary>
        /// Gets features set by which are outside the specified bound.
        /// </summary>
        /// <param name="bound">A bound.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesOutsideBound(GeoBound bound, IEnumerable<string> columns)
        {
            return this.GetFeaturesOutsideBound(bound, columns, this.projection);
        }

        /// <summary>
        /// Gets features set by which are outside the specified bound.
        /// </summary>
        /// <param name="bound">A bound.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <param name="projection">(Exists only if you want to specify the projection used to reproject.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesOutsideBound(GeoBound bound, IEnumerable<string> columns, Projection projection)
        {
            this.Open();
            // The conversion works on a copy, so the caller's bound object is not reassigned.
            var clonedBound = (GeoBound)bound.Clone();
            if (projection != null)
            {
                clonedBound = projection.ConvertToSource(clonedBound);
            }

            var result = this.GetFeaturesOutsideBoundCore(clonedBound, columns);

            if (projection != null)
            {
                result = result?.Select(projection.ConvertToTarget);
            }

            return result;
        }

        /// <summary>
        /// Gets features set by which are outside the specified bound.
        /// </summary>
        /// <param name="bound">A bound.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        protected virtual IEnumerable<Feature> GetFeaturesOutsideBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            // Yields features whose geometry is disjoint from the bound, lazily during
            // enumeration.
            foreach (var feature in this.GetFeaturesCore(columns))
            {
                if (bound.Disjoints(feature.Geometry))
                {
                    yield return feature;
                }
            }
        }

        /// <summary>
        /// Gets features set by which are disjointed with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesDisjointed(Geometry geometry)
        {
            return this.GetFeaturesDisjointed(geometry, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets features set by which are disjointed with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="requireColumnsType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesDisjointed(Geometry geometry, RequireColumnsType requireColumnsType)
        {
            return this.GetFeaturesDisjointed(geometry, this.GetRequireColumns(requireColumnsType));
        }

        /// <summary>
        /// Gets features set by which are disjointed with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesDisjointed(Geometry geometry, IEnumerable<string> columns)
        {
            return this.GetFeaturesDisjointed(geometry, columns, this.projection);
        }

        /// <summary>
        /// Gets features set by which are disjointed with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <param name="projection">(Exists only if you want to specify the projection used to reproject.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesDisjointed(Geometry geometry, IEnumerable<string> columns, Projection projection)
        {
            return this.SpatialQuery(geometry, SpatialQueryMode.Disjointed, columns, projection);
        }

        /// <summary>
        /// Gets features set by which are intersect with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesIntersecting(Geometry geometry)
        {
            return this.GetFeaturesIntersecting(geometry, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets features set by which are intersect with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="requireColumnsType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesIntersecting(Geometry geometry, RequireColumnsType requireColumnsType)
        {
            return this.GetFeaturesIntersecting(geometry, this.GetRequireColumns(requireColumnsType));
        }

        /// <summary>
        /// Gets features set by which are intersect with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesIntersecting(Geometry geometry, IEnumerable<string> columns)
        {
            return this.GetFeaturesIntersecting(geometry, columns, this.projection);
        }

        /// <summary>
        /// Gets features set by which are intersect with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <param name="projection">(Exists only if you want to specify the projection used to reproject.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesIntersecting(Geometry geometry, IEnumerable<string> columns, Projection projection)
        {
            return this.SpatialQuery(geometry, SpatialQueryMode.Intersecting, columns, projection);
        }

        /// <summary>
        /// Gets features set by which are overlapping with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesOverlapping(Geometry geometry)
        {
            return this.GetFeaturesOverlapping(geometry, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets features set by which are overlapping with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="requireColumnsType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesOverlapping(Geometry geometry, RequireColumnsType requireColumnsType)
        {
            return this.GetFeaturesOverlapping(geometry, this.GetRequireColumns(requireColumnsType));
        }

        /// <summary>
        /// Gets features set by which are overlapping with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesOverlapping(Geometry geometry, IEnumerable<string> columns)
        {
            return this.GetFeaturesOverlapping(geometry, columns, this.projection);
        }

        /// <summary>
        /// Gets features set by which are overlapping with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <param name="projection">(Exists only if you want to specify the projection used to reproject.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesOverlapping(Geometry geometry, IEnumerable<string> columns, Projection projection)
        {
            return this.SpatialQuery(geometry, SpatialQueryMode.Overlapping, columns, projection);
        }

        /// <summary>
        /// Gets features set by which are touch with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesTouching(Geometry geometry)
        {
            return this.GetFeaturesTouching(geometry, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets features set by which are touch with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="requireColumnsType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesTouching(Geometry geometry, RequireColumnsType requireColumnsType)
        {
            return this.GetFeaturesTouching(geometry, this.GetRequireColumns(requireColumnsType));
        }

        /// <summary>
        /// Gets features set by which are touch with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesTouching(Geometry geometry, IEnumerable<string> columns)
        {
            return this.GetFeaturesTouching(geometry, columns, this.projection);
        }

        /// <summary>
        /// Gets features set by which are touch with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <param name="projection">(Exists only if you want to specify the projection used to reproject.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesTouching(Geometry geometry, IEnumerable<string> columns, Projection projection)
        {
            return this.SpatialQuery(geometry, SpatialQueryMode.Touching, columns, projection);
        }

        /// <summary>
        /// Gets features set by which are within with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesWithin(Geometry geometry)
        {
            return this.GetFeaturesWithin(geometry, RequireColumnsType.None);
        }

        /// <summary>
        /// Gets features set by which are within with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="requireColumnsType">A value indicates what columns will be fetched with returned geometries.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesWithin(Geometry geometry, RequireColumnsType requireColumnsType)
        {
            return this.GetFeaturesWithin(geometry, this.GetRequireColumns(requireColumnsType));
        }

        /// <summary>
        /// Gets features set by which are within with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesWithin(Geometry geometry, IEnumerable<string> columns)
        {
            return this.GetFeaturesWithin(geometry, columns, this.projection);
        }

        /// <summary>
        /// Gets features set by which are within with the specified geometry.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <param name="projection">(Exists only if you want to specify the projection used to reproject.</param>
        /// <returns>A feature set.</returns>
        public IEnumerable<Feature> GetFeaturesWithin(Geometry geometry, IEnumerable<string> columns, Projection projection)
        {
            return this.SpatialQuery(geometry, SpatialQueryMode.Within, columns, projection);
        }

        /// <summary>
        /// Loads feature source definition from xml.
        /// </summary>
        /// <param name="state">An instance of <see cref="XElement"/> class.</param>
        public virtual void LoadFromXml(XElement state)
        {
            // Loading a new definition closes the source, so the next access opens it again with
            // the loaded state.
            this.Close();
        }

        /// <summary>
        /// Creates a new instance of <see cref="XElement"/> class which contains the actual state of this instance.
        /// </summary>
        /// <returns>An new instance of <see cref="XElement"/> class.</returns>
        public virtual XElement SaveAsXml()
        {
            // Subclasses add their own state to this root element.
            return StorageHelper.CreateObjectRoot(this, "FeatureSource");
        }

        /// <summary>
        /// Raises "GettingFeaturesToDraw" event.
        /// </summary>
        /// <param name="e">An instance of <see cref="GettingFeaturesToDrawEventArgs" /> class.</param>
        protected virtual void OnGettingFeaturesToDraw(GettingFeaturesToDrawEventArgs e)
        {
            // The delegate is read once, so a handler removed on another thread during the call
            // cannot cause a null invocation.
            this.gettingFeaturesToDrawEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Raises "GottenFeaturesToDraw" event.
        /// </summary>
        /// <param name="e">An instance of <see cref="GottenFeaturesToDrawEventArgs" /> class.</param>
        protected virtual void OnGottenFeaturesToDraw(GottenFeaturesToDrawEventArgs e)
        {
            this.gottenFeaturesToDrawEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Close this feature source.
        /// </summary>
        public void Close()
        {
            // Closing an unopened source does nothing, so Close may be called more than once.
            if (!this.isOpened)
            {
                return;
            }

            // The source closes before its index, and the flag is cleared only afterwards. If
            // CloseCore throws, the source still counts as open.
            this.CloseCore();

            // Close index
            this.Index?.Close();

            this.isOpened = false;

            // Columns are read again after the next open, since the underlying data may have
            // changed while the source was closed.
            this.columnsCache?.Clear();
        }

        /// <summary>
        /// Close this feature source but do nothing.
        /// </summary>
        protected virtual void CloseCore()
        {
        }

        /// <summary>
        /// Open this feature source, if this feature source has been opened then do nothing.
        /// </summary>
        public void Open()
        {
            this.Open(false);
        }

        /// <summary>
        /// Open this feature source.
        /// </summary>
        /// <param name="forceOpen">Force open this feature source.</param>
        public void Open(bool forceOpen)
        {
            // A forced open closes first, so OpenCore and the index's Open run again even if the
            // source was already open.
            if (forceOpen)
            {
                this.Close();
            }

            if (this.isOpened)
            {
                return;
            }

            // The flag is set only after OpenCore and the index open succeed. If either throws,
            // the source stays closed and the next call tries again.
            this.OpenCore();

            // Open index
            this.Index?.Open();

            this.isOpened = true;
        }

        /// <summary>
        /// Open this featuer source but do nothing.
        /// </summary>
        protected virtual void OpenCore()
        {
        }

        /// <summary>
        /// Validates this instance of <see cref="FeatureSource"/> class.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="ValidationResult" /> class.
        /// </returns>
        public virtual ValidationResult Validate()
        {
            return new ValidationResult();
        }

        /// <summary>
        /// Gets feature's require columns.
        /// </summary>
        /// <param name="requireColumnsType">An enum RequireColumnsType value.</param>
        /// <returns>An array contains wanted feature's column names.</returns>
        private string[] GetRequireColumns(RequireColumnsType requireColumnsType)
        {
            // All requests every known column name, which opens the source to read them. Any other
            // value returns an empty array, not null, so no attribute columns are requested.
            return requireColumnsType == RequireColumnsType.All ? this.GetColumns().Select(c => c.Name).ToArray() : new string[] { };
        }

        /// <summary>
        /// Contact a specific column.
        /// </summary>
        /// <param name="columns">A feature's columns.</param>
        /// <returns>A features colums set.</returns>
        private IEnumerable<string> ConcatFilterColumn(IEnumerable<string> columns)
        {
            // With no filter, or a filter without a column name, the caller's columns are returned
            // unchanged.
            if (this.filter == null || string.IsNullOrEmpty(this.filter.ColumnName))
            {
                return columns;
            }

            // Distinct keeps the filter column from appearing twice when the caller already
            // requested it.
            return columns.Concat(new[] { this.filter.ColumnName }).Distinct();
        }

        /// <summary>
        /// Gets features set by a specified geometry and query mode.
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="spatialQueryMode">A query mode.</param>
        /// <param name="columns">(Exists only if you want to point what columns you want to load.</param>
        /// <returns>A feature set.</returns>
        private IEnumerable<Feature> SpatialQueryInternal(Geometry geometry, SpatialQueryMode spatialQueryMode, IEnumerable<string> columns)
        {
            var columnsWithFilterColumn = this.ConcatFilterColumn(columns);
            IEnumerable<Feature> result = null;
            switch (spatialQueryMode)
            {
                case SpatialQueryMode.Containing:
                    result = this.GetFeaturesByCondition(geometry, columnsWithFilterColumn, f => f.Geometry.Contains(geometry));
                    break;
                case SpatialQueryMode.Crossing:
                    result = this.GetFeaturesByCondition(geometry, columnsWithFilterColumn, f => f.Geometry.Crosses(geometry));
                    break;
                case SpatialQueryMode.Disjointed:
                    // For a bound, a feature counts as disjoint when it lies outside the bound.
                    // For geometry that is not a bound, every feature is checked for exact
                    // disjointness.
                    result = geometry is GeoBound
                        ? this.GetFeaturesOutsideBoundCore(geometry.GetBound(), columnsWithFilterColumn)
                        : this.GetFeaturesCore(columnsWithFilterColumn);
                    if (!(geometry is GeoBound))
                    {
                        result = result.Where(f => f.Geometry.Disjoints(geometry));
                    }

                    break;
                case SpatialQueryMode.Intersecting:
                    // A bound query uses the bound test directly. Any other geometry first narrows
                    // by its bounding box and then applies the exact intersection test.
                    result = geometry is GeoBound
                        ? this.GetFeaturesIntersectsBoundCore((GeoBound)geometry, columnsWithFilterColumn)
                        : this.GetFeaturesByCondition(geometry, columnsWithFilterColumn, f => f.Geometry.Intersects(geometry));
                    break;
                case SpatialQueryMode.Overlapping:
                    result = this.GetFeaturesByCondition(geometry, columnsWithFilterColumn, f => f.Geometry.Overlaps(geometry));
                    break;
                case SpatialQueryMode.Touching:
                    result = this.GetFeaturesByCondition(geometry, columnsWithFilterColumn, f => f.Geometry.Touches(geometry));
                    break;
                case SpatialQueryMode.Within:
                    result = this.GetFeaturesByCondition(geometry, columnsWithFilterColumn, f => f.Geometry.Within(geometry));
                    break;
            }

            // The data filter applies to every mode. It is checked lazily as the result is
            // enumerated.
            result = result.Where(f => this.filter == null || this.filter.Match(f));
            return result;
        }

        /// <summary>
        /// Gets features by a specific condition(a intersects bound and geometry func).
        /// </summary>
        /// <param name="geometry">A geometry.</param>
        /// <param name="columns">A exists column names set which you wnat to contain in the returned feature.</param>
        /// <param name="filterFunc">A condition.</param>
        /// <returns>A feature set whicih match the conditions.</returns>
        private IEnumerable<Feature> GetFeaturesByCondition(Geometry geometry, IEnumerable<string> columns, Func<Feature, bool> filterFunc)
        {
            // Features are first narrowed by the query geometry's bounding box, and only those are
            // checked with the exact predicate. A null predicate matches nothing.
            var result =
                this.GetFeaturesIntersectsBoundCore(geometry.GetBound(), columns)
                    .Where(f => filterFunc?.Invoke(f) ?? false);

            // Hidden ids are removed after the spatial tests, so hidden features still pay for the
            // geometry checks.
            if (this.filteredIds.Count > 0)
            {
                result = result.Where(f => !this.filteredIds.Contains(f.Id));
            }

            return result;
        }
    }
}
