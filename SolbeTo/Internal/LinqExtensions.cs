/*
 * Adds LINQ helpers: None is the negation of Any, with or without a predicate, and DistinctBy
 * keeps one element for each key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTo.Internal
{
    public static class LinqExtensions
    {
        public static bool None<T>(this IEnumerable<T> enumerable)
        {
            return !enumerable.Any();
        }

        public static bool None<T>(this IEnumerable<T> enumerable, Func<T, bool> func)
        {
            return !enumerable.Any(func);
        }

        public static IEnumerable<T> DistinctBy<T,TR>(this IEnumerable<T> enumerable, Func<T,TR> func )
        {
            // GroupBy keeps keys in order of first appearance, so each kept element is the
            // earliest one with its key; evaluation is deferred until enumerated.
            return enumerable.GroupBy(func).Select(grp => grp.First());
        }
    }
}
