/*
 * An empty MonoBehaviour with no fields or behavior of its own.
 */
using UnityEngine;

namespace app.gui
{
    public class GUIPortionShop : MonoBehaviour
    {
    }
}
