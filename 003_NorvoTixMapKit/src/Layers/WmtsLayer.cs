/*
 * Wraps a WmtsSource as a service layer and exposes the source's settings as pass-through
 * properties. Reading or setting any of these properties acts directly on the source, and the
 * layer keeps no copies of its own.
 */
using System;
using System.Text;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System.Collections.Concurrent;

namespace NorvoTix.MapKit.Layers
{
    public class WmtsLayer : ServiceLayer
    {
        /// <summary>
        /// A typed reference to the base Source, cast once in the constructor so the properties
        /// need no repeated casts.
        /// </summary>
        private WmtsSource source;

        public WmtsLayer(Uri uri)
            : base(new WmtsSource(uri))
        {
            source = (WmtsSource)Source;
        }

        /// <summary>
        /// Changing a value here changes the shared source immediately, and the source reads it on
        /// its next use.
        /// </summary>
        public Uri Uri
        {
            get { return source.Uri; }
            set { source.Uri = value; }
        }

        public string Format
        {
            get { return source.Format; }
            set { source.Format = value; }
        }

        public string Layer
        {
            get { return source.Layer; }
            set { source.Layer = value; }
        }

        public string Style
        {
            get { return source.Style; }
            set { source.Style = value; }
        }

        public string TileMatrixSet
        {
            get { return source.TileMatrixSet; }
            set { source.TileMatrixSet = value; }
        }

        public WmtsEncoding Encoding
        {
            get { return source.Encoding; }
            set { source.Encoding = value; }
        }

        public WmtsAxisOrder AxisOrder
        {
            get { return source.AxisOrder; }
            set { source.AxisOrder = value; }
        }
    }
}
