/*
 * Holds a Button on an object that also carries an EventTrigger; OnSelected compares an
 * interactable button with the EventSystem's current selection and returns early when another
 * object holds it.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.EventSystems;

namespace app
{
    [RequireComponent(typeof(EventTrigger), typeof(Button))]
    public class GUIButton : MonoBehaviour
    {
        [SerializeField]
        Button Button = null;

        public void OnSelected()
        {
            if (this.Button.interactable)
            {
                if (EventSystem.current.currentSelectedGameObject != gameObject)
                    return;
            }
        }
    }
}
