/*
 * Adds GameObject helpers. isAlive uses Unity's overloaded null check, so a destroyed object also
 * counts as not alive.
 */
using UnityEngine;

namespace app
{
    /// <summary>GameObject の拡張</summary>
    public static class GameObjectExtensions
    {
        /// <summary>破棄されておらず有効か</summary>
        public static bool isAlive(this GameObject g) => g != null && g.activeInHierarchy;

        public static void destroyChildren(this GameObject g)
        {
            var t = g.transform;
            // Goes from the last child to the first. Object.Destroy takes effect at the end of the
            // frame, so the children are still there during this loop.
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(t.GetChild(i).gameObject);
            }
        }
    }
}
