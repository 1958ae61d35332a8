/*
 * Asset holding shared UI colors: color blocks for normal, deactivated and tab buttons, cursor
 * colors, and damage colors for the player and enemies; it is created from the Resource menu.
 */
using UnityEngine;

namespace app
{
    [CreateAssetMenu(menuName = "Resource/ColorResource", fileName = "ColorResource")]
    public class ColorResource : ScriptableObject
    {
        [SerializeField]
        public UnityEngine.UI.ColorBlock ButtonColors = new UnityEngine.UI.ColorBlock();
        [SerializeField]
        public UnityEngine.UI.ColorBlock ButtonColorsDeactive = new UnityEngine.UI.ColorBlock();
        [SerializeField]
        public UnityEngine.UI.ColorBlock ButtonColorTab = new UnityEngine.UI.ColorBlock();
        [SerializeField]
        public Color[] CursorColors = null;

        [SerializeField]
        public Color PlayerDamageColor;
        [SerializeField]
        public Color EnemyDamageColor;

        /// <summary>
        /// Static and readonly, so it is not stored in the asset; RGB is 1, 0.5, 0.
        /// </summary>
        [System.NonSerialized]
        public readonly static Color orange = new Color(1.0f, 0.5f, 0.0f);
    }
}
