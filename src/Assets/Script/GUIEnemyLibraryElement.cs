/*
 * Holds the inspector-assigned image, name text and button of one enemy library row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    public class GUIEnemyLibraryElement : MonoBehaviour
    {
        [SerializeField]
        public Image EnemyImage = default;
        [SerializeField]
        public Text Name = default;
        [SerializeField]
        public Button Selected = default;
    }
}
