/*
 * Null-tolerant emptiness tests: a null list or sequence counts as empty, and IsAny is true only
 * for a non-null sequence holding at least one element.
 */
using System.Collections.Generic;
using System.Linq;

namespace AppUtils.Extensions
{
    public static class EnumerableExtension
    {
        public static bool IsEmpty<T>(this List<T> list)
        {
            return list == null || list.Count == 0;
        }

        public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
        {
            return enumerable == null || !enumerable.Any();
        }

        public static bool IsAny<T>(this IEnumerable<T> enumerable)
        {
            return enumerable != null && enumerable.Any();
        }
    }
}
