/*
 * Extension methods that delete substrings: Remove drops only the last occurrence, while RemoveAll
 * deletes the first one again and again until none is left.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace dorritia
{
    public static class StringEx
    {
        public static string Remove(this string th, string toRemove)
        {
            var index = th.LastIndexOf(toRemove);
            if (index < 0 || toRemove.Length == 0) { return th; }
            return th.Remove(index, toRemove.Length);
        }

        public static string RemoveAll(this string th, string toRemove)
        {
            // A removal can join a new match: "aabb".RemoveAll("ab") gives "ab" and then "". An
            // empty toRemove returns th unchanged.
            var index = th.IndexOf(toRemove);
            if (index < 0 || toRemove.Length == 0) { return th; }
            return RemoveAll(th.Remove(index, toRemove.Length), toRemove);
        }
    }
}
