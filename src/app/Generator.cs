using UnityEngine;

namespace app
{
    public class Generator : MonoBehaviour
    {
        /// <summary>
        /// Public, so Unity serializes it and it can be assigned in the inspector.
        /// </summary>
        public GameObject Target;

        private float timer { get; set; } = 0f;

        // Update is called once per frame
        void Update()
        {
        }
    }
}
