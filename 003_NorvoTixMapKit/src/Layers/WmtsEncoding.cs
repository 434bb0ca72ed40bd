/*
 * WMTS request encoding, either Kvp at zero or RESTful.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum WmtsEncoding : int {
        Kvp = 0x0,
        RESTful = 0x1
    }
}
