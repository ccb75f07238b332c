/*
 * Joins the items into one string with the separator between them; null items add nothing.
 */
using System.Collections.Generic;

namespace com.galrarex
{
    public static class ListUtil
    {
        public static string StringJoin<T>(IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }
    }
}
