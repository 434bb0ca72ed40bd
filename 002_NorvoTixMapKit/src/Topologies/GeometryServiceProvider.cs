/*
 * Holds one shared IGeometryServices, building a default on the first read when none was assigned.
 * Reads and writes lock the same object, so concurrent first reads create a single default and an
 * assignment is seen by every later read. Assigning null throws, so once set the instance never
 * returns to null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NorvoTix.MapKit.Topologies
{
    /// <summary>
    /// A static class providing topology processing service.
    /// </summary>
    internal static class GeometryServiceProvider
    {
        /// <summary>
        /// Gets or sets the singleton instance.
        /// </summary>
        public static IGeometryServices Instance
        {
            get
            {
                lock (Lock)
                {
                    // Creation happens inside the lock, so the default is built at most once
                    // unless an assignment replaces it.
                    return pInstance ?? (pInstance = CreateDefaultInstance());
                }
            }
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value), "You must not assign null to Instance!");
                
                lock (Lock)
                {
                    pInstance = value;
                }
            }
        }

        #region Private Fields

        private static IGeometryServices pInstance;
        private static readonly Object Lock;

        #endregion Private Fields

        #region Constructors

        static GeometryServiceProvider()
        {
            // The static constructor creates the lock object before any member runs, so Instance
            // never locks on null.
            Lock = new Object();
        }

        #endregion Constructors

        #region Private Members

        private static IEnumerable<Type> LoadTypes(Assembly assembly)
        {
            if (assembly == null) return new Type[] { };

            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                var loaderExceptions = ex.Types;
                IList<Type> types = new List<Type>(loaderExceptions.Length);
                foreach (var t in loaderExceptions)
                    if (t != null)
                        types.Add(t);
                return types;
            }
            catch
            {
                return new Type[] { };
            }
        }
        
        /// <summary>
        /// create default instance.
        /// </summary>
        /// <returns>A instance of IGeometryServices.</returns>
        private static IGeometryServices CreateDefaultInstance()
        {
            // Used only when Instance is read before any assignment; a later assignment replaces
            // it.
            return new NtsGeometryServices();
        }

        #endregion

    }
}
