/*
 * Adds int helpers as extension methods; abs, sq, max and min are written out, and clamp uses
 * Mathf.Clamp.
 */
using UnityEngine;

namespace app
{
    /// <summary>int の拡張</summary>
    public static class IntExtensions
    {
        public static int abs(this int v) => v < 0 ? -v : v;
        public static int sq(this int v) => v * v;
        public static int max(this int v, int m) => v > m ? v : m;
        public static int min(this int v, int m) => v < m ? v : m;
        /// <summary>
        /// Returns m only when m is positive and larger than v; e.g. 3u.max(5) is 5 and 3u.max(-1)
        /// is 3.
        /// </summary>
        public static uint max(this uint v, int m) => m > 0 && v < (uint)m ? (uint)m : v;
        public static int clamp(this int v, int min, int max) => Mathf.Clamp(v, min, max);
        public static string toString(this int v) => v.ToString();
    }
}
