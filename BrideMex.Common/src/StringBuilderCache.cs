/*
 * Keeps at most one spare StringBuilder per thread for reuse. Allocate hands out the cached
 * builder, cleared, or a new one when none is cached. ReturnAndFree and Free put a builder back
 * after use.
 */
using System;
using System.Text;

namespace BrideMex.Common
{
    internal static class StringBuilderCache
    {
        /// <summary>
        /// ThreadStatic gives each thread its own slot, so Allocate and Free need no locking.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder? _cache;

        public static StringBuilder Allocate()
        {
            StringBuilder? sb = _cache;
            if (sb == null)
            {
                return new StringBuilder();
            }

            sb.Clear();
            // Emptying the slot stops a nested Allocate on the same thread from getting the
            // builder that is already in use.
            _cache = null;
            return sb;
        }

        public static void Free(StringBuilder sb)
        {
            _cache = sb ?? throw new ArgumentNullException(nameof(sb));
        }

        public static string ReturnAndFree(StringBuilder sb)
        {
            if (sb == null)
            {
                throw new ArgumentNullException(nameof(sb));
            }

            string result = sb.ToString();
            _cache = sb;
            return result;
        }
    }
}
