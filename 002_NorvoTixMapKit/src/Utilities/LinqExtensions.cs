/*
 * Adds a ForEach extension that calls an action on each item of a sequence in order; a null
 * sequence does nothing, and a null action still walks the items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Utilities
{
    public static class LinqExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            if (items == null) return;

            foreach (T item in items)
            {
                if (action != null) action(item);
            }
        }
    }
}
