/*
 * Bit flags, combinable with bitwise OR, selecting SQLite connection options.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    [Flags]
    public enum SqliteConnectionOptions
    {
        None = 0,
        UseUtf16 = 1,
        LegacyFormat = 2,
        Readonly = 4,
        GuidAsText = 8
    }
}
