using System;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents the event arguments associated with the GottenFieldValue event.
    /// </summary>
    public class GottenFieldValueEventArgs : EventArgs
    {
        /// <summary>
        /// Handlers may replace this value through the setter. The feature itself stays fixed.
        /// </summary>
        private string requestingFieldValue;
        private readonly Feature feature;

        /// <summary>
        /// Initializes a new instance of the <see cref="GottenFieldValueEventArgs" /> class.
        /// </summary>
        /// <param name="requestingFieldValue">The field value of the feature.</param>
        /// <param name="feature">The feature.</param>
        public GottenFieldValueEventArgs(string requestingFieldValue, Feature feature)
        {
            // The feature is set only here. Only RequestingFieldValue can change after
            // construction.
            this.feature = feature;
            RequestingFieldValue = requestingFieldValue;
        }

        /// <summary>
        /// Gets or sets the requesting field value.
        /// </summary>
        /// <value>
        /// The requesting field value.
        /// </value>
        public string RequestingFieldValue
        {
            get { return requestingFieldValue; }
            set { requestingFieldValue = value; }
        }

        /// <summary>
        /// Gets the feature being fetched.
        /// </summary>
        /// <value>
        /// The feature.
        /// </value>
        public Feature Feature
        {
            get { return feature; }
        }
    }
}
