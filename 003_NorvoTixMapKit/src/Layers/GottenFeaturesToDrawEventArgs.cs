/*
 * Delivers the features obtained for drawing, copied at construction into a new collection that is
 * empty when null is given; the setter can replace that collection outright.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    public class GottenFeaturesToDrawEventArgs : EventArgs
    {
        #region Fields

        private Collection<Feature> features;

        #endregion
        #region Constructors

        public GottenFeaturesToDrawEventArgs(IEnumerable<Feature> features)
        {
            this.features = new Collection<Feature>();
            if (features != null) features.ForEach(f => this.features.Add(f));
        }

        #endregion
        #region Properties

        public Collection<Feature> Features
        {
            get { return features; }
            set { this.features = value; }
        }

        #endregion
    }
}
