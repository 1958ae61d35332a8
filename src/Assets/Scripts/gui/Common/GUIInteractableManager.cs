/*
 * Each getInteractable call creates a new copy of the prefab as a child of this object.
 */
using UnityEngine;

namespace app.gui
{
    public class GUIInteractableManager : MonoBehaviour
    {
        [SerializeField]
        private GUIInteractable Interactable;
        public GUIInteractable getInteractable()
        {
           return Instantiate(this.Interactable, this.transform);
        }
    }
}
