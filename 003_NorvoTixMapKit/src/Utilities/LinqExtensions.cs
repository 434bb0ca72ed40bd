using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Utilities
{
    /// <summary>
    /// The linq extensions helper.
    /// </summary>
    public static class LinqExtensions
    {
        /// <summary>
        /// Loop item with action.
        /// </summary>
        /// <typeparam name="T">The type of item.</typeparam>
        /// <param name="items">The items.</param>
        /// <param name="action">The action.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            // A null sequence is ignored, so callers need no null check of their own.
            if (items != null)
            {
                foreach (T item in items)
                {
                    // A null action still enumerates the items but does nothing with them.
                    if (action != null)
                    {
                        action(item);
                    }
                }
            }
        }
    }
}
