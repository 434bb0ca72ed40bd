/*
 * Carries progress for building an index over geometry bounds. The constructor turns a built/total
 * count pair into the whole-number percentage that ProgressChangedEventArgs reports, and also
 * keeps the raw counts and the bound being processed. The class is marked obsolete and has the
 * same members and constructor as BuildingSpatialIndexProgressChangedEventArgs, so callers can
 * switch by changing only the type name.
 */
namespace NorvoTix.MapKit.Layers
{
    using NorvoTix.MapKit.Geometries;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    [Obsolete("This property will be removed in the next major release 3.2.0. Please use class BuildingSpatialIndexProgressChangedEventArgs instead.")]
    public class BuildingIndexProgressChangedEventArgs : ProgressChangedEventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private GeoBound _currentBound;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _cancel;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _totalCount;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _builtCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BuildingIndexProgressChangedEventArgs(GeoBound currentBound, int builtCount, int totalCount) : base((int) ((((double) builtCount) / ((double) totalCount)) * 100.0), null)
        {
            this.BuiltCount = builtCount;
            this.TotalCount = totalCount;
            this.CurrentBound = currentBound;
        }

        public GeoBound CurrentBound
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._currentBound;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this._currentBound = value;
        }

        /// <summary>
        /// The constructor leaves this false, and nothing in this class reads it.
        /// </summary>
        public bool Cancel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._cancel;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this._cancel = value;
        }

        public int TotalCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._totalCount;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this._totalCount = value;
        }

        public int BuiltCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._builtCount;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this._builtCount = value;
        }
    }
}
