/*
 * Defines an asset type whose nested serializable Message pairs an annotation with a text, both
 * empty by default.
 */
using System;
using UnityEngine;

namespace app{
    public class MessageResource : ScriptableObject{
        [Serializable]
        private class Message{
            [SerializeField]private string Annotation = string.Empty;
            [SerializeField]private string Text = string.Empty;
        }
    }
}
