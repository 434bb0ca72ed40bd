/*
 * Internal geometry writer that produces byte arrays and has a settable byte order.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Topologies {

    internal interface IBinaryGeometryWriter : IGeometryWriter<byte[]>, IGeometryIOSettings {
        ByteOrder ByteOrder { get; set; }
    }
}
