using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// A datum shift grid: lower-left corner and cell size in radians, the number of nodes along
    /// lam and phi, and the shift at each node, row by row from the south.
    /// </summary>
    [Serializable]
    internal class CTable
    {
        internal string id;
        internal LP lowerLeft;
        internal LP cellSize;
        internal ILP conversionMatrixLimits;
        internal FLP[] conversionMatrix;
    }
}
