/*
 * Bit flags that select viewport center, scale and bounds in any combination.
 */
using System;
using System.Windows.Forms;

namespace NorvoTix.MapKit.WinForms
{
    [Flags]
    public enum ViewportInfoTypes
    {
        None = 0,
        Center = 1 << 0,
        Scale = 1 << 1,
        Bound = 1 << 2,
        /// <summary>
        /// All is 7, which is 1 | 2 | 4.
        /// </summary>
        All = Center | Scale | Bound
    }
}
