using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Editing transaction.
    /// </summary>
    /// <remarks>
    /// Used to keep all editing actions as one transaction, so that we can remove, update, add features and columns or other editing.
    /// </remarks>
    public class EditingTransaction
    {
        private KeyedCollection<Feature> addedFeatures;
        private Collection<string> removedFeatureIds;
        private KeyedCollection<Feature> updatedFeatures;
        private Collection<FeatureColumn> addedColumns;
        private Collection<string> removedColumns;
        private Dictionary<string, FeatureColumn> updatedColumns;

        /// <summary>
        /// Creates an instance of NorvoTix.MapKit.Layers.EditingTransaction.
        /// </summary>
        public EditingTransaction()
        {
            // Feature ids are matched ignoring case in the added and updated lists. The removed-id
            // list uses ordinal Contains, so an id that differs only in case is treated as a
            // different id there.
            this.addedFeatures = new KeyedCollection<Feature>(StringComparer.CurrentCultureIgnoreCase);
            this.removedFeatureIds = new Collection<string>();
            this.updatedFeatures = new KeyedCollection<Feature>(StringComparer.CurrentCultureIgnoreCase);
            this.addedColumns = new Collection<FeatureColumn>();
            this.removedColumns = new Collection<string>();
            this.updatedColumns = new Dictionary<string, FeatureColumn>();
        }

        /// <summary>
        /// These getters return the live collections, so changes made by callers go straight into
        /// the transaction.
        /// </summary>
        public KeyedCollection<Feature> GetAddedFeatures()
        {
            return this.addedFeatures;
        }

        public Collection<string> GetRemovedFeatureIds()
        {
            return this.removedFeatureIds;
        }

        public KeyedCollection<Feature> GetUpdatedFeatures()
        {
            return this.updatedFeatures;
        }

        public Collection<FeatureColumn> GetAddedColumns()
        {
            return this.addedColumns;
        }

        public Collection<string> GetRemovedColumns()
        {
            return this.removedColumns;
        }

        public Dictionary<string, FeatureColumn> GetUpdatedColumns()
        {
            return this.updatedColumns;
        }

        /// <summary>
        /// Adds a feature.
        /// </summary>
        /// <param name="feature">Feature to be added.</param>
        public void AddFeature(Feature feature)
        {
            ValidationHelper.CheckParamIsNotNull(feature, "feature");

            this.addedFeatures.Add(feature);
        }

        /// <summary>
        /// Removes a feature.
        /// </summary>
        /// <param name="featureId">Id of the feature which to be removed.</param>
        /// <remarks>
        /// If has been added, it will be removed from added list.
        /// If has been updated, it will be removed from updated list.
        /// </remarks>
        public void RemoveFeature(string featureId)
        {
            // A feature added in this same transaction is simply dropped from the added list. No
            // removal is recorded, because the source never held it.
            if (this.addedFeatures.Contains(featureId))
            {
                //Added feature will not be recorded in transaction,so needn't to add.
                this.addedFeatures.Remove(featureId);
                return;
            }
            else
            {
                // Skipping duplicates keeps each id at most once in the removed list.
                if (this.removedFeatureIds.Contains(featureId))
                {
                    //Already recorded in remove feature list.
                    return;
                }

                this.removedFeatureIds.Add(featureId);

                // A pending update is discarded once the feature is removed, so the two lists
                // never name the same id.
                if (this.updatedFeatures.Contains(featureId))
                {
                    this.updatedFeatures.Remove(featureId);
                }
            }
        }

        /// <summary>
        /// Updates a feature.
        /// </summary>
        /// <param name="feature">Feature to be updated.</param>
        /// <remarks>
        /// Fails if the feature has been removed.
        /// </remarks>
        public void UpdateFeature(Feature feature)
        {
            ValidationHelper.CheckParamIsNotNull(feature, "feature");

            string featureId = feature.Id;
            // Updates to a removed feature are ignored silently, so a feature cannot be removed
            // and updated in one transaction.
            if (this.removedFeatureIds.Contains(featureId))
            {
                //Has been removed,so refuse to update.
                return;
            }
            else if (this.addedFeatures.Contains(featureId))
            {
                //Has been added,then only need to replace with the new one.
                this.addedFeatures.Remove(featureId);
                // The pending add is swapped for the new object, so the feature stays an add
                // rather than becoming an update.
                this.addedFeatures.Add(feature);
                return;
            }
            else if (this.updatedFeatures.Contains(featureId))
            {
                //Replace with clone object to avoid being modified elsewhere.
                feature = new Feature(feature.Geometry.Clone(), featureId, feature.FieldValues);
                this.updatedFeatures.Remove(featureId);
                this.updatedFeatures.Add(feature);

                return;
            }
            else
            {
                //Replace with clone object to avoid being modified elsewhere.
                feature = new Feature(feature.Geometry.Clone(), featureId, feature.FieldValues);
                this.updatedFeatures.Add(feature);
            }
        }

        /// <summary>
        /// Adds a column.
        /// </summary>
        /// <param name="column">Column to be added.</param>
        public void AddColumn(FeatureColumn column)
        {
            ValidationHelper.CheckParamIsNotNull(column, "column");

            this.addedColumns.Add(column);
        }

        /// <summary>
        /// Removes a column.
        /// </summary>
        /// <param name="columnName">Name of the column which to be removed.</param>
        public void RemoveColumn(string columnName)
        {
            ValidationHelper.CheckParamIsNotNull(columnName, "columnName");

            // Column removals are not checked against added or updated columns, and duplicates are
            // kept.
            this.removedColumns.Add(columnName);
        }

        /// <summary>
        /// Updates a column.
        /// </summary>
        /// <param name="columnName">Name of the column which to be updated.</param>
        /// <param name="newColumn">Column with new attribute definition.</param>
        public void UpdateColumn(string columnName, FeatureColumn newColumn)
        {
            ValidationHelper.CheckParamIsNotNull(newColumn, "newFeatureSourceColumn");

            // A later update of the same column name replaces the earlier one in this transaction.
            // The indexer throws when columnName is null, since only newColumn is checked.
            this.updatedColumns[columnName] = newColumn;
        }

        /// <summary>
        /// Clears the transaction.
        /// </summary>
        public void Clear()
        {
            this.addedFeatures.Clear();
            this.removedFeatureIds.Clear();
            this.updatedFeatures.Clear();
            this.addedColumns.Clear();
            this.removedColumns.Clear();
            this.updatedColumns.Clear();
        }
    }
}
