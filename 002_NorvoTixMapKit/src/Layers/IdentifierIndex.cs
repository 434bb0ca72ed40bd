/*
 * Abstract base for an index of record bounds keyed by feature id; it handles open/close state,
 * overload fan-out and progress events, while derived classes supply the storage and query
 * operations. Open and Close guard the abstract OpenCore and CloseCore with one opened flag, so
 * repeated calls do nothing. Each Feature-based Build, Insert and Update projects features to
 * their bounds, stamps each bound with its feature's Id, drops features without a bound and hands
 * the sequence to the matching abstract GeoBound overload. Single-item overloads wrap their
 * argument in a one-element array, and progress is reported through two events, each with its own
 * backing delegate and raise method.
 */
namespace NorvoTix.MapKit.Layers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using NorvoTix.MapKit.Geometries;

    /// <summary>
    /// Base class of an index for quickly searching records by their bounds.
    /// </summary>
    public abstract class IdentifierIndex : IIndex
    {
        /// <summary>
        /// Backing delegate for BuildingSpatialIndexProgressChanged, kept apart from the obsolete
        /// event's delegate, so a handler is called only for progress raised through the method
        /// that matches the event it subscribed to.
        /// </summary>
        private EventHandler<BuildingSpatialIndexProgressChangedEventArgs> IndexProgressChanged;

        private EventHandler<BuildingIndexProgressChangedEventArgs> buildingIndexProgressChanged;

        /// <summary>
        /// Changed only by Open and Close, and only after the core call returns; if OpenCore or
        /// CloseCore throws, the flag keeps its old value.
        /// </summary>
        private bool isOpened = false;

        private bool isEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentifierIndex"/> class.
        /// </summary>
        public IdentifierIndex()
        {
            // Every new index starts enabled until a caller sets IsEnabled.
            this.IsEnabled = true;
        }

        // Occurs when the progress of building spatial index changes.
        public event EventHandler<BuildingSpatialIndexProgressChangedEventArgs> BuildingSpatialIndexProgressChanged
        {
            add { this.IndexProgressChanged += value; }
            remove { this.IndexProgressChanged -= value; }
        }

        [Obsolete("This event will be removed in the next major release 3.2.0. Please use BuildingSpatialIndexProgressChanged instead.")]
        public event EventHandler<BuildingIndexProgressChangedEventArgs> BuildingIndexProgressChanged
        {
            add { this.buildingIndexProgressChanged += value; }
            remove { this.buildingIndexProgressChanged -= value; }
        }

        public bool IsOpened
        {
            get
            {
                return this.isOpened;
            }
        }

        public abstract bool IsEmpty
        {
            get;
        }

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.isEnabled = value; }
        }

        /// <summary>
        /// Passing true forces a close and then a reopen, so OpenCore runs again even when the
        /// index is already open; false behaves like Open().
        /// </summary>
        public void Open(bool forceOpen)
        {
            if (forceOpen)
            {
                this.Close();
            }

            this.Open();
        }

        public void Open()
        {
            if (!this.isOpened)
            {
                this.OpenCore();
                this.isOpened = true;
            }
        }

        public void Close()
        {
            if (this.isOpened)
            {
                this.CloseCore();
                this.isOpened = false;
            }
        }

        /// <summary>
        /// Unlike Insert and Update, a null features argument is not guarded here, so
        /// Enumerable.Select throws ArgumentNullException.
        /// </summary>
        public void Build(IEnumerable<Feature> features)
        {
            // The projection is lazy, so GetBound runs only while the derived Build enumerates.
            // Like Insert and Update, this overload skips features without a bound.
            this.Build(features.Select(f =>
            {
                GeoBound bound = f.GetBound();

                if (bound == null)
                {
                    return null;
                }

                // The bound returned by GetBound has the feature's Id written into it, so each
                // bound handed to the abstract overload carries the id of its feature.
                bound.Id = f.Id;
                return bound;
            }).Where(b => b != null));
        }

        public abstract void Build(IEnumerable<GeoBound> bounds);

        public int Insert(Feature feature)
        {
            // Wrapping the single item lets one abstract bulk overload serve both cases, and its
            // returned count comes back unchanged.
            return this.Insert(new[] { feature });
        }

        public int Insert(GeoBound bound)
        {
            return this.Insert(new[] { bound });
        }

        public virtual int Insert(IEnumerable<Feature> features)
        {
            // The null-conditional passes a null features argument on to the GeoBound overload as
            // null instead of throwing here.
            return this.Insert(features?.Select(f =>
            {
                GeoBound bound = f.GetBound();

                if (bound == null)
                {
                    return null;
                }

                bound.Id = f.Id;
                return bound;
            }).Where(b => b != null));
        }

        public abstract int Insert(IEnumerable<GeoBound> bounds);

        public int Remove(string featureId)
        {
            return this.Remove(new[] { featureId });
        }

        public abstract int Remove(IEnumerable<string> featureIds);

        public int Update(Feature feature)
        {
            return this.Update(new[] { feature });
        }

        public int Update(GeoBound bound)
        {
            return this.Update(new[] { bound });
        }

        public int Update(IEnumerable<Feature> features)
        {
            return this.Update(features?.Select(f =>
            {
                GeoBound bound = f.GetBound();

                if (bound == null)
                {
                    return null;
                }

                bound.Id = f.Id;
                return bound;
            }).Where(b => b != null));
        }

        public abstract int Update(IEnumerable<GeoBound> bounds);

        public abstract Collection<IndexRecord> GetRecordsIntersecting(Geometry geometry);

        public abstract Collection<IndexRecord> GetRecordsDisjointed(Geometry geometry);

        public abstract Collection<IndexRecord> GetRecordsToDraw(GeoBound bound);

        /// <summary>
        /// Derived Build implementations call this to report progress; an override that skips the
        /// base call stops subscribed handlers from running.
        /// </summary>
        protected virtual void OnBuildingSpatialIndexProgressChanged(BuildingSpatialIndexProgressChangedEventArgs e)
        {
            this.IndexProgressChanged?.Invoke(this, e);
        }

        [Obsolete("This method will be removed in the next major release 3.2.0. Please use OnBuildingSpatialIndexProgressChanged instead.")]
        protected virtual void OnBuildingIndexProgressChanged(BuildingIndexProgressChangedEventArgs e)
        {
            this.buildingIndexProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Called by Open only while the index is not yet open, and followed by setting the opened
        /// flag.
        /// </summary>
        protected abstract void OpenCore();

        protected abstract void CloseCore();
    }
}
