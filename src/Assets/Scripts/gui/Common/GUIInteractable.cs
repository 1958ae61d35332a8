/*
 * Provides a reusable UI entry with a button, a main label and a sub label that can be hidden, and
 * resizes its RectTransform from a size preset.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace app.gui
{
    public class GUIInteractable : MonoBehaviour
    {
        public enum Size
        {
            Small, Middle
        }

        [SerializeField]
        private Text Text;

        [SerializeField]
        public Button Button;

        [SerializeField]
        private Text SubText;

        [SerializeField]
        private GameObject SubTextObj;

        /// <summary>
        /// Read only by reflesh, so a new value has no visible effect until reflesh is called.
        /// </summary>
        public Size size { get; set; }

        public string text
        {
            set
            {
                Text.text = value;
            }
        }

        public string subText
        {
            set
            {
                SubText.text = value;
            }
        }

        public void hideSubText()
        {
            SubTextObj.SetActive(false);
        }

        /// <summary>
        /// Small gives a sizeDelta of 100x50 and Middle gives 350x75. The RectTransform is looked
        /// up again on each call.
        /// </summary>
        public void reflesh()
        {
            switch(size)
            {
                case Size.Small:
                    GetComponent<RectTransform>().sizeDelta = new Vector2(100, 50);
                    break;
                case Size.Middle:
                    GetComponent<RectTransform>().sizeDelta = new Vector2(350, 75);
                    break;
            }
        }
    }
}
