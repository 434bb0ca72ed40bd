/*
 * Reports progress while a spatial index is built. It pairs the whole-number percentage of
 * ProgressChangedEventArgs with the raw built and total counts, the bound currently being
 * processed and a settable Cancel flag. It is the replacement named by the obsolete
 * BuildingIndexProgressChangedEventArgs and matches it member for member.
 */
namespace NorvoTix.MapKit.Layers
{
    using NorvoTix.MapKit.Geometries;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    public class BuildingSpatialIndexProgressChangedEventArgs : ProgressChangedEventArgs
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
        public BuildingSpatialIndexProgressChangedEventArgs(GeoBound currentBound, int builtCount, int totalCount) : base((int) ((((double) builtCount) / ((double) totalCount)) * 100.0), null)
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
        /// Starts false, since the constructor never sets it.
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
