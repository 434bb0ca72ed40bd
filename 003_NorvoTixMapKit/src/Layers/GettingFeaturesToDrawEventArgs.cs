/*
 * Carries a request for features to draw: the area and columns wanted and a drawing filter. It
 * also holds an initially empty Features collection that handlers can fill, and a Cancel flag they
 * can set.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    public class GettingFeaturesToDrawEventArgs : EventArgs
    {
        #region Fields

        private bool cancel;
        private GeoBound bound;
        private Collection<string> columns;
        private Collection<Feature> features;
        private DrawingFilter drawingFilter;

        #endregion
        #region Constructors

        /// <summary>
        /// Passes nulls, so Bound and DrawingFilter start null and Columns starts empty.
        /// </summary>
        public GettingFeaturesToDrawEventArgs()
            : this(null, null, null)
        { }

        public GettingFeaturesToDrawEventArgs(GeoBound bound, IEnumerable<string> columns, DrawingFilter drawingFilter)
        {
            this.bound = bound;
            // Columns are copied into a fresh collection at construction, so later changes to the
            // caller's sequence are not seen; a null sequence leaves it empty.
            this.columns = new Collection<string>();
            this.features = new Collection<Feature>();
            this.drawingFilter = drawingFilter;
            if (columns != null) columns.ForEach(column => this.columns.Add(column));
        }

        #endregion
        #region Properties

        public bool Cancel
        {
            get { return cancel; }
            set { this.cancel = value; }
        }

        public GeoBound Bound
        {
            get { return bound; }
            set { this.bound = value; }
        }

        public Collection<string> Columns
        {
            get { return columns; }
            set { this.columns = value; }
        }

        public DrawingFilter DrawingFilter
        {
            get { return drawingFilter; }
            set { drawingFilter = value; }
        }

        public Collection<Feature> Features
        {
            get { return features; }
        }

        #endregion
    }
}
