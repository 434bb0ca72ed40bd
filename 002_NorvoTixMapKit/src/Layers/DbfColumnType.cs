/*
 * The values follow declaration order from Character at 0 to Float at 7, so reordering members
 * changes them.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    public enum DbfColumnType
    {
        Character, 
        Number, 
        Boolean, 
        Date, 
        Memo, 
        Binary, 
        Integer, 
        Float
    }
}
