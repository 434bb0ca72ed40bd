/*
 * Pools MapModel instances by name, so requests can reuse models whose layers are already open.
 * Dequeue hands out a model that is not in use, or builds one with the caller's factory and pools
 * it while that name has fewer than Capacity models. A model is free again once its drawing resets
 * IsInUsing. A timer closes idle models that have not drawn for KeepOpenMilliseconds but leaves
 * them in the pool. Every access to the dictionary goes through LockWrite, so all operations run
 * one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WebApi
{
    public class MapModelManager
    {
        private readonly Timer autoCloseTimer;
        private readonly ConcurrentDictionary<string, Collection<MapModel>> mapModels;
        private int keepOpenMilliseconds;
        private ReaderWriterLockSlim locker;

        public MapModelManager()
        {
            Capacity = 20;
            keepOpenMilliseconds = 10 * 1000;
            locker = new ReaderWriterLockSlim();
            mapModels = new ConcurrentDictionary<string, Collection<MapModel>>();
            autoCloseTimer = new Timer(AutoClose, null, keepOpenMilliseconds, keepOpenMilliseconds);
        }

        public int Capacity { get; set; }

        public int KeepOpenMilliseconds
        {
            get { return keepOpenMilliseconds; }
            set
            {
                keepOpenMilliseconds = value;
                // Reschedules the timer, so both the next check and its period use the new
                // interval.
                autoCloseTimer.Change(keepOpenMilliseconds, keepOpenMilliseconds);
            }
        }

        public void Clear()
        {
            // Empties each name's list without calling Close on the models.
            LockWrite(() => mapModels.ForEach((m => m.Value.Clear())));
        }

        public void Clear(string mapModelName)
        {
            LockWrite(() =>
            {
                if (mapModels.Keys.Contains(mapModelName))
                {
                    mapModels[mapModelName].Clear();
                }
            });
        }

        public MapModel Dequeue(string mapModelName, Func<MapModel> initMapModelFunc)
        {
            var mapModel = Dequeue(mapModelName);
            if (mapModel == null)
            {
                mapModel = (initMapModelFunc != null ? initMapModelFunc() : null);
                if (mapModel == null) return null;
                mapModel.Name = mapModelName;
                mapModel.IsInUsing = true;
                LockWrite(() =>
                {
                    if (!mapModels.Keys.Contains(mapModelName))
                    {
                        mapModels[mapModelName] = new Collection<MapModel>();
                    }
                    // Beyond Capacity the new model is still returned but is not pooled, so it is
                    // never reused or auto-closed.
                    if (mapModels[mapModelName].Count < Capacity)
                    {
                        mapModels[mapModelName].Add(mapModel);
                    }
                });
            }
            return mapModel;
        }

        private void AutoClose(object o)
        {
            LockWrite(() => mapModels.ForEach(model => model.Value.ForEach(m =>
            {
                var keepOpenSeconds = TimeSpan.FromMilliseconds(keepOpenMilliseconds);
                // Example: with the default 10000 ms, an idle model last drawn 12 seconds ago is
                // closed at the next tick.
                if (!m.IsInUsing && m.GetSuspendedDuration() > keepOpenSeconds)
                {
                    m.Close();
                }
            })));
        }

        private MapModel Dequeue(string mapModelName)
        {
            MapModel resultMapModel = null;
            LockWrite(() =>
            {
                if (mapModels.Keys.Contains(mapModelName))
                {
                    // Marking the model as in use inside the same lock keeps two callers from
                    // taking the same model.
                    resultMapModel = mapModels[mapModelName].FirstOrDefault(m => !m.IsInUsing);
                    if (resultMapModel != null) resultMapModel.IsInUsing = true;
                }
            });
            return resultMapModel;
        }

        private void LockWrite(Action action)
        {
            locker.EnterWriteLock();
            try
            {
                if (action != null) action();
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
    }
}
