/*
 * Keeps objects in memory under a key built from column, row and zoom level, and evicts the
 * oldest-added entries first once adding would exceed MaxCapacity (800 by default). A queue
 * records insertion order while a dictionary holds the items, and both change only under the write
 * lock, while Query reads under the read lock. Items that implement IDisposable are disposed when
 * evicted or cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NorvoTix.MapKit.Layers;

namespace NorvoTix.MapKit.Layers
{
    public class MemoryCache<T>
    {
        int maxCapacity = 800;
        /// <summary>
        /// Cache ids in insertion order, oldest at the front, which is what eviction takes first.
        /// </summary>
        private Queue<string> cacheIdQueue;
        private Dictionary<string, T> itemsCache;
        ReaderWriterLockSlim locker;

        public MemoryCache()
        {
            maxCapacity = 800;
            cacheIdQueue = new Queue<string>();
            itemsCache = new Dictionary<string, T>();
            locker = new System.Threading.ReaderWriterLockSlim();
        }

        public int MaxCapacity
        {
            get
            {
                return maxCapacity;
            }
            set
            {
                maxCapacity = value;
            }
        }

        public void Add(int column, int row, int zoom, T cachingObj)
        {
            try
            {
                locker.EnterWriteLock();
                // Makes room for one more entry, e.g. with capacity 800 and 800 queued, one oldest
                // id is dequeued, then 799 + 1 > 800 fails and the loop stops.
                while (cacheIdQueue.Count > 0 && cacheIdQueue.Count + 1 > maxCapacity)
                {
                    var old = cacheIdQueue.Dequeue();
                    if (itemsCache.ContainsKey(old))
                    {
                        var item = itemsCache[old];
                        if (item is IDisposable)
                        {
                            (item as IDisposable).Dispose();
                        }
                        itemsCache.Remove(old);
                    }
                }
                // With MaxCapacity zero or less the loop empties the cache and this check skips
                // the add.
                if (cacheIdQueue.Count + 1 <= maxCapacity)
                {
                    string cacheId = GetCacheItemId(column, row, zoom);
                    cacheIdQueue.Enqueue(cacheId);
                    itemsCache[cacheId] = cachingObj;
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
        /// <summary>
        /// Returns default(T) when no entry matches the key.
        /// </summary>
        public T Query(int column, int row, int zoomLevel)
        {
            T ret;
            try
            {
                locker.EnterReadLock();
                ret = default(T);
                string cacheId = GetCacheItemId(column, row, zoomLevel);
                if (this.itemsCache.ContainsKey(cacheId))
                {
                    ret = itemsCache[cacheId];
                }
            }
            finally
            {
                locker.ExitReadLock();
            }
            return ret;
        }

        public void Clear()
        {
            try
            {
                locker.EnterWriteLock();
                // Disposes cached items before dropping them, as Add does on eviction.
                foreach (var item in itemsCache.Values.OfType<IDisposable>())
                {
                    item.Dispose();
                }
                cacheIdQueue.Clear();
                itemsCache.Clear();
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        private static string GetCacheItemId(int column, int row, int zoomLevel)
        {
            // Column 3, row 5, zoom 2 gives "3_5_2".
            return string.Format("{0}_{1}_{2}", column, row, zoomLevel);
        }
    }
}
