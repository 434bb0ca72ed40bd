namespace NorvoTix.MapKit.Layers
{
    using NorvoTix.MapKit.Geometries;

    /// <summary>
    /// Index record class.
    /// </summary>
    public class IndexRecord
    {
        /// <summary>
        /// A record pairs a feature id with its bound. Neither is checked for null, and both can be
        /// replaced after construction.
        /// </summary>
        private GeoBound bound;
        private string id;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexRecord"/> class.
        /// </summary>
        /// <param name="id">Id of entry.</param>
        /// <param name="bound">Geographic bound.</param>
        public IndexRecord(string id, GeoBound bound)
        {
            this.bound = bound;
            this.id = id;
        }

        /// <summary>
        /// Gets or sets the geographic bound.
        /// </summary>
        public GeoBound Bound
        {
            get
            {
                return this.bound;
            }

            set
            {
                this.bound = value;
            }
        }

        /// <summary>
        /// Gets or sets the record id.
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }
    }
}
