/*
 * Runs getf only on a non-null receiver and returns null otherwise, so chained calls end quietly.
 */
using System;

namespace pellenix.publisher.plugins
{
    public static class TypeExtensions
    {
        public static Y Safe<T, Y>(this T el, Func<T, Y> getf) where Y : class
        {
            if (el != null) return getf(el);
            return null;
        }
    }
}
