/*
 * Returns the icon to its stored parent and hides it. parent must be set first.
 */
using UnityEngine;

namespace app.gui
{
    public class GUIEquipmentIcon : MonoBehaviour
    {
        public Transform parent { get; set; }
        public void dispose()
        {
            transform.SetParent(parent);
           gameObject.SetActive(false);
        }
    }
}
