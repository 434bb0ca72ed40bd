using System.Collections.ObjectModel;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
#if WIN_RT
using Windows.UI.Xaml;
#endif

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a <see cref="FeatureLayer"/> that can display the features stored in memory.
    /// </summary>
    public class MemoryLayer : FeatureLayer
    {
        private MemorySource _FeatureSource;
        

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryLayer"/> class with <see cref="MemorySource"/>.
        /// </summary>
        public MemoryLayer()
        {
            this._FeatureSource = new MemorySource();
            this.Source = this._FeatureSource;
            this.DimensionType = DimensionType.Hybrid;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryLayer"/> class with the specified <see cref="MemorySource"/>.
        /// </summary>
        public MemoryLayer(MemorySource source)
        {
            this.Source = this._FeatureSource = source;
            this.DimensionType = DimensionType.Hybrid;
        }


        /// <summary>
        /// Gets a collection of <see cref="FeatureColumn"/> that contains structural information about the columns of this <see cref="MemorySource"/>.
        /// </summary>
        /// <returns>A collection of <see cref="FeatureColumn"/> that contains structural information about the columns of this <see cref="MemorySource"/>.</returns>
        public Collection<FeatureColumn> Columns
        {
            get
            {
                return this._FeatureSource.Columns;
            }
        }


        /// <summary>
        /// Gets or sets the <see cref="FeatureSource"/> of this layer.
        /// </summary>
        public override FeatureSource Source
        {
            get
            {
                return base.Source;
            }
            set
            {
                base.Source = value;

                this._FeatureSource = (MemorySource)value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are any features in this layer.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return this._FeatureSource.Features == null || this._FeatureSource.Features.Count == 0;
            }
        }

        /// <summary>
        /// Gets the collection of the features in this layer.
        /// </summary>
        public KeyedCollection<Feature> Features
        {
            get { return this._FeatureSource.Features; }
        }
    }
}
