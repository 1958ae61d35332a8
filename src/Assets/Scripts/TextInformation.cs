/*
 * Passes each value set for position, text or visibility to the matching callback when one is
 * attached; the setters are write-only and keep nothing.
 */
using UnityEngine;

namespace app
{
    public class TextInformation
    {
        public System.Action<string> onTextChanged;
        public System.Action<Vector3> onPositionChanged;
        public System.Action<bool> onVisibilityChanged;

        bool _isVisible;

        public Vector3 position { set { this.onPositionChanged?.Invoke(value); } }
        public string text { set { this.onTextChanged?.Invoke(value); } }
        public bool isVisible { set { this.onVisibilityChanged?.Invoke(value); } }

    }

}
