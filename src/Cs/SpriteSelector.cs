/*
 * Shows one sprite out of the serialized Sprites array on this object's SpriteRenderer, picked by
 * index, and shows or hides the whole object through isVisible.
 */
using UnityEngine;

namespace app
{
    // Spritesの中からindex番目を表示する(ペットの支援アイコンなど)
    public class SpriteSelector : MonoBehaviour
    {
        SpriteRenderer Renderer => GetComponent<SpriteRenderer>();

        [SerializeField]
        Sprite[] Sprites = new Sprite[0];

        int _index;

        public int index
        {
            get { return _index; }
            set
            {
                _index = value;
                // An out-of-range index is still stored and returned, but the current sprite stays
                // as it was.
                if (Renderer != null && value >= 0 && value < Sprites.Length)
                {
                    Renderer.sprite = Sprites[value];
                }
            }
        }

        public bool isVisible
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }
    }
}
