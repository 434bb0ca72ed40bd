using System;
using System.Linq;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Shared;
using System.Resources;
using NorvoTix.MapKit.Geometries;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a logical range of scales
    /// </summary>
    public partial class ScaleRange
    {
        private double maxScale;
        private double minScale;
        private string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleRange" /> class.
        /// </summary>
        public ScaleRange()
            : this(double.MaxValue, 0) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleRange" /> class with no name.
        /// </summary>
        public ScaleRange(double maxScale, double minScale)
            : this(maxScale, minScale, null) { }

        /// <summary>
        /// The name is stored as given, and null is accepted.
        /// </summary>
        public ScaleRange(double maxScale, double minScale, string name)
        {
                // Arguments given in the wrong order are swapped, so MinScale never exceeds
                // MaxScale at construction; for example (100, 5000) stores min 100 and max 5000.
                this.minScale = Math.Min(minScale, maxScale);
                this.maxScale = Math.Max(minScale, maxScale);
                this.name = name;
        }

        /// <summary>
        /// Gets or sets the max scale.
        /// </summary>
        /// <value>The max scale.</value>
        public double MaxScale
        {
            get { return maxScale; }
            // The setters do not re-order the bounds, so assigning through them can leave MinScale
            // above MaxScale.
            set { maxScale = value; }
        }

        /// <summary>
        /// Gets or sets the min scale.
        /// </summary>
        /// <value>The min scale.</value>
        public double MinScale
        {
            get { return minScale; }
            set { minScale = value; }
        }

        /// <summary>
        /// Gets or sets the name of current scale range.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }

}
