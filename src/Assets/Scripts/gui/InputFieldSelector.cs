/*
 * Adds an InputField in Awake, wired to the serialized placeholder and text component, limited to
 * 8 characters with the Name content type. `text` reads that field, so it is usable only after
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    public class InputFieldSelector : MonoBehaviour
    {
        [SerializeField]
        Text PlaceHolder;
        [SerializeField]
        Text TextComponent;
        [SerializeField]
        string Text = "入力してください";

        public InputField inputField { get; private set; }
        public string text
        {
            get { return inputField.text; }
        }

        void Awake()
        {
            inputField = gameObject.AddComponent<InputField>();
            inputField.placeholder = PlaceHolder;
            inputField.textComponent = TextComponent;
            inputField.characterLimit = 8;
            inputField.contentType = InputField.ContentType.Name;
        }
    }

}
