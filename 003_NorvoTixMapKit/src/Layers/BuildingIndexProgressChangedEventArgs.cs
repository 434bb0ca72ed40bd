using NorvoTix.MapKit.Geometries;
using System;
using System.ComponentModel;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Provides infomation about building spatial index process changed.
    /// </summary>
    [Obsolete("This property will be removed in the next major release 3.2.0. Please use class BuildingSpatialIndexProgressChangedEventArgs instead.")]
	public class BuildingIndexProgressChangedEventArgs : ProgressChangedEventArgs
    {

		#region Private fields
		private GeoBound currentBound;

        private bool cancel;

        private int totalCount;

        private int builtCount;

        #endregion
        /// <summary>
        /// Initializes a new instance of the BuildingIndexProgressChangedEventArgs class.
        /// </summary>
        /// <param name="currentBound">The the current bound.</param>
        /// <param name="builtCount">The indexed building object count.</param>
        /// <param name="totalCount">The total building object count.</param>
        public BuildingIndexProgressChangedEventArgs(GeoBound currentBound, int builtCount, int totalCount)
  			: base((int)((double)builtCount / totalCount * 100), null)
  		{
            // The counts are kept next to the precomputed percentage. Changing them later does not
            // update ProgressPercentage.
            this.BuiltCount = builtCount;
            this.TotalCount = totalCount;
            this.CurrentBound = currentBound;
  		}

        #region Public Methods

        /// <summary>
        /// Gets or sets the current envelope.
        /// </summary>
        public GeoBound CurrentBound
  		{
  			get { return currentBound; }
  			set { currentBound = value; }
  		}
        /// <summary>
        /// Gets or sets a value indicating whether spatial index process is cancelled.
        /// </summary>
        public bool Cancel
        {
            // A handler sets this to request a stop. Acting on it is up to the code that raises
            // the event.
            get { return cancel; }
            set { cancel = value; }
        }


        /// <summary>
        /// Gets or sets the total building geometry count.
        /// </summary>
        public int TotalCount
        {
            get { return totalCount; }
            set { totalCount = value; }
        }


        /// <summary>
        /// Gets or sets the indexed building geometry count.
        /// </summary>
        public int BuiltCount
        {
            get { return builtCount; }
            set { builtCount = value; }
        }


        #endregion
	}
}
