/*
 * Adds List helpers for the last and a random element, and for setting interactable on a list of
 * Selectables.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace app
{
    /// <summary>List の拡張</summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Indexes directly, so an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public static T last<T>(this List<T> list) => list[list.Count - 1];

        /// <summary>
        /// On an empty list r.Next(0) returns 0 and the indexing throws.
        /// </summary>
        public static T random<T>(this List<T> list, System.Random r) => list[r.Next(list.Count)];

        public static void interactable(this List<Selectable> list, bool flag)
        {
            foreach (var s in list)
            {
                s.interactable = flag;
            }
        }
    }
}
