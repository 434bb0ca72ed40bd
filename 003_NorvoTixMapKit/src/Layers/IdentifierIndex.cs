/*
 * Abstract base for a spatial index of feature bounds. It tracks an opened state around the
 * derived OpenCore and CloseCore. Build, Insert and Update turn features into bounds that carry
 * each feature's Id, then pass them to abstract bound-sequence overloads, while the single-item
 * overloads of Insert, Update and Remove wrap their argument in a one-element array. Derived
 * classes supply storage, removal and the intersecting, disjoint and drawing queries, and raise
 * progress through the two protected event helpers. Open runs OpenCore once until Close runs
 * CloseCore, so repeated calls in between do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    public abstract class IdentifierIndex : IIndex
    {
        [Obsolete("This event will be removed in the next major release 3.2.0. Please use BuildingSpatialIndexProgressChanged instead.")]
        public event EventHandler<BuildingIndexProgressChangedEventArgs> BuildingIndexProgressChanged;

        public event EventHandler<BuildingSpatialIndexProgressChangedEventArgs> BuildingSpatialIndexProgressChanged;

        private bool isOpened;

        /// <summary>
        /// 是否已经初始化。
        /// </summary>
        public bool IsOpened
        {
            get { return isOpened; }
        }

        private bool isEnabled;

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public abstract bool IsEmpty { get; }

        public IdentifierIndex()
        {
            // Indexes start enabled; nothing in this class reads the flag.
            IsEnabled = true;
        }

        public void Open(bool forceOpen)
        {
            // Closing first makes Open run OpenCore again even when the index is already open;
            // without forceOpen an open index is left as it is.
            if (forceOpen)
                Close();
            Open();
        }

        public void Open()
        {
            if (!isOpened)
            {
                // The flag is set only after OpenCore returns, so if OpenCore throws the index
                // stays closed and the next Open tries again.
                OpenCore();
                isOpened = true;
            }
        }

        protected abstract void OpenCore();

        public void Close()
        {
            if (isOpened)
            {
                // The flag is cleared only after CloseCore returns, so if CloseCore throws the
                // index still counts as open.
                CloseCore();

                isOpened = false;
            }
        }

        protected abstract void CloseCore();

        public void Build(IEnumerable<Feature> features)
        {
            // The projection is lazy: GetBound runs, and each bound's Id is overwritten with the
            // feature Id, only while the bound overload enumerates. Features without a bound are
            // dropped, and a null sequence throws from Select at once.
            Build(features.Select(f =>
            {
                GeoBound bound = f.GetBound();
                if (bound == null)
                    return null;
                bound.Id = f.Id;
                return bound;
            }).Where(b => b != null));
        }

        public abstract void Build(IEnumerable<GeoBound> bounds);

        public int Insert(Feature feature)
        {
            return Insert(new Feature[] { feature });
        }

        public int Insert(GeoBound bound)
        {
            return Insert(new GeoBound[] { bound });
        }

        public virtual int Insert(IEnumerable<Feature> features)
        {
            // Unlike Build, a null sequence is passed on as null, so the bound overload decides
            // what a null means; a null element throws only when the sequence is enumerated.
            return Insert(features != null ? features.Select(f =>
            {
                GeoBound bound = f.GetBound();
                if (bound == null)
                    return null;
                bound.Id = f.Id;
                return bound;
            }).Where(b => b != null) : null);
        }

        public abstract int Insert(IEnumerable<GeoBound> bounds);

        public int Remove(string featureId)
        {
            return Remove(new string[] { featureId });
        }

        public abstract int Remove(IEnumerable<string> featureIds);

        public int Update(Feature feature)
        {
            return Update(new Feature[] { feature });
        }

        public int Update(GeoBound bound)
        {
            return Update(new GeoBound[] { bound });
        }

        public int Update(IEnumerable<Feature> features)
        {
            // Same mapping as Insert: features whose GetBound returns null are skipped and so are
            // never updated.
            return Update(features != null ? features.Select(f =>
            {
                GeoBound bound = f.GetBound();
                if (bound == null)
                    return null;
                bound.Id = f.Id;
                return bound;
            }).Where(b => b != null) : null);
        }

        public abstract int Update(IEnumerable<GeoBound> bounds);

        public abstract Collection<IndexRecord> GetRecordsIntersecting(Geometry geometry);

        public abstract Collection<IndexRecord> GetRecordsDisjointed(Geometry geometry);

        public abstract Collection<IndexRecord> GetRecordsToDraw(GeoBound bound);

        protected virtual void OnBuildingSpatialIndexProgressChanged(BuildingSpatialIndexProgressChangedEventArgs e)
        {
            // Raises only when a handler is attached; with none, the call does nothing.
            if (BuildingSpatialIndexProgressChanged != null)
                BuildingSpatialIndexProgressChanged(this, e);
        }

        [Obsolete("This method will be removed in the next major release 3.2.0. Please use OnBuildingSpatialIndexProgressChanged instead.")]
        protected virtual void OnBuildingIndexProgressChanged(BuildingIndexProgressChangedEventArgs e)
        {
            if (BuildingIndexProgressChanged != null)
                BuildingIndexProgressChanged(this, e);
        }
    }
}
