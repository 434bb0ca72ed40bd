using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Provides an information for wmts dimension (i.e. TIME, Wave_Height, etc).
    /// </summary>
    public class WmtsDimensionInfo
    {
        /// <summary>
        /// Initializes a new instance of a <see cref="WmtsDimensionInfo"/> class.
        /// </summary>
        public WmtsDimensionInfo()
        {
            // The list starts out empty and never null, so callers can add values without checking
            // for null.
            Values = new List<string>();
        }

        /// <summary>
        /// Gets or sets an identifier of <see cref="WmtsDimensionInfo"/>
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets a default value of <see cref="WmtsDimensionInfo"/>
        /// </summary>
        public string Default { get; set; }

        /// <summary>
        /// Gets available values of <see cref="WmtsDimensionInfo"/>
        /// </summary>
        public List<string> Values { get; private set; }
    }
}
