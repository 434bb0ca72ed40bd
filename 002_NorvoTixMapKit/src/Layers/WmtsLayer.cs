using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a wmts serivce layer,
    /// </summary>
    public class WmtsLayer : ServiceLayer
    {
        /// <summary>
        /// This field is never assigned in this class. Every property reads and writes through it,
        /// and all of them throw while it is null.
        /// </summary>
        private WmtsSource _source;

        /// <summary>
        /// Gets or sets a URI to access a wmts layer.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public Uri Uri
        {
            get
            {
                // The layer keeps no state of its own; every value lives on the WmtsSource.
                return _source.Uri;
            }

            set
            {
                _source.Uri = value;
            }
        }

        /// <summary>
        /// Gets or sets a format to specify a image that wmts service provider provides. e.g. image/png, image/jpeg, etc.
        /// </summary>
        public string Format
        {
            get
            {
                return _source.Format;
            }

            set
            {
                _source.Format = value;
            }
        }

        /// <summary>
        /// Gets or sets a layer to show on the map.
        /// </summary>
        public string Layer
        {
            get
            {
                return _source.Layer;
            }

            set
            {
                _source.Layer = value;
            }
        }

        /// <summary>
        /// Gets or sets a style to show on the map.
        /// </summary>
        public string Style
        {
            get
            {
                return _source.Style;
            }

            set
            {
                _source.Style = value;
            }
        }

        /// <summary>
        /// Gets or sets a string to specify a matrix.
        /// </summary>
        public string TileMatrixSet
        {
            get
            {
                return _source.TileMatrixSet;
            }

            set
            {
                _source.TileMatrixSet = value;
            }
        }

        /// <summary>
        /// Gets or sets a string to specify wmts encoding type.
        /// </summary>
        public WmtsEncoding Encoding
        {
            get
            {
                return _source.Encoding;
            }

            set
            {
                _source.Encoding = value;
            }
        }

        /// <summary>
        /// Gets or sets a wms axis order.
        /// </summary>
        public WmtsAxisOrder AxisOrder
        {
            get
            {
                return _source.AxisOrder;
            }

            set
            {
                // The setter stores the order on the source, so the source's settings decide how
                // the order is applied.
                _source.AxisOrder = value;
            }
        }
    }
}
