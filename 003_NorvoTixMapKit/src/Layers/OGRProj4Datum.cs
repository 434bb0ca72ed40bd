/*
 * Internal record that pairs a datum's PJ name and OGR name with its EPSG and GCS integer codes.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    internal struct OGRProj4Datum {
        internal string PJName;
        internal string OGRName;
        internal int EPSG;
        internal int GCS;
    }
}
